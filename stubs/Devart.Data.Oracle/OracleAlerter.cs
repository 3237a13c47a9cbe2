// Stand-in for the provider runtime's OracleAlerter: Signal stores a named message in the
// stand-in's sys_alerts table; a started alerter polls that table on a session of its own and
// raises Alert for each new message of its AlertName.
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Threading;

namespace Devart.Data.Oracle
{
  [Designer("Devart.Data.Oracle.Design.OracleAlerterDesigner, Devart.Data.Oracle.Design")]
  [System.ComponentModel.Design.Serialization.DesignerSerializer("Devart.Data.Oracle.Design.OracleAlerterSerializer, Devart.Data.Oracle.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]
  public class OracleAlerter : Component
  {
    readonly object sync = new object();
    Timer timer;
    OracleConnection session;
    SynchronizationContext context;
    long lastId;

    public OracleConnection Connection { get; set; }

    [DefaultValue("")]
    public string AlertName { get; set; } = "";

    /// <summary>Milliseconds between two looks for new messages.</summary>
    [DefaultValue(500)]
    public int Interval { get; set; } = 500;

    [Browsable(false)]
    public bool IsActive { get { return timer != null; } }

    /// <summary>Raised on the thread that called Start, where that thread has a synchronization context.</summary>
    public event EventHandler<OracleAlerterAlertEventArgs> Alert;

    /// <summary>
    /// Unlike the real OracleAlerter, which signals through Oracle's DBMS_ALERT package, this stub
    /// only inserts a row, so pollers see a signal at once, with no commit involved.
    /// </summary>
    public void Signal(string message)
    {
      OracleCommand command = new OracleCommand("INSERT INTO sys_alerts (name, message) VALUES (:name, :message)", Connection);
      command.Parameters.Add("name", AlertName);
      command.Parameters.Add("message", message);
      command.ExecuteNonQuery();
    }

    public void Start()
    {
      if (timer != null)
        return;
      session = new OracleConnection(Connection.ConnectionString);
      session.Open();
      lastId = Convert.ToInt64(new OracleCommand("SELECT NVL(MAX(id), 0) FROM sys_alerts", session).ExecuteScalar());
      context = SynchronizationContext.Current;
      timer = new Timer(Poll, null, Interval, Interval);
    }

    public void Stop()
    {
      lock (sync)
      {
        if (timer == null)
          return;
        timer.Dispose();
        timer = null;
        session.Close();
      }
    }

    void Poll(object state)
    {
      if (!Monitor.TryEnter(sync))
        return;
      try
      {
        if (timer == null)
          return;
        OracleCommand command = new OracleCommand("SELECT id, message FROM sys_alerts WHERE name = :name AND id > :last ORDER BY id", session);
        command.Parameters.Add("name", AlertName);
        command.Parameters.Add("last", lastId);
        using (DbDataReader reader = command.ExecuteReader())
          while (reader.Read())
          {
            lastId = reader.GetInt64(0);
            OracleAlerterAlertEventArgs args = new OracleAlerterAlertEventArgs(AlertName, reader.IsDBNull(1) ? null : reader.GetString(1));
            if (context != null)
              context.Post(a => OnAlert((OracleAlerterAlertEventArgs)a), args);
            else
              OnAlert(args);
          }
      }
      finally
      {
        Monitor.Exit(sync);
      }
    }

    void OnAlert(OracleAlerterAlertEventArgs args)
    {
      if (Alert != null)
        Alert(this, args);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Stop();
      base.Dispose(disposing);
    }
  }

  public class OracleAlerterAlertEventArgs : EventArgs
  {
    public OracleAlerterAlertEventArgs(string alertName, string message)
    {
      AlertName = alertName;
      Message = message;
    }

    public string AlertName { get; private set; }
    public string Message { get; private set; }
  }
}
