using EnvDTE;

namespace Devart.Common.Addin
{
  /// <summary>The IDE commands of a provider, run through the IDE's automation object.</summary>
  public abstract class AddinHelperBase
  {
    protected AddinHelperBase(DTE dte)
    {
      Dte = dte;
    }

    public DTE Dte { get; private set; }
  }
}
