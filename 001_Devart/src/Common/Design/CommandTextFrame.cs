using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits a command's connection, type and text. The list on the left shows the database's tables
  /// or stored procedures (the user's own, or all schemas'); a double click puts the chosen object
  /// into the command. The provider's frame reads the lists and may supply its own text control.
  /// </summary>
  public abstract class CommandTextFrame : UserControl
  {
    protected IServiceProvider designer;
    protected IDbCommand command;
    private Control textControl;
    private readonly Label lbConnection = new Label();
    internal readonly ComboBox cbConnection = new ComboBox();
    private readonly Label lbCommandType = new Label();
    internal readonly ComboBox cbCommandType = new ComboBox();
    internal readonly RadioButton rbTables = new RadioButton();
    internal readonly RadioButton rbProcedures = new RadioButton();
    internal readonly CheckBox cbAllSchemas = new CheckBox();
    internal readonly ListBox lbObjects = new ListBox();
    internal readonly Label lbError = new Label();

    protected CommandTextFrame()
    {
      // Sized first: the anchored controls keep their distances to the edges of this size.
      Size = new Size(481, 278);
      lbConnection.Text = "Connection";
      lbConnection.SetBounds(8, 8, 70, 21);
      cbConnection.DropDownStyle = ComboBoxStyle.DropDownList;
      cbConnection.SetBounds(80, 6, 180, 21);
      cbConnection.SelectedIndexChanged += delegate { FillObjects(); };
      lbCommandType.Text = "Command type";
      lbCommandType.SetBounds(272, 8, 84, 21);
      cbCommandType.DropDownStyle = ComboBoxStyle.DropDownList;
      cbCommandType.SetBounds(356, 6, 120, 21);
      cbCommandType.Items.AddRange(new object[] { CommandType.Text, CommandType.StoredProcedure });
      rbTables.Text = "Tables";
      rbTables.Checked = true;
      rbTables.SetBounds(8, 34, 70, 20);
      rbTables.CheckedChanged += delegate { FillObjects(); };
      rbProcedures.Text = "Procedures";
      rbProcedures.SetBounds(80, 34, 90, 20);
      cbAllSchemas.Text = "All schemas";
      cbAllSchemas.SetBounds(8, 56, 160, 20);
      cbAllSchemas.CheckedChanged += delegate { FillObjects(); };
      lbObjects.SetBounds(8, 80, 170, 180);
      lbObjects.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      lbObjects.DoubleClick += delegate { UseObject(); };
      lbError.SetBounds(8, 262, 470, 14);
      lbError.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      lbError.ForeColor = Color.DarkRed;
      Controls.AddRange(new Control[] { lbConnection, cbConnection, lbCommandType, cbCommandType, rbTables, rbProcedures, cbAllSchemas, lbObjects, lbError });
    }

    /// <summary>The control that holds the command text.</summary>
    public virtual Control GetControl()
    {
      RichTextBox textBox = new RichTextBox();
      textBox.WordWrap = false;
      return textBox;
    }

    protected abstract void GetStoredProcedures(IDbConnection conn, IList values, bool getTinyName);

    protected abstract void GetTables(IDbConnection conn, IList values, bool getTinyName);

    protected abstract ConnectionHelperService ConnectionHelperService { get; }

    internal string CommandText
    {
      get { return textControl.Text; }
      set { textControl.Text = value; }
    }

    /// <summary>Shows the command; designer gives the services of the design surface.</summary>
    public void SetCommand(IDbCommand command, IServiceProvider designer)
    {
      this.command = command;
      this.designer = designer;
      if (textControl != null)
        Controls.Remove(textControl);
      textControl = GetControl();
      textControl.Name = "edCommandText";
      textControl.SetBounds(186, 34, 290, 226);
      textControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      textControl.Text = command.CommandText;
      Controls.Add(textControl);
      cbCommandType.SelectedItem = command.CommandType == CommandType.StoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
      cbConnection.Items.Clear();
      if (command.Connection != null)
        cbConnection.Items.Add(new ConnectionItem(command.Connection));
      foreach (DbConnection connection in ConnectionHelperService.GetConnections())
        if (connection != command.Connection)
          cbConnection.Items.Add(new ConnectionItem(connection));
      if (cbConnection.Items.Count > 0)
        cbConnection.SelectedIndex = 0;
    }

    /// <summary>Writes the edited connection, type and text into the command.</summary>
    public void ApplyCommand()
    {
      command.Connection = SelectedConnection;
      command.CommandType = (CommandType)cbCommandType.SelectedItem;
      command.CommandText = CommandText;
    }

    private IDbConnection SelectedConnection
    {
      get { return cbConnection.SelectedItem == null ? null : ((ConnectionItem)cbConnection.SelectedItem).Connection; }
    }

    /// <summary>Reads the list of tables or procedures; a failure is shown under the list.</summary>
    public void FillObjects()
    {
      lbObjects.Items.Clear();
      lbError.Text = "";
      if (SelectedConnection == null)
        return;
      ArrayList values = new ArrayList();
      try
      {
        if (rbTables.Checked)
          GetTables(SelectedConnection, values, cbAllSchemas.Checked);
        else
          GetStoredProcedures(SelectedConnection, values, cbAllSchemas.Checked);
      }
      catch (Exception ex)
      {
        lbError.Text = ex.Message;
      }
      foreach (object value in values)
        lbObjects.Items.Add(value.ToString());
    }

    /// <summary>A table becomes a select of all its rows; a procedure becomes the stored procedure to call.</summary>
    public void UseObject()
    {
      if (lbObjects.SelectedItem == null)
        return;
      string name = (string)lbObjects.SelectedItem;
      cbCommandType.SelectedItem = rbTables.Checked ? CommandType.Text : CommandType.StoredProcedure;
      CommandText = rbTables.Checked ? "SELECT * FROM " + name : name;
    }

    private class ConnectionItem
    {
      public readonly IDbConnection Connection;

      public ConnectionItem(IDbConnection connection)
      {
        Connection = connection;
      }

      public override string ToString()
      {
        System.ComponentModel.IComponent component = Connection as System.ComponentModel.IComponent;
        return component != null && component.Site != null ? component.Site.Name : Connection.ConnectionString;
      }
    }
  }
}
