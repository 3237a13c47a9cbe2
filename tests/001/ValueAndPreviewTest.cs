/*
 * Drives the parameter value editors, the data preview form and the script editor. An array
 * parameter is edited through OracleParametersFrame and a cursor parameter in
 * OracleArrayParameterEditorForm. The preview runs a two-statement query and an empty one, and the
 * script editor runs against a live connection. Private controls and handlers are reached through
 * Designer.Field and Designer.Call, so renaming them breaks these tests. Edited values pass
 * through a DataTable whose "String Value" column is parsed into the parameter's element type, and
 * they are written back to the parameter when the accept button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Devart.Common;
using Devart.Common.Design;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Xunit;

[Collection("UI")]
public class ValueAndPreviewTest
{
  [Fact]
  public void ArrayValueEditorStoresElementsAndRefusesBadValues()
  {
    new Designer();
    OracleCommand command = new OracleCommand();
    OracleParameter parameter = command.Parameters.Add("ids", OracleDbType.Number);
    // ArrayLength 3 with element 1 left unset makes the frame show "(null)" between the other two
    // values, each entry followed by a separator.
    parameter.ArrayLength = 3;
    parameter[0] = 1m;
    parameter[2] = 3m;
    OracleParametersFrame frame = new OracleParametersFrame();
    Form window = new Form();
    window.Controls.Add(frame);
    window.Show();
    frame.SetCommand(command);
    Assert.Equal("1; (null); 3; ", Designer.Find<TextBox>(frame, "edValue").Text);

    Form editor = (Form)Designer.Call(frame, "CreateParamValueEditor");
    Assert.IsType<OracleParamValueEditor>(editor);
    editor.Show();
    // Both buttons must lie inside the client area, which checks that the editor's layout fits
    // them.
    Assert.True(editor.ClientRectangle.Contains(((Button)editor.AcceptButton).Bounds));
    Assert.True(editor.ClientRectangle.Contains(((Button)editor.CancelButton).Bounds));
    DataTable table = (DataTable)Designer.Field(editor, "Table");
    Assert.Equal(3, table.Rows.Count);
    table.Rows[1]["String Value"] = "2";
    // Text that does not parse as a number raises one message box, and the cell keeps its previous
    // value.
    List<string> messages = MessageBoxes.During(() => table.Rows[0]["String Value"] = "one");
    Assert.Single(messages);
    Assert.Equal("1", table.Rows[0]["String Value"]);
    editor.AcceptButton.PerformClick();
    // Accepting writes every row back, so the unset middle element becomes 2.
    Assert.Equal(new object[] { 1m, 2m, 3m }, new[] { parameter[0], parameter[1], parameter[2] });
  }

  [Fact]
  public void CursorValueEditorAddsRows()
  {
    new Designer();
    OracleParameter parameter = new OracleParameter("c", OracleDbType.Cursor);
    OracleArrayParameterEditorForm editor = new OracleArrayParameterEditorForm(parameter);
    editor.Show();
    DataTable table = (DataTable)Designer.Field(editor, "DataTable");
    // The cursor editor allows new rows. Each AddNew and EndEdit pair appends one row, and the
    // "Native Value" column holds a SpecificValue wrapping the parsed value.
    Assert.True(table.DefaultView.AllowNew);
    foreach (string value in new[] { "first", "second" })
    {
      DataRowView row = table.DefaultView.AddNew();
      row["String Value"] = value;
      row.EndEdit();
    }
    Assert.Equal("first", ((SpecificValue)table.Rows[0]["Native Value"]).NativeValue);
    editor.AcceptButton.PerformClick();
    // On accept, the parameter's ArrayLength follows the row count.
    Assert.Equal(2, parameter.ArrayLength);
    Assert.Equal("second", parameter[1]);
  }

  [Fact]
  public void PreviewShowsEveryResultSetOrTheNoRowsMessage()
  {
    new Designer();
    OracleConnection connection = new OracleConnection(ConnectionEditorsTest.ConnectionString);
    List<string> resultSets = null;
    int rows = 0;
    // Two statements separated by a semicolon give two result sets, named Table and Table1. The
    // callback selects the second one, whose grid holds the employees of department 20.
    MessageBoxes.During(() => new DataPreviewForm(new OracleDataAdapter("SELECT dname FROM dept; SELECT ename FROM emp WHERE deptno = 20", connection), "Preview", null).ShowPreview(),
      form =>
      {
        ComboBox results = Designer.Find<ComboBox>(form);
        resultSets = results.Items.Cast<string>().ToList();
        results.SelectedIndex = 1;
        rows = ((DataTable)Designer.Find<DataGridView>(form).DataSource).Rows.Count;
      });
    Assert.Equal(new[] { "Table", "Table1" }, resultSets);
    Assert.Equal(1, rows);
    // An empty result brings only a message box.
    List<string> messages = MessageBoxes.During(() => new DataPreviewForm(new OracleDataAdapter("SELECT * FROM dept WHERE 1 = 0", connection), "Preview", null).ShowPreview());
    Assert.Equal(new[] { "Command returned no result set" }, messages);
  }

  [Fact]
  public void ScriptEditorRunsTheScriptAndCopiesTheTextOnlyOnOk()
  {
    Designer designer = new Designer();
    OracleScript script = designer.Add<OracleScript>("oracleScript1");
    script.Connection = ConnectionEditorsTest.Connection(designer);
    script.ScriptText = "SELECT 1 FROM dual";
    string text = "INSERT INTO script_test VALUES (3);\nINSERT INTO script_test VALUES (4);";
    // After each text change edSql_Leave is called, as leaving the editor would, and then the
    // tbAdd toolbar button runs the script. The order matters: the text is taken up before the
    // run.
    designer.OnDialog = form =>
    {
      Control editor = (Control)Designer.Field(form, "ScriptEditor");
      Assert.Equal("SELECT 1 FROM dual", editor.Text);
      // Two runs: the first leaves the connection as it found it.
      Assert.Empty(MessageBoxes.During(() =>
      {
        // The first run creates the table, and the second inserts ids 3 and 4, whose sum of 7 is
        // checked once the dialog closes.
        foreach (string run in new[] { "CREATE TABLE script_test (id NUMBER)", text })
        {
          editor.Text = run;
          Designer.Call(form, "edSql_Leave", null, null);
          Designer.Call(form, "toolBar_ButtonClick", Designer.Field(form, "toolBar"), new ToolBarButtonClickEventArgs((ToolBarButton)Designer.Field(form, "tbAdd")));
        }
      }));
      ((Button)Designer.Field(form, "btOK")).PerformClick();
    };
    // After OK, Edit returns the new property value, which is the last text typed.
    Assert.Equal(text, designer.Edit(script, "ScriptText"));
    script.Connection.Open();
    Assert.Equal(7L, Convert.ToInt64(new OracleCommand("SELECT SUM(id) FROM script_test", script.Connection).ExecuteScalar()));

    // Cancel leaves ScriptText at the text accepted the time before.
    designer.OnDialog = form =>
    {
      ((Control)Designer.Field(form, "ScriptEditor")).Text = "DROP TABLE script_test";
      Designer.Call(form, "edSql_Leave", null, null);
      ((Button)form.CancelButton).PerformClick();
    };
    Assert.Equal(text, designer.Edit(script, "ScriptText"));
  }
}
