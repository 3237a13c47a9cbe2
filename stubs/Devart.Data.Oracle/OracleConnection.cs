// Stand-in for the provider runtime's OracleConnection. No Oracle server can be had here: each
// server is a SQLite database file NAME.db in the folder that ORACLE_STANDIN_DIR names (default:
// oracle-standin under the temp folder). Accounts are the rows of all_users in that file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace Devart.Data.Oracle
{
  [Designer("Devart.Common.Design.ConnectionDesigner, Devart.Data.Oracle.Design")]
  public class OracleConnection : DbConnection
  {
    readonly OracleConnectionStringBuilder builder = new OracleConnectionStringBuilder();
    SqliteConnection inner;

    static OracleConnection()
    {
      OracleDialect.RegisterFunctions();
    }

    public OracleConnection() { }

    public OracleConnection(string connectionString)
    {
      ConnectionString = connectionString;
    }

    /// <summary>The folder that holds one database file per server.</summary>
    public static string DataFolder
    {
      get
      {
        string folder = Environment.GetEnvironmentVariable("ORACLE_STANDIN_DIR");
        return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "oracle-standin") : folder;
      }
    }

    /// <summary>The servers known to a home: the database files of its folder ("" is the data folder itself).</summary>
    public static string[] GetServerList(string home)
    {
      string folder = Path.Combine(DataFolder, home ?? "");
      if (!Directory.Exists(folder))
        return new string[0];
      return Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(s => s).ToArray();
    }

    /// <summary>The client homes: the subfolders of the data folder.</summary>
    public static OracleHome[] Homes
    {
      get
      {
        if (!Directory.Exists(DataFolder))
          return new OracleHome[0];
        return Directory.GetDirectories(DataFolder).Select(d => new OracleHome(Path.GetFileName(d))).OrderBy(h => h.Name).ToArray();
      }
    }

    /// <summary>The component's name in its container.</summary>
    [Browsable(false)]
    public string Name { get { return Site != null ? Site.Name : null; } }

    [Editor("Devart.Data.Oracle.Design.OracleConnectionStringEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public override string ConnectionString
    {
      get { return builder.ConnectionString; }
      set { builder.ConnectionString = value; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string UserId { get { return builder.UserId; } set { builder.UserId = value; } }
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Password { get { return builder.Password; } set { builder.Password = value; } }
    [Editor("Devart.Data.Oracle.Design.OracleConnectionServerEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Server { get { return builder.Server; } set { builder.Server = value; } }
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Direct { get { return builder.Direct; } set { builder.Direct = value; } }
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int Port { get { return builder.Port; } set { builder.Port = value; } }
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Sid { get { return builder.Sid; } set { builder.Sid = value; } }
    [Editor("Devart.Data.Oracle.Design.OracleConnectionHomeEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Home { get { return builder.Home; } set { builder.Home = value; } }

    /// <summary>In Direct mode Server is a host name, so the database is named by the Sid.</summary>
    string DatabaseName { get { return Direct ? Sid : Server; } }

    /// <summary>
    /// Port is never read, nor is Server in Direct mode, when finding the database; the real Direct
    /// mode connects to that host and port instead.
    /// </summary>
    string DatabaseFile { get { return Path.Combine(DataFolder, Direct ? "" : Home ?? "", (DatabaseName ?? "") + ".db"); } }

    public override string Database { get { return State == ConnectionState.Open ? CurrentUser : UserId; } }
    public override string DataSource { get { return DatabaseName; } }
    /// <summary>
    /// Reports the SQLite library's version, not an Oracle server version as the real connection
    /// does.
    /// </summary>
    public override string ServerVersion { get { return inner != null ? "SQLite " + inner.ServerVersion : null; } }
    public override ConnectionState State { get { return inner != null ? ConnectionState.Open : ConnectionState.Closed; } }

    /// <summary>The account's name as all_users stores it: the value of USER.</summary>
    internal string CurrentUser { get; private set; }

    internal SqliteConnection Inner
    {
      get
      {
        if (inner == null)
          throw new InvalidOperationException("Connection must be opened.");
        return inner;
      }
    }

    public override void Open()
    {
      if (inner != null)
        throw new InvalidOperationException("Connection is already open.");
      string file = DatabaseFile;
      if (string.IsNullOrEmpty(DatabaseName) || !File.Exists(file))
        throw new OracleException(12154, "ORA-12154: TNS:could not resolve the connect identifier specified");
      SqliteConnection connection = new SqliteConnection("Data Source=" + file);
      connection.Open();
      try
      {
        string user = LogOn(connection);
        if (user == null)
          throw new OracleException(1017, "ORA-01017: invalid username/password; logon denied");
        OracleDialect.PrepareSession(connection, user);
        CurrentUser = user;
      }
      catch
      {
        connection.Dispose();
        throw;
      }
      inner = connection;
      OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
    }

    /// <summary>
    /// Logon here is a lookup in the file's all_users table: the user name matches ignoring case,
    /// the password matches exactly, and the stored name is returned. The real connection
    /// authenticates against the server.
    /// </summary>
    string LogOn(SqliteConnection connection)
    {
      using (SqliteCommand command = connection.CreateCommand())
      {
        command.CommandText = "SELECT username FROM all_users WHERE upper(username) = upper(:u) AND password = :p";
        command.Parameters.Add(new SqliteParameter("u", UserId ?? ""));
        command.Parameters.Add(new SqliteParameter("p", Password ?? ""));
        try
        {
          return command.ExecuteScalar() as string;
        }
        catch (SqliteException ex)
        {
          throw OracleDialect.Translate(ex);
        }
      }
    }

    public override void Close()
    {
      if (inner == null)
        return;
      inner.Dispose();
      inner = null;
      CurrentUser = null;
      OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
    }

    public override void ChangeDatabase(string databaseName)
    {
      throw new NotSupportedException();
    }

    public new OracleCommand CreateCommand()
    {
      return new OracleCommand(null, this);
    }

    protected override DbCommand CreateDbCommand()
    {
      return CreateCommand();
    }

    /// <summary>
    /// The real connection starts a transaction here; this stub refuses, so every statement commits
    /// on its own.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
      throw new NotSupportedException("Transactions are not supported by the stand-in.");
    }

    const string ReservedWords = "ACCESS,ADD,ALL,ALTER,AND,ANY,AS,ASC,AUDIT,BETWEEN,BY,CHAR,CHECK,CLUSTER,COLUMN,COMMENT,COMPRESS,CONNECT,CREATE,CURRENT,DATE,DECIMAL,DEFAULT,DELETE,DESC,DISTINCT,DROP,ELSE,EXCLUSIVE,EXISTS,FILE,FLOAT,FOR,FROM,GRANT,GROUP,HAVING,IDENTIFIED,IMMEDIATE,IN,INCREMENT,INDEX,INITIAL,INSERT,INTEGER,INTERSECT,INTO,IS,LEVEL,LIKE,LOCK,LONG,MAXEXTENTS,MINUS,MODE,MODIFY,NOAUDIT,NOCOMPRESS,NOT,NOWAIT,NULL,NUMBER,OF,OFFLINE,ON,ONLINE,OPTION,OR,ORDER,PCTFREE,PRIOR,PUBLIC,RAW,RENAME,RESOURCE,REVOKE,ROW,ROWID,ROWNUM,ROWS,SELECT,SESSION,SET,SHARE,SIZE,SMALLINT,START,SUCCESSFUL,SYNONYM,SYSDATE,TABLE,THEN,TO,TRIGGER,UID,UNION,UNIQUE,UPDATE,USER,VALIDATE,VALUES,VARCHAR,VARCHAR2,VIEW,WHENEVER,WHERE,WITH";

    /// <summary>
    /// Users: the accounts (NAME, ID, CREATED), restricted by name; Tables (OWNER, TABLE_NAME) and
    /// Views (OWNER, VIEW_NAME) from the dictionary, restricted by owner and name; ReservedWords.
    /// </summary>
    public override DataTable GetSchema(string collectionName, string[] restrictionValues)
    {
      // Only these four collections exist in this stub, and any other name throws
      // ArgumentException, whereas the real connection offers many more collections.
      string sql;
      switch ((collectionName ?? "").ToUpperInvariant())
      {
        case "USERS":
          sql = "SELECT username AS NAME, user_id AS ID, created AS CREATED FROM all_users WHERE :name IS NULL OR username = :name ORDER BY username";
          break;
        case "TABLES":
          sql = "SELECT owner AS OWNER, table_name AS TABLE_NAME FROM all_all_tables WHERE (:owner IS NULL OR owner = :owner) AND (:name IS NULL OR table_name = :name) ORDER BY owner, table_name";
          break;
        case "RESERVEDWORDS":
          DataTable words = new DataTable(collectionName);
          words.Columns.Add("ReservedWord");
          foreach (string word in ReservedWords.Split(','))
            words.Rows.Add(word);
          return words;
        case "VIEWS":
          sql = "SELECT owner AS OWNER, object_name AS VIEW_NAME FROM all_objects WHERE object_type = 'VIEW' AND (:owner IS NULL OR owner = :owner) AND (:name IS NULL OR object_name = :name) ORDER BY owner, object_name";
          break;
        default:
          throw new ArgumentException("The requested collection (" + collectionName + ") is not defined.");
      }
      OracleCommand command = new OracleCommand(sql, this);
      bool named = collectionName.ToUpperInvariant() == "USERS";
      command.Parameters.Add("name", Restriction(restrictionValues, named ? 0 : 1));
      if (!named)
        command.Parameters.Add("owner", Restriction(restrictionValues, 0));
      DataTable table = new DataTable(collectionName);
      using (DbDataReader reader = command.ExecuteReader())
        table.Load(reader);
      return table;
    }

    static object Restriction(string[] values, int index)
    {
      return values != null && values.Length > index && values[index] != null ? (object)values[index] : DBNull.Value;
    }

    public override DataTable GetSchema(string collectionName)
    {
      return GetSchema(collectionName, null);
    }

    protected override DbProviderFactory DbProviderFactory { get { return OracleProviderFactory.Instance; } }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Close();
      base.Dispose(disposing);
    }
  }
}
