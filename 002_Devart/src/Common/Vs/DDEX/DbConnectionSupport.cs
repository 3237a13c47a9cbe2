/*
 * Adapts one ADO.NET connection for the IDE's data connection support. The connection string and
 * the provider object are read and written straight through to the wrapped connection.
 */
using System.Data;
using System.Data.Common;
using Microsoft.VisualStudio.Data;

namespace Devart.Common.Vs.DDEX
{
  /// <summary>Connection support for the IDE's data tools over an ADO.NET connection of the provider.</summary>
  public abstract class DbConnectionSupport : DataConnectionSupport
  {
    private readonly DbConnection connection;

    protected DbConnectionSupport(DbConnection connection)
    {
      this.connection = connection;
    }

    public override string ConnectionString
    {
      get { return connection.ConnectionString; }
      set { connection.ConnectionString = value; }
    }

    public override object ProviderObject
    {
      get { return connection; }
    }

    /// <summary>
    /// Ignores doPromptCheck and opens the connection only when it is not already open, so calling
    /// this again on an open connection does nothing. It always returns true, and an open failure
    /// surfaces as an exception.
    /// </summary>
    public override bool Open(bool doPromptCheck)
    {
      if (connection.State != ConnectionState.Open)
        connection.Open();
      return true;
    }

    public override void Close()
    {
      connection.Close();
    }
  }
}
