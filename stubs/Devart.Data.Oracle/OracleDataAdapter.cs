// Stand-in for the provider runtime's OracleDataAdapter.
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Data.Common;

namespace Devart.Data.Oracle
{
  public class OracleDataAdapter : DbDataAdapter
  {
    public OracleDataAdapter() { }

    public OracleDataAdapter(OracleCommand selectCommand)
    {
      SelectCommand = selectCommand;
    }

    public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
      : this(new OracleCommand(selectCommandText, selectConnection)) { }

    [Editor("Devart.Data.Oracle.Design.OracleCommandEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public new OracleCommand SelectCommand { get { return (OracleCommand)base.SelectCommand; } set { base.SelectCommand = value; } }
    [Editor("Devart.Data.Oracle.Design.OracleCommandEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public new OracleCommand InsertCommand { get { return (OracleCommand)base.InsertCommand; } set { base.InsertCommand = value; } }
    [Editor("Devart.Data.Oracle.Design.OracleCommandEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public new OracleCommand UpdateCommand { get { return (OracleCommand)base.UpdateCommand; } set { base.UpdateCommand = value; } }
    [Editor("Devart.Data.Oracle.Design.OracleCommandEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public new OracleCommand DeleteCommand { get { return (OracleCommand)base.DeleteCommand; } set { base.DeleteCommand = value; } }

    public event System.EventHandler<RowUpdatingEventArgs> RowUpdating;

    /// <summary>
    /// Only RowUpdating is raised in this stub: it has no RowUpdated event, unlike the provider's
    /// adapter, which raises one after each row's update as well.
    /// </summary>
    protected override void OnRowUpdating(RowUpdatingEventArgs value)
    {
      if (RowUpdating != null)
        RowUpdating(this, value);
    }
  }
}
