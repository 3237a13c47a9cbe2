// Stand-in for the provider runtime's OracleScript: runs a script's statements on an OracleConnection.
using System.Data.Common;
using Devart.Common;

namespace Devart.Data.Oracle
{
  public class OracleScript : DbScript
  {
    [System.ComponentModel.Editor("Devart.Data.Oracle.Design.OracleScriptTextEditor, Devart.Data.Oracle.Design", typeof(System.Drawing.Design.UITypeEditor))]
    public new string ScriptText
    {
      get { return base.ScriptText; }
      set { base.ScriptText = value; }
    }

    public OracleScript() { }

    public OracleScript(string scriptText, OracleConnection connection)
    {
      ScriptText = scriptText;
      Connection = connection;
    }

    public new OracleConnection Connection
    {
      get { return (OracleConnection)base.Connection; }
      set { base.Connection = value; }
    }

    protected override DbCommand CreateCommand(string text)
    {
      return new OracleCommand(text, Connection);
    }
  }
}
