// Stand-in for the IDE's help service interface: the one member the code calls.
namespace Microsoft.VisualStudio.Help.Interop
{
  public interface IHelp
  {
    void DisplayTopicFromURL(string pszURL);
  }
}
