// Stand-in for the provider runtime's OracleProviderFactory.
using System.Data.Common;

namespace Devart.Data.Oracle
{
  public class OracleProviderFactory : DbProviderFactory
  {
    public static readonly OracleProviderFactory Instance = new OracleProviderFactory();

    public override DbCommand CreateCommand() { return new OracleCommand(); }
    public override DbConnection CreateConnection() { return new OracleConnection(); }
    public override DbParameter CreateParameter() { return new OracleParameter(); }
    public override DbDataAdapter CreateDataAdapter() { return new OracleDataAdapter(); }
    public override DbCommandBuilder CreateCommandBuilder() { return new OracleCommandBuilder(); }
    public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new OracleConnectionStringBuilder(); }
  }
}
