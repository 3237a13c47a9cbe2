/*
 * Drives the sample browser form end to end. A helper installs a Windows Forms synchronization
 * context, builds the main form, fills in its connection text and connects. The tests then check
 * the demo list, the log box and the demo panel as scripts run, alerter signals are pumped in, and
 * XMLType rows are edited, saved and refilled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Devart.Data.Oracle;
using Samples;
using Samples.XMLType;
using Xunit;

[Collection("UI")]
public class SamplesTest
{
  static MainForm Browser(string connectionString)
  {
    // Installed before the form exists, so work posted to SynchronizationContext.Current comes
    // back to this thread and runs whenever DoEvents pumps messages.
    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    MainForm form = new MainForm();
    form.tbConnection.Text = connectionString;
    form.Connect();
    return form;
  }

  /// <summary>Every control of the demo lies inside the demo area.</summary>
  static void InsideDemoArea(MainForm form)
  {
    Control demo = form.pnDemo.Controls[0];
    // The demo control must fill the panel's client area exactly, and every child's bounds must
    // lie within it; a failure names the control's type and its bounds.
    Assert.Equal(form.pnDemo.ClientSize, demo.Size);
    foreach (Control control in demo.Controls)
      Assert.True(demo.ClientRectangle.Contains(control.Bounds), control.GetType().Name + " " + control.Bounds);
  }

  [Fact]
  public void BrowserConnectsRunsScriptsAndShowsTheDemo()
  {
    using (MainForm form = Browser(StandIn.Create("SAMPLES1")))
    {
      Assert.Equal(new[] { "Alerter", "XMLType" }, form.lbDemos.Items.Cast<Demo>().Select(d => d.Name));
      Assert.NotNull(((Demo)form.lbDemos.Items[0]).Image);
      Assert.IsType<AlerterDemoControl>(form.pnDemo.Controls[0]);
      form.lbDemos.SelectedIndex = 1;
      form.RunScript(new XMLTypeDemo().CreateSql);
      // The schema block, the XMLSCHEMA table and its insert are Oracle-only: each is logged and the rest runs.
      Assert.Contains("Script done, 3 error(s).", form.tbLog.Text);
      Assert.Equal(2, ((XMLTypeDemoControl)form.pnDemo.Controls[0]).Table.Rows.Count);
      form.RunScript(new XMLTypeDemo().DropSql);
      Assert.Contains("Script done, 2 error(s).", form.tbLog.Text);
    }
  }

  [Fact]
  public void WrongPasswordShowsTheProviderError()
  {
    // Swapping tiger for lion changes only the password, so the connect fails, the provider's
    // ORA-01017 reaches the log, and no demo control is added.
    using (MainForm form = Browser(StandIn.Create("SAMPLES2").Replace("tiger", "lion")))
    {
      Assert.Contains("ORA-01017", form.tbLog.Text);
      Assert.Empty(form.pnDemo.Controls);
    }
  }

  [Fact]
  public void AlerterMessagesArriveOnTheOtherConnection()
  {
    using (MainForm form = Browser(StandIn.Create("SAMPLES3")))
    {
      AlerterDemoControl control = (AlerterDemoControl)form.pnDemo.Controls[0];
      InsideDemoArea(form);
      control.Signal("first");
      control.Signal("second");
      // Polls for up to ten seconds, pumping messages every 50 ms, until both signals appear in
      // the received list.
      DateTime end = DateTime.Now.AddSeconds(10);
      while (control.lbReceived.Items.Count < 2 && DateTime.Now < end)
      {
        Application.DoEvents();
        Thread.Sleep(50);
      }
      // Each item carries a prefix that ends in two spaces, so "p  first" yields "first"; the
      // texts after that prefix must match the signals in the order they were sent.
      Assert.Equal(new[] { "first", "second" }, control.lbReceived.Items.Cast<string>().Select(s => s.Substring(s.IndexOf("  ") + 2)));
    }
  }

  [Fact]
  public void XmlDocumentsAreShownAndSaved()
  {
    string connectionString = StandIn.Create("SAMPLES4", "CREATE TABLE xml_type (ID NUMBER PRIMARY KEY, XMLField XMLTYPE); INSERT INTO xml_type VALUES (1, '<a/>'), (2, '<b/>');");
    using (MainForm form = Browser(connectionString))
    {
      form.lbDemos.SelectedIndex = 1;
      XMLTypeDemoControl control = (XMLTypeDemoControl)form.pnDemo.Controls[0];
      InsideDemoArea(form);
      // Row index 1 holds ID 2, which was seeded as <b/>.
      Assert.Equal("<b/>", control.Table.Rows[1]["XMLField"]);
      control.Table.Rows[1]["XMLField"] = "<c/>";
      control.Save();
      // Refilling from the table shows that Save wrote the edit rather than leaving it only in the
      // grid.
      control.Fill("xml_type");
      Assert.Equal("<c/>", control.Table.Rows[1]["XMLField"]);
      // A table that is not there shows the provider's whole message on its one line.
      control.Fill("xmlschema_type");
      // The anchors require the whole status to be one line, starting with ORA-00942 and ending
      // with the table name.
      Assert.Matches("^ORA-00942: [^\r\n]*no such table: xmlschema_type$", control.lbStatus.Text);
    }
  }
}
