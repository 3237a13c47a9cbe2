using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Devart.Common.Addin;
using Devart.Common.Design;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Microsoft.Win32;
using Xunit;

[Collection("UI")]
public class DialogsTest
{
  [Fact]
  public void LoginDialogConnectsOrRestoresAfterThreeFailures()
  {
    new Designer();
    OracleConnection connection = new OracleConnection(ConnectionEditorsTest.ConnectionString);
    ConnectForm form = new ConnectForm(connection);
    form.Show();
    TextBox password = Designer.Find<TextBox>(form, "edPassword");
    password.Text = "wrong";
    form.ActiveControl = (Control)form.AcceptButton; // as a click on Connect leaves it
    List<string> messages = MessageBoxes.During(() => form.AcceptButton.PerformClick());
    Assert.StartsWith("ORA-01017", messages.Single());
    Assert.Same(password, form.ActiveControl);
    Assert.Equal(DialogResult.None, form.DialogResult);
    password.Text = "tiger";
    form.AcceptButton.PerformClick();
    Assert.Equal(DialogResult.OK, form.DialogResult);
    Assert.Equal(ConnectionState.Open, connection.State);
    form.Close();

    string original = connection.ConnectionString;
    form = new ConnectForm(connection);
    form.Show();
    Designer.Find<TextBox>(form, "edPassword").Text = "wrong";
    Assert.Equal(3, MessageBoxes.During(() => { for (int i = 0; i < 3; i++) form.AcceptButton.PerformClick(); }).Count);
    Assert.Equal(DialogResult.Cancel, form.DialogResult);
    form.Close();
    Assert.Equal(original, connection.ConnectionString);
  }

  [Fact]
  public void ObjectNameDialogAcceptsOnlyANewName()
  {
    using (ObjectNameDialog dialog = new ObjectNameDialog("table", "EMP"))
    {
      dialog.OriginalName = "EMP";
      dialog.ObjectName = "EMP";
      Assert.False(dialog.AcceptButton is Button && ((Button)dialog.AcceptButton).Enabled);
      dialog.ObjectName = "EMP2";
      Assert.True(((Button)dialog.AcceptButton).Enabled);
      Assert.Equal("Select name for table", dialog.Text);
    }
  }

  [Fact]
  public void DownloadDialogKeepsItsDoNotShowChoice()
  {
    string key = @"Software\DownloadDialogTest" + Guid.NewGuid().ToString("N");
    DownloadDialog dialog = new DownloadDialog("http://localhost/", "Tool", "1.0", key + @"\DontShow", key + @"\Product", null, null);
    Assert.Equal("Download Tool?", dialog.Text);
    dialog.Show();
    Assert.True(dialog.Visible);
    Designer.Find<CheckBox>(dialog, "cbDontShow").Checked = true;
    dialog.Close();
    Assert.True(DownloadDialog.ReadDontShowFlagFor(key + @"\DontShow"));

    // Opened again, it closes itself while loading.
    dialog = new DownloadDialog("http://localhost/", "Tool", "1.0", key + @"\DontShow", key + @"\Product", null, null);
    dialog.Show();
    Assert.False(dialog.Visible);

    string other = @"Software\DownloadDialogTest" + Guid.NewGuid().ToString("N");
    Registry.LocalMachine.CreateSubKey(other + @"\Product").Close();
    Assert.True(DownloadDialog.RegistryKeyExists(other + @"\Product"));
    dialog = new DownloadDialog("http://localhost/", "Tool", "1.0", other + @"\DontShow", other + @"\Product", null, null);
    dialog.Show();
    Assert.False(dialog.Visible);
  }

  [Fact]
  public void ProductMessageShowsItsBoxWithTheTextHidden()
  {
    new Designer();
    List<string> texts = MessageBoxes.During(() => new ProductMessage(null, 1, null).Show());
    Assert.Equal(new[] { "" }, texts);
  }

  [Fact]
  public void IssuesPanelShowsRowsAndRaisesValidationChangedOnFix()
  {
    DataTable table = new DataTable();
    table.Columns.Add("Project", typeof(string));
    table.Columns.Add("Type", typeof(int));
    table.Columns.Add("Description", typeof(string));
    table.Columns.Add("Checked", typeof(bool));
    table.Columns.Add("Action", typeof(int));
    table.Rows.Add("WebSite", 2, "The provider is not referenced.", false, 1);
    table.Rows.Add("WebSite", 1, "The connection string is in clear text.", false, 0);
    table.Rows.Add("Library", 0, "Everything is in order.", false, 1);
    ProjectIssuesPanel panel = new ProjectIssuesPanel();
    panel.DataSource = table;
    List<Button> buttons = panel.rowsPanel.Controls.OfType<Button>().ToList();
    Assert.Equal(2, buttons.Count);
    Assert.Equal(new[] { "WebSite", "Library" }, panel.rowsPanel.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<RichTextBox>()).Select(r => r.Text).Where(t => t == "WebSite" || t == "Library"));
    object fixedRow = null;
    panel.ValidationChanged += (sender, e) => fixedRow = ((Button)sender).Tag;
    buttons[1].PerformClick();
    Assert.Same(table.Rows[2], fixedRow);
  }
}
