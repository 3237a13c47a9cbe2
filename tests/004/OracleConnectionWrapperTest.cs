/*
 * Exercises the Oracle connection wrapper through the Reporting Services extension interfaces: a
 * helper seeds a two-row dept table and returns an unopened connection for user scott, and each
 * test either opens it with right or wrong credentials or inspects its properties.
 */
using System;
using Devart.Data.Oracle;
using Devart.Data.Oracle.ReportingServices;
using Microsoft.ReportingServices.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Xunit;

public class OracleConnectionWrapperTest
{
  static IDbConnectionExtension Connect(string password)
  {
    // Seeds the data under the name RS, which is the name the connection string below points at.
    StandIn.Create("RS", "CREATE TABLE dept (deptno NUMBER, dname VARCHAR2(14)); INSERT INTO dept VALUES (10, 'ACCOUNTING'), (20, 'RESEARCH');");
    IDbConnectionExtension connection = new OracleConnectionWrapper();
    connection.ConnectionString = "Server=RS";
    connection.UserName = "scott";
    // Only the password varies between callers, so each test decides whether the login succeeds.
    connection.Password = password;
    return connection;
  }

  [Fact]
  public void ReadsRowsWithTheGivenCredentials()
  {
    using (IDbConnectionExtension connection = Connect("tiger"))
    {
      Assert.Equal("Devart.Data.Oracle", connection.LocalizedName);
      connection.Open();
      IDbCommand command = connection.CreateCommand();
      command.CommandText = "SELECT dname FROM dept WHERE deptno > :d ORDER BY deptno";
      IDataParameter parameter = command.CreateParameter();
      parameter.ParameterName = "d";
      parameter.Value = 5;
      command.Parameters.Add(parameter);
      using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
      {
        Assert.Equal("dname", reader.GetName(0));
        Assert.True(reader.Read());
        // Both depts exceed :d = 5 and are sorted by deptno, so 10 ACCOUNTING comes first, 20
        // RESEARCH comes second, and a third Read returns false.
        Assert.Equal("ACCOUNTING", reader.GetValue(0));
        Assert.True(reader.Read());
        Assert.False(reader.Read());
      }
    }
  }

  [Fact]
  public void WrongPasswordIsReported()
  {
    // 1017 is the Oracle code for a rejected username or password.
    using (IDbConnectionExtension connection = Connect("wrong"))
      Assert.Equal(1017, Assert.Throws<OracleException>(() => connection.Open()).Code);
  }

  [Fact]
  public void IntegratedSecurityStaysUnsupported()
  {
    OracleConnectionWrapper wrapper = new OracleConnectionWrapper();
    ((IDbConnectionExtension)wrapper).IntegratedSecurity = true;
    // The setter must have no effect: the getter still reports false right after true is assigned.
    Assert.False(((IDbConnectionExtension)wrapper).IntegratedSecurity);
  }
}
