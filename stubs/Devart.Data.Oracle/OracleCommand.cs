// Stand-in for the provider runtime's OracleCommand: runs its SQL on the SQLite file of the
// connection's server, through OracleDialect. PL/SQL (stored procedures and anonymous blocks) is
// not run by the stand-in and is reported as an OracleException.
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Devart.Data.Oracle
{
  [DesignerSerializer("Devart.Data.Oracle.Design.OracleCommandSerializer, Devart.Data.Oracle.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]
  public class OracleCommand : Devart.Common.DbCommandBase
  {
    readonly OracleParameterCollection parameters = new OracleParameterCollection();
    string commandText = "";
    int pageStart = -1, pageSize = -1;

    public OracleCommand() { }

    public OracleCommand(string commandText)
    {
      CommandText = commandText;
    }

    public OracleCommand(string commandText, OracleConnection connection)
    {
      CommandText = commandText;
      Connection = connection;
    }

    [Editor("Devart.Data.Oracle.Design.OracleCommandTextEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public override string CommandText { get { return commandText; } set { commandText = value ?? ""; } }
    /// <summary>
    /// The timeout is only stored; in this stub no statement is ever stopped by it, unlike the real
    /// command.
    /// </summary>
    public override int CommandTimeout { get; set; } = 30;
    public override CommandType CommandType { get; set; } = CommandType.Text;
    public override bool DesignTimeVisible { get; set; } = true;
    public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

    public new OracleConnection Connection { get; set; }
    protected override DbConnection DbConnection { get { return Connection; } set { Connection = (OracleConnection)value; } }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Editor("Devart.Data.Oracle.Design.OracleCommandParametersEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public new OracleParameterCollection Parameters { get { return parameters; } }
    protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

    protected override DbTransaction DbTransaction { get; set; }

    public new OracleParameter CreateParameter()
    {
      return new OracleParameter();
    }

    protected override DbParameter CreateDbParameter()
    {
      return CreateParameter();
    }

    /// <summary>
    /// Both bodies are empty in this stub: Cancel stops no running statement and Prepare sends
    /// nothing, while the real command does both against the server.
    /// </summary>
    public override void Cancel() { }
    public override void Prepare() { }

    /// <summary>Reads maxRecords rows (all when 0) of the result, starting at row startRecord.</summary>
    public DbDataReader ExecutePageReader(CommandBehavior behavior, int startRecord, int maxRecords)
    {
      pageStart = startRecord;
      pageSize = maxRecords;
      try
      {
        return ExecuteReader(behavior);
      }
      finally
      {
        pageStart = pageSize = -1;
      }
    }

    SqliteCommand CreateSqliteCommand()
    {
      if (Connection == null)
        throw new InvalidOperationException("Connection property has not been initialized.");
      if (CommandType == CommandType.StoredProcedure || OracleDialect.IsPlSql(CommandText))
        throw new OracleException(6550, "ORA-06550: PL/SQL is not run by the Oracle stand-in.");
      string sql = CommandType == CommandType.TableDirect ? "SELECT * FROM " + CommandText : CommandText;
      SqliteCommand command = Connection.Inner.CreateCommand();
      command.CommandText = OracleDialect.Rewrite(sql);
      foreach (OracleParameter parameter in parameters)
        if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
          command.Parameters.Add(new SqliteParameter(parameter.PlainName, parameter.Value ?? DBNull.Value));
      if (pageStart >= 0)
      {
        command.CommandText = "SELECT * FROM (" + command.CommandText + ") LIMIT :sys_page_size OFFSET :sys_page_start";
        command.Parameters.Add(new SqliteParameter("sys_page_size", pageSize > 0 ? pageSize : -1));
        command.Parameters.Add(new SqliteParameter("sys_page_start", pageStart));
      }
      return command;
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      SqliteCommand command = CreateSqliteCommand();
      try
      {
        return new OracleDataReader(command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), command,
          (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
      }
      catch (SqliteException ex)
      {
        command.Dispose();
        throw OracleDialect.Translate(ex);
      }
    }

    public new OracleDataReader ExecuteReader()
    {
      return (OracleDataReader)ExecuteDbDataReader(CommandBehavior.Default);
    }

    public new OracleDataReader ExecuteReader(CommandBehavior behavior)
    {
      return (OracleDataReader)ExecuteDbDataReader(behavior);
    }

    public override int ExecuteNonQuery()
    {
      if (OracleDialect.IsTransactionEnd(CommandText))
        return 0; // the stand-in runs in autocommit mode only
      using (SqliteCommand command = CreateSqliteCommand())
      {
        try
        {
          return command.ExecuteNonQuery();
        }
        catch (SqliteException ex)
        {
          throw OracleDialect.Translate(ex);
        }
      }
    }

    public override object ExecuteScalar()
    {
      using (DbDataReader reader = ExecuteReader())
        return reader.Read() ? reader.GetValue(0) : null;
    }
  }
}
