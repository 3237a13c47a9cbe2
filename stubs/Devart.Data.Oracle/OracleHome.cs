// Stand-in for the provider runtime's OracleHome: a client home, here a subfolder of the data folder.
namespace Devart.Data.Oracle
{
  public class OracleHome
  {
    public OracleHome(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }
  }
}
