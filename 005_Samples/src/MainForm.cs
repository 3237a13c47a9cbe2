/*
 * Runs the sample browser window: a connection string box, the demo list, the selected demo's
 * description and script buttons, a panel for its control, and a log. Connect replaces the single
 * connection, and ShowDemo rebuilds the panel from the selected demo and that connection after
 * each selection, connect or script run, so a demo control is built with the current connection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Devart.Common;
using Devart.Data.Oracle;

namespace Samples
{
  /// <summary>
  /// The sample browser: lists the demos, connects with the given connection string, runs a demo's
  /// create and drop scripts, and shows the selected demo's control.
  /// </summary>
  public class MainForm : Form
  {
    #region Fields

    internal readonly TextBox tbConnection = new TextBox();
    readonly Button btConnect = new Button();
    internal readonly ListBox lbDemos = new ListBox();
    readonly PictureBox pbImage = new PictureBox();
    readonly Label lbDescription = new Label();
    readonly Button btCreate = new Button();
    readonly Button btDrop = new Button();
    internal readonly Panel pnDemo = new Panel();
    internal readonly TextBox tbLog = new TextBox();
    /// <summary>
    /// Null until Connect succeeds and again after a failed attempt; script buttons and demo
    /// controls depend on it.
    /// </summary>
    OracleConnection connection;

    #endregion


    #region Constructors

    public MainForm() {
      Text = "Samples";
      ClientSize = new Size(900, 600);

      Panel top = new Panel { Dock = DockStyle.Top, Height = 36 };
      tbConnection.Text = "Server=ORCL;User Id=scott;Password=tiger";
      tbConnection.SetBounds(8, 8, 500, 24);
      btConnect.Text = "Connect";
      btConnect.SetBounds(516, 6, 100, 26);
      btConnect.Click += (s, e) => Connect();
      top.Controls.AddRange(new Control[] { tbConnection, btConnect });

      lbDemos.Dock = DockStyle.Left;
      lbDemos.Width = 160;
      lbDemos.Items.AddRange(new object[] { new AlerterDemo(), new XMLTypeDemo() });
      lbDemos.SelectedIndexChanged += (s, e) => ShowDemo();

      Panel info = new Panel { Dock = DockStyle.Top, Height = 72 };
      pbImage.SetBounds(8, 8, 32, 32);
      lbDescription.SetBounds(48, 8, 560, 30);
      btCreate.Text = "Run create script";
      btCreate.SetBounds(48, 40, 140, 26);
      // Script buttons act on the selected demo; ShowDemo enables them only when connected and the
      // demo has that script.
      btCreate.Click += (s, e) => RunScript(((Demo)lbDemos.SelectedItem).CreateSql);
      btDrop.Text = "Run drop script";
      btDrop.SetBounds(196, 40, 140, 26);
      btDrop.Click += (s, e) => RunScript(((Demo)lbDemos.SelectedItem).DropSql);
      info.Controls.AddRange(new Control[] { pbImage, lbDescription, btCreate, btDrop });

      tbLog.Multiline = true;
      tbLog.ReadOnly = true;
      tbLog.ScrollBars = ScrollBars.Vertical;
      tbLog.Dock = DockStyle.Bottom;
      tbLog.Height = 120;
      pnDemo.Dock = DockStyle.Fill;

      // Docking is laid out from the last added control to the first, so the top bar, list and log
      // take their space before the fill panel.
      Controls.AddRange(new Control[] { pnDemo, info, tbLog, lbDemos, top });
      // Set after all controls exist, since it raises SelectedIndexChanged and ShowDemo reads
      // them.
      lbDemos.SelectedIndex = 0;
    }

    #endregion


    #region Methods

    void Log(string text) {
      tbLog.AppendText(text + Environment.NewLine);
    }

    /// <summary>
    /// Opens a new connection; a failure is logged with the provider's message.
    /// </summary>
    public void Connect() {
      // The old connection is closed before the new attempt, so a failure leaves no connection at
      // all.
      if (connection != null)
        connection.Close();
      connection = null;
      try {
        OracleConnection newConnection = new OracleConnection(tbConnection.Text);
        newConnection.Open();
        connection = newConnection;
        Log("Connected to " + connection.DataSource + " as " + connection.UserId + ".");
      }
      catch (Exception ex) {
        Log("Error: " + ex.Message);
      }
      // Rebuilds the demo panel for the new connection, or empties it when connecting failed.
      ShowDemo();
    }

    /// <summary>
    /// Shows the selected demo's description and, when connected, its control.
    /// </summary>
    public void ShowDemo() {
      Demo demo = (Demo)lbDemos.SelectedItem;
      lbDescription.Text = demo.DescriptionFull;
      pbImage.Image = demo.Image;
      btCreate.Enabled = connection != null && demo.CreateSql != null;
      btDrop.Enabled = connection != null && demo.DropSql != null;
      // Old demo controls are disposed, not only removed, so a demo's own resources such as its
      // alerters are released.
      foreach (Control control in pnDemo.Controls)
        control.Dispose();
      pnDemo.Controls.Clear();
      if (connection != null)
        pnDemo.Controls.Add(demo.CreateControl(connection));
    }

    /// <summary>
    /// Runs the script statement by statement; a failing statement is logged and the rest still run.
    /// </summary>
    public void RunScript(string sql) {
      int errors = 0;
      // Each failing statement is counted, logged and marked ignored so the script goes on; e.g.
      // two failing drops log two errors and report 2.
      OracleScript script = new OracleScript(sql, connection);
      script.Error += (s, e) => {
        errors++;
        e.Ignore = true;
        Log("Error: " + e.Exception.Message);
      };
      script.Execute();
      Log("Script done, " + errors + " error(s).");
      // Refreshes the demo so its control reads the objects the script made or dropped.
      ShowDemo();
    }

    #endregion

  }

}
