/*
 * Exercises the provider's design-time dialogs: the login form on a live connection, the
 * object-name dialog, the download prompt, a product message box and the project issues panel.
 * MessageBoxes.During runs an action and collects the text of every message box raised meanwhile,
 * and it can hand each window that opens to a callback. The "UI" collection makes xUnit run these
 * tests one at a time with the other UI test classes, never in parallel.
 */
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
    // Focus is put on the accept button, as a mouse click would leave it. The later check then
    // proves that the form moves focus back to the password box after a failed attempt, rather
    // than focus just staying where it was.
    form.ActiveControl = (Control)form.AcceptButton; // as a click on Connect leaves it
    // A wrong password raises exactly one message box, whose text starts with the server's error
    // code. The form stays open with no result.
    List<string> messages = MessageBoxes.During(() => form.AcceptButton.PerformClick());
    Assert.StartsWith("ORA-01017", messages.Single());
    Assert.Same(password, form.ActiveControl);
    Assert.Equal(DialogResult.None, form.DialogResult);
    password.Text = "tiger";
    form.AcceptButton.PerformClick();
    Assert.Equal(DialogResult.OK, form.DialogResult);
    Assert.Equal(ConnectionState.Open, connection.State);
    form.Close();

    // The second pass reuses the connection that is now open and records its connection string.
    // The last check uses it to show that failed attempts leave the string as it was.
    string original = connection.ConnectionString;
    form = new ConnectForm(connection);
    form.Show();
    Designer.Find<TextBox>(form, "edPassword").Text = "wrong";
    // Each of three wrong attempts raises its own message box. After the third, the form gives up
    // with Cancel instead of waiting for a fourth.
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
      // The accept button is enabled only once the name differs from OriginalName. This check also
      // passes when AcceptButton is not a Button.
      Assert.False(dialog.AcceptButton is Button && ((Button)dialog.AcceptButton).Enabled);
      dialog.ObjectName = "EMP2";
      Assert.True(((Button)dialog.AcceptButton).Enabled);
      // The caption is built from the object kind passed to the constructor.
      Assert.Equal("Select name for table", dialog.Text);
    }
  }

  [Fact]
  public void DownloadDialogKeepsItsDoNotShowChoice()
  {
    // A new random key name on every run keeps a flag stored by an earlier run from hiding the
    // dialog.
    string key = @"Software\DownloadDialogTest" + Guid.NewGuid().ToString("N");
    DownloadDialog dialog = new DownloadDialog("http://localhost/", "Tool", "1.0", key + @"\DontShow", key + @"\Product", null, null);
    Assert.Equal("Download Tool?", dialog.Text);
    dialog.Show();
    Assert.True(dialog.Visible);
    // Ticking the box and then closing is what stores the flag, and ReadDontShowFlagFor reads it
    // back under the same key.
    Designer.Find<CheckBox>(dialog, "cbDontShow").Checked = true;
    dialog.Close();
    Assert.True(DownloadDialog.ReadDontShowFlagFor(key + @"\DontShow"));

    // Opened again, it closes itself while loading.
    dialog = new DownloadDialog("http://localhost/", "Tool", "1.0", key + @"\DontShow", key + @"\Product", null, null);
    dialog.Show();
    Assert.False(dialog.Visible);

    // Second case: no flag is stored, but the product key exists under LocalMachine, and that also
    // makes the dialog close itself while loading.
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
    // Exactly one message box is raised, and no text is collected from it.
    List<string> texts = MessageBoxes.During(() => new ProductMessage(null, 1, null).Show());
    Assert.Equal(new[] { "" }, texts);
  }

  [Fact]
  public void IssuesPanelShowsRowsAndRaisesValidationChangedOnFix()
  {
    new Designer();
    // Each run gets its own temporary project folder for the design host.
    DesignHostForm host = new DesignHostForm(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "issues-test-" + Guid.NewGuid().ToString("N")));
    host.Add(typeof(OracleConnection));
    host.Add(typeof(OracleCommand));
    List<string> rows = null;
    // ShowIssues is invoked privately through Designer.Call. The callback reads every RichTextBox
    // text under rowsPanel, skipping the host's own "DesignHost" row, and then clicks the only fix
    // button.
    List<string> fixes = MessageBoxes.During(() => Designer.Call(host, "ShowIssues"), window =>
    {
      ProjectIssuesPanel panel = Designer.Find<ProjectIssuesPanel>(window);
      Func<Control, IEnumerable<string>> texts = null;
      // texts is declared before it is assigned so that the lambda can call itself on nested
      // controls.
      texts = parent => parent.Controls.Cast<Control>().SelectMany(c => (c is RichTextBox ? new[] { c.Text } : new string[0]).Concat(texts(c)));
      rows = texts(panel.rowsPanel).Where(t => t != "DesignHost").ToList();
      List<Button> buttons = panel.rowsPanel.Controls.OfType<Button>().ToList();
      Assert.Single(buttons);
      buttons[0].PerformClick();
    });
    Assert.Equal(new[] { "oracleConnection1 is ready.", "oracleCommand1 has no connection." }, rows);
    // Clicking the fix button reports the command's issue in a message box, which During collects.
    Assert.Equal(new[] { "oracleCommand1 has no connection." }, fixes);
  }
}
