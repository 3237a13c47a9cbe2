/*
 * Demonstrates Oracle alerts with two alerters on one alert name: one signals on the shared
 * connection, the other listens on a connection of its own made from the same connection string.
 * The checkbox starts and stops the listener, and each received message is added to the list with
 * the local time.
 */
using System;
using System.Windows.Forms;
using Devart.Data.Oracle;

namespace Samples
{
  /// <summary>
  /// Sends messages through an OracleAlerter on the browser's connection and lists what a second
  /// alerter, on a connection of its own, receives.
  /// </summary>
  public class AlerterDemoControl : BaseDemoControl
  {
    #region Fields

    const string alertName = "SAMPLES_ALERT";

    readonly OracleAlerter sender;
    readonly OracleAlerter receiver;
    readonly TextBox tbMessage = new TextBox();
    readonly Button btSignal = new Button();
    readonly CheckBox cbListen = new CheckBox();
    internal readonly ListBox lbReceived = new ListBox();

    #endregion


    #region Constructors

    public AlerterDemoControl(OracleConnection connection) {
      // Sized first: the anchored list keeps its distances to the edges of this size.
      Size = new System.Drawing.Size(354, 240);
      sender = new OracleAlerter { Connection = connection, AlertName = alertName };
      // A new connection from the same string keeps the listener off the sender's connection.
      receiver = new OracleAlerter { Connection = new OracleConnection(connection.ConnectionString), AlertName = alertName, Interval = 200 };
      receiver.Alert += (s, e) => lbReceived.Items.Add(DateTime.Now.ToLongTimeString() + "  " + e.Message);

      tbMessage.Text = "Hello";
      tbMessage.SetBounds(8, 8, 240, 24);
      btSignal.Text = "Signal";
      btSignal.SetBounds(256, 6, 90, 26);
      btSignal.Click += (s, e) => Signal(tbMessage.Text);
      cbListen.Text = "Receive on the second connection";
      cbListen.SetBounds(8, 40, 300, 24);
      cbListen.CheckedChanged += (s, e) => { if (cbListen.Checked) receiver.Start(); else receiver.Stop(); };
      lbReceived.SetBounds(8, 72, 338, 160);
      lbReceived.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
      Controls.AddRange(new Control[] { tbMessage, btSignal, cbListen, lbReceived });
      // Set last, after the handler is attached, so the listener starts as soon as the control is
      // built.
      cbListen.Checked = true;
    }

    #endregion


    #region Methods

    public void Signal(string message) {
      sender.Signal(message);
    }

    /// <summary>
    /// Disposes both alerters with the control; the shared connection is not disposed here.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        receiver.Dispose();
        sender.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

  }

}
