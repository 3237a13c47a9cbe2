/*
 * Checks what the Oracle designers do at design time. It covers the command builder's default, the
 * designer types of the alerter and monitor, and the clearing of a destroyed connection. It also
 * checks the code a design host serializes for a command and an alerter, and typed DataSet code
 * that must compile with the CodeDom C# compiler and yield an OracleDataTable subclass.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Devart.Common;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Microsoft.CSharp;
using Xunit;

[Collection("UI")]
public class DesignersTest
{
  [Fact]
  public void NewCommandBuilderOverwritesChanges()
  {
    OracleCommandBuilder builder = new Designer().Add<OracleCommandBuilder>("oracleCommandBuilder1");
    // The expected value differs from the DbCommandBuilder default, CompareAllSearchableValues.
    Assert.Equal(ConflictOption.OverwriteChanges, builder.ConflictOption);
  }

  [Fact]
  public void AlerterAndMonitorGetTheirDesigners()
  {
    Designer designer = new Designer();
    OracleConnection connection = designer.Add<OracleConnection>("oracleConnection1");
    OracleAlerter alerter = designer.Add<OracleAlerter>("oracleAlerter1");
    OracleMonitor monitor = designer.Add<OracleMonitor>("oracleMonitor1");
    Assert.IsType<OracleAlerterDesigner>(designer.Host.GetDesigner(alerter));
    Assert.IsType<OracleMonitorDesigner>(designer.Host.GetDesigner(monitor));
    // The shared DesignMode flag is expected to be on once components are added through the
    // designer.
    Assert.True(Utils.DesignMode);
    // The alerter's connection is cleared when the connection leaves the designer.
    alerter.Connection = connection;
    designer.Host.DestroyComponent(connection);
    Assert.Null(alerter.Connection);
  }

  [Fact]
  public void CommandAndAlerterSerializeToCode()
  {
    new Designer();
    // Each run gets its own folder under the temp path, named with a 32-digit hex Guid, so files
    // from earlier runs cannot clash.
    DesignHostForm designer = new DesignHostForm(Path.Combine(Path.GetTempPath(), "serializer-test-" + Guid.NewGuid().ToString("N")));
    OracleConnection connection = (OracleConnection)designer.Host.CreateComponent(typeof(OracleConnection), "oracleConnection1");
    OracleCommand command = (OracleCommand)designer.Host.CreateComponent(typeof(OracleCommand), "oracleCommand1");
    command.CommandText = "SELECT * FROM dept WHERE deptno = :p1";
    command.Connection = connection;
    command.Parameters.Add("p1", OracleDbType.Number);
    OracleAlerter alerter = (OracleAlerter)designer.Host.CreateComponent(typeof(OracleAlerter), "oracleAlerter1");
    alerter.Connection = connection;
    alerter.AlertName = "ORDERS";
    string code = designer.SerializeComponents();
    Assert.Contains("this.oracleCommand1 = new Devart.Data.Oracle.OracleCommand();", code);
    Assert.Contains("this.oracleCommand1.CommandText = \"SELECT * FROM dept WHERE deptno = :p1\";", code);
    // A parameter added by name and type is expected as one constructor call inside
    // Parameters.Add, not as separate property assignments.
    Assert.Contains("this.oracleCommand1.Parameters.Add(new Devart.Data.Oracle.OracleParameter(\"p1\", Devart.Data.Oracle.OracleDbType.Number));", code);
    Assert.Contains("this.oracleAlerter1.Connection = this.oracleConnection1;", code);
    // The alerter's connection must be assigned exactly once in the code, so a repeated assignment
    // would fail here.
    Assert.Single(code.Split('\n'), line => line.Contains("oracleAlerter1.Connection"));
  }

  [Fact]
  public void TypedDataSetUsesTheOracleTypesAndCompiles()
  {
    // The adapter's connection is new and never opened, so the generation is expected to work from
    // the adapter's commands and the DataSet schema alone.
    OracleDataAdapter adapter = new OracleDataAdapter("emp_pkg.get_emps", new OracleConnection());
    adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
    adapter.SelectCommand.Parameters.Add("cur", OracleDbType.Cursor).Direction = ParameterDirection.Output;
    adapter.SelectCommand.Parameters.Add("deptno", OracleDbType.Number);
    DataSet schema = new DataSet("EmpData");
    DataTable emp = schema.Tables.Add("Emp");
    emp.Columns.Add("EMPNO", typeof(decimal));
    emp.Columns.Add("ENAME", typeof(string));
    string code = new OracleDataSetGenerator().GenerateCode(schema, "Generated", new Dictionary<string, DbDataAdapter> { { "Emp", adapter } }, new CSharpCodeProvider());
    // The cursor parameter keeps its OracleDbType, while the Number parameter is written through
    // DbType as Decimal.
    Assert.Contains("parametercur.OracleDbType = Devart.Data.Oracle.OracleDbType.Cursor;", code);
    Assert.Contains("parameterdeptno.DbType = System.Data.DbType.Decimal;", code);
    Assert.Contains("class EmpDataTable : Devart.Data.Oracle.OracleDataTable", code);
    Assert.Contains("new Devart.Data.Oracle.OracleDataAdapter()", code);

    // Besides the framework assemblies, the compile references the provider's assembly and the one
    // that holds Utils. Only errors fail the test, and warnings are ignored.
    CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.Data.dll", "System.Xml.dll", typeof(OracleConnection).Assembly.Location, typeof(Utils).Assembly.Location });
    options.GenerateInMemory = true;
    CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, code);
    Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ErrorText));
    // The type name joins the namespace passed to GenerateCode, Generated, with the table name Emp
    // and the suffix DataTable.
    DataTable filled = (DataTable)Activator.CreateInstance(results.CompiledAssembly.GetType("Generated.EmpDataTable"));
    Assert.IsAssignableFrom<OracleDataTable>(filled);
  }
}
