/*
 * Exercises the Oracle command editor dialog through the Designer helper. Each test adds a command
 * bound to the shared connection from ConnectionEditorsTest and sets OnDialog to a callback that
 * works the dialog's text or parameters frame while it is open. The test then checks the command
 * once Edit returns, and the expected object and type names are those the connection serves. The
 * second test runs two dialogs in turn on the same command, so the cancelled one starts from the
 * parameters the accepted one stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devart.Common.Design;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Xunit;

[Collection("UI")]
public class CommandEditorsTest
{
  /// <summary>
  /// Sets both radio buttons rather than one, so the mode never depends on the frame's last state.
  /// It requires an empty error label, so a failed query fails the test instead of giving an empty
  /// list.
  /// </summary>
  static List<string> Objects(CommandTextFrame frame, bool tables, bool allSchemas)
  {
    frame.rbProcedures.Checked = !tables;
    frame.rbTables.Checked = tables;
    frame.cbAllSchemas.Checked = allSchemas;
    frame.FillObjects();
    Assert.Equal("", frame.lbError.Text);
    return frame.lbObjects.Items.Cast<string>().ToList();
  }

  [Fact]
  public void TextEditorListsTablesAndProceduresAndSetsTheText()
  {
    Designer designer = new Designer();
    OracleCommand command = designer.Add<OracleCommand>("oracleCommand1");
    command.Connection = ConnectionEditorsTest.Connection(designer);
    designer.OnDialog = form =>
    {
      CommandTextFrame frame = ((CommandEditorForm)form).textFrame;
      // Tables of the connection's own schema come unqualified. With all schemas on, another
      // owner's table carries its schema, and procedures carry the schema, with package members
      // carrying the package as well.
      Assert.Equal(new[] { "dept", "emp" }, Objects(frame, true, false));
      Assert.Equal(new[] { "dept", "emp", "hr.jobs" }, Objects(frame, true, true));
      Assert.Equal(new[] { "scott.get_dname", "scott.raise_salary", "scott.emp_pkg.count_emps", "scott.emp_pkg.hire" }, Objects(frame, false, false));
      // The list is refilled with own-schema tables so index 1 is "emp", and UseObject turns that
      // pick into the SELECT text that Edit returns below.
      Objects(frame, true, false);
      frame.lbObjects.SelectedIndex = 1;
      frame.UseObject();
      form.AcceptButton.PerformClick();
    };
    Assert.Equal("SELECT * FROM emp", designer.Edit(command, "CommandText"));
    Assert.Equal(CommandType.Text, command.CommandType);
  }

  [Fact]
  public void ParametersEditorAddsAndTypesParameters()
  {
    Designer designer = new Designer();
    OracleCommand command = designer.Add<OracleCommand>("oracleCommand1");
    command.Connection = ConnectionEditorsTest.Connection(designer);
    designer.OnDialog = form =>
    {
      OracleParametersFrame frame = ((CommandEditorForm)form).parametersFrame;
      Designer.Find<Button>(frame, "btAdd").PerformClick();
      Designer.Find<Button>(frame, "btAdd").PerformClick();
      Assert.Equal(new[] { "p1", "p2" }, Designer.Find<ListView>(frame, "lvParamName").Items.Cast<ListViewItem>().Select(i => i.Text));
      // p2 is selected: an array of numbers with an input/output direction.
      Designer.Find<ComboBox>(frame, "cbType").SelectedItem = OracleDbType.Number;
      Designer.Find<ComboBox>(frame, "cbDirection").SelectedItem = ParameterDirection.InputOutput;
      TextBox length = Designer.Find<TextBox>(frame, "edLength");
      length.Text = "3";
      // The handler is called by name with a null sender and null arguments, so the typed length
      // is applied to p2, and the final checks read it back as ArrayLength 3.
      Designer.Call(frame, "edLength_Modified", null, null);
      // p1: a string of 20 characters, then an object type from the dictionary.
      Designer.Find<ListView>(frame, "lvParamName").Items[0].Selected = true;
      Designer.Find<TextBox>(frame, "edSize").Text = "20";
      ComboBox type = Designer.Find<ComboBox>(frame, "cbType");
      type.SelectedItem = OracleDbType.Object;
      ComboBox objectType = Designer.Find<ComboBox>(frame, "cbObjectTypeName");
      // Each DropDown call refills the list: without cbAllTypes only the two SCOTT types appear,
      // and with it three. Index 2 is picked only to be replaced later by the typed name.
      Designer.Call(frame, "cbObjectTypeName_DropDown", null, null);
      Assert.Equal(new[] { "SCOTT.ADDRESS_T", "SCOTT.PHONE_T" }, objectType.Items.Cast<string>());
      Designer.Find<CheckBox>(frame, "cbAllTypes").Checked = true;
      Designer.Call(frame, "cbObjectTypeName_DropDown", null, null);
      Assert.Equal(3, objectType.Items.Count);
      objectType.SelectedIndex = 2;
      // A cursor is always an output parameter.
      type.SelectedItem = OracleDbType.Cursor;
      Assert.Equal(ParameterDirection.Output, frame.SelectedParameter.Direction);
      Assert.False(Designer.Find<ComboBox>(frame, "cbDirection").Enabled);
      type.SelectedItem = OracleDbType.Object;
      // Back on Object after Cursor, the object type is typed as text, and the checks after Edit
      // expect this text in ObjectTypeName.
      objectType.Text = "SCOTT.ADDRESS_T";
      form.AcceptButton.PerformClick();
    };
    designer.Edit(command, "Parameters");
    Assert.Equal(2, command.Parameters.Count);
    Assert.Equal(OracleDbType.Object, command.Parameters[0].OracleDbType);
    Assert.Equal("SCOTT.ADDRESS_T", command.Parameters[0].ObjectTypeName);
    Assert.Equal(20, command.Parameters[0].Size);
    Assert.Equal(OracleDbType.Number, command.Parameters[1].OracleDbType);
    Assert.Equal(ParameterDirection.InputOutput, command.Parameters[1].Direction);
    Assert.Equal(3, command.Parameters[1].ArrayLength);

    // Cancel leaves the command's text and parameters as they were.
    designer.OnDialog = form =>
    {
      OracleParametersFrame frame = ((CommandEditorForm)form).parametersFrame;
      Designer.Find<ComboBox>(frame, "cbType").SelectedItem = OracleDbType.VarChar;
      Designer.Find<Button>(frame, "btRemove").PerformClick();
      Designer.Find<Button>(frame, "btAdd").PerformClick();
      ((CommandEditorForm)form).textFrame.CommandText = "SELECT 1 FROM dual";
      ((Button)form.CancelButton).PerformClick();
    };
    designer.Edit(command, "Parameters");
    // CommandText is still empty because this test never set it, so the text typed in the
    // cancelled dialog did not reach the command.
    Assert.Equal("", command.CommandText);
    Assert.Equal(new[] { "p1", "p2" }, command.Parameters.Cast<OracleParameter>().Select(p => p.ParameterName));
    Assert.Equal(OracleDbType.Object, command.Parameters[0].OracleDbType);
  }

  [Fact]
  public void WebModeOffersOnlyScalarTypes()
  {
    new Designer();
    OracleParametersFrame frame = new OracleParametersFrame();
    frame.InitializeForWebEnvironment();
    frame.SetCommand(new OracleCommand());
    Assert.Equal(12, Designer.Find<ComboBox>(frame, "cbType").Items.Count);
    Assert.DoesNotContain(OracleDbType.Cursor, Designer.Find<ComboBox>(frame, "cbType").Items.Cast<object>());
  }
}
