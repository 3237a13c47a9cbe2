/*
 * Tests the IDE integration: the DDEX provider object factory and connection UI, the data object
 * enumerator over the dictionary, the identifier converter and resolver, the shell package's
 * broadcast-driven setup, and the add-in's About and Feedback commands. Connect wraps a support
 * object created by the factory in a DataConnection and opens it. Enumerate asks that connection's
 * DataObjectEnumerator for one collection with positional restrictions and joins every item of
 * each row with '|'. The expected strings therefore list every column, empty ones included.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Devart.Common.Vs;
using Devart.Common.Vs.DDEX;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Addin;
using Devart.Data.Oracle.Vs.DDEX;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Xunit;

[Collection("UI")]
public class VsTest
{
  /// <summary>
  /// The connection string names server IDE and is built from the sample SQL script, which is read
  /// once when the class is first used.
  /// </summary>
  static readonly string ConnectionString = StandIn.Create("IDE", File.ReadAllText(Path.Combine(StandIn.Root, "examples/IdeHost/sample.sql")));

  static DataConnection Connect()
  {
    // The support object comes from the factory, so the connection uses the provider's own support
    // type, opened after the DataConnection wraps it.
    DataConnectionSupport support = (DataConnectionSupport)new OracleProviderObjectFactory().CreateObject(typeof(DataConnectionSupport));
    DataConnection connection = new DataConnection(support, ConnectionString);
    support.Open(true);
    return connection;
  }

  static List<string> Enumerate(DataConnection connection, string collection, params object[] restrictions)
  {
    List<string> rows = new List<string>();
    // The collection name goes in the parameters array and the restrictions are positional: owner
    // first, then whatever names the collection filters by. The reader is disposed once all rows
    // are read.
    using (DataReader reader = connection.GetService<DataObjectEnumerator>().EnumerateObjects("", null, restrictions, null, new object[] { collection }))
      while (reader.Read())
        rows.Add(string.Join("|", Enumerable.Range(0, reader.ItemCount).Select(i => Convert.ToString(reader.GetItem(i)))));
    return rows;
  }

  [Fact]
  public void FactoryCreatesTheConnectionObjects()
  {
    OracleProviderObjectFactory factory = new OracleProviderObjectFactory();
    Assert.IsType<OracleConnectionUIControl>(factory.CreateObject(typeof(DataConnectionUIControl)));
    Assert.IsType<OracleConnectionProperties>(factory.CreateObject(typeof(DataConnectionProperties)));
    Assert.IsType<OracleConnectionSupport>(factory.CreateObject(typeof(DataConnectionSupport)));
    // A type the factory does not know gives null, not an exception.
    Assert.Null(factory.CreateObject(typeof(string)));

    OracleConnectionProperties properties = new OracleConnectionProperties();
    OracleConnectionUIControl control = new OracleConnectionUIControl();
    control.Initialize(properties);
    control.LoadProperties();
    // LoadProperties fills the server list. The properties become complete once server and user
    // are set, and ToFullString writes just those two keys.
    Assert.Contains("IDE", control.cbServer.Items.Cast<string>());
    Assert.False(properties.IsComplete);
    control.cbServer.Text = "IDE";
    control.edUser.Text = "scott";
    Assert.True(properties.IsComplete);
    Assert.Equal("Server=IDE;User Id=scott", properties.ToFullString());
  }

  [Fact]
  public void EnumeratorListsTheDictionary()
  {
    DataConnection connection = Connect();
    Assert.Equal(new[] { "IDE||SCOTT|SCOTT" }, Enumerate(connection, "Root"));
    // The stand-in keeps '' as an empty string where Oracle has NULL, so the procedure without
    // arguments gets a full name.
    Assert.Equal(new[] { "SCOTT||FIRE||", "SCOTT||RAISE_SALARY||", "SCOTT||RESET_ALL||.RESET_ALL" }, Enumerate(connection, "Procedures", "SCOTT"));
    Assert.Equal(new[] { "SCOTT||EMP_COUNT||", "SCOTT||GET_DNAME||" }, Enumerate(connection, "Functions", "SCOTT"));
    // Overloaded package members carry their overload number after a colon, both in the name and
    // in a column of their own. The full name is package.member.
    Assert.Equal(new[] { "SCOTT|EMP_PKG|COUNT_EMPS||EMP_PKG.COUNT_EMPS", "SCOTT|EMP_PKG|HIRE:1|1|EMP_PKG.HIRE:1", "SCOTT|EMP_PKG|HIRE:2|2|EMP_PKG.HIRE:2" },
      Enumerate(connection, "PackageProcedures", "SCOTT", "EMP_PKG"));
    Assert.Equal(new[] { "SCOTT|DEPT|SCOTT|DEPT_DNAME_UK|2|A", "SCOTT|EMP|SCOTT|EMP_ENAME_IX|1|A" }, Enumerate(connection, "Indexes", "SCOTT", null, null));
    Assert.Equal(new[] { "SCOTT|EMP|SCOTT|EMP_PK|4|A" }, Enumerate(connection, "PrimaryKeys", "SCOTT", "EMP", null));
    // Column 4 of an Arguments row is the argument name. A name such as EMP_PKG.HIRE:2 selects the
    // arguments of that one overload, in declaration order.
    Assert.Equal(new[] { "P_ENAME", "P_DEPTNO" }, Enumerate(connection, "Arguments", "SCOTT", "EMP_PKG.HIRE:2").Select(r => r.Split('|')[4]));
    // Without a procedure name: the arguments of every standalone procedure.
    Assert.Equal(new[] { "P_EMPNO", "P_AMOUNT", "P_EMPNO", "P_DEPTNO" }, Enumerate(connection, "Arguments", "SCOTT", null).Select(r => r.Split('|')[4]));
    // A dotted name is a package and its member; with no name, every package member.
    Assert.Equal(new[] { "SCOTT|EMP_PKG|HIRE:1|1|EMP_PKG.HIRE:1", "SCOTT|EMP_PKG|HIRE:2|2|EMP_PKG.HIRE:2" }, Enumerate(connection, "PackageObjects", "SCOTT", "EMP_PKG.HIRE"));
    Assert.Equal(3, Enumerate(connection, "PackageObjects", "SCOTT", null).Count);
    // An overload's result columns: its derived parameters are asked for before it runs.
    List<string> parameters = null;
    // Enumerating ProcedureColumns opens a command editor form with no message box. The callback
    // reads the parameters the form's command already holds.
    Assert.Empty(MessageBoxes.During(() => Enumerate(connection, "ProcedureColumns", "SCOTT", "EMP_PKG.HIRE:2"),
      form => parameters = ((OracleCommand)((Devart.Common.Design.CommandEditorForm)form).Component).Parameters.Cast<OracleParameter>().Select(p => p.ParameterName).ToList()));
    Assert.Equal(new[] { "P_ENAME", "P_DEPTNO" }, parameters);
    Assert.Equal(new[] { "SCOTT|DEPT", "SCOTT|EMP" }, Enumerate(connection, "Tables", "SCOTT"));
  }

  [Fact]
  public void EnumeratorBuildsItsFilters()
  {
    string name = "HIRE:12";
    // GetOverload strips a trailing ":n" and returns n, so HIRE:12 gives 12 and leaves HIRE.
    // Without a colon it returns 0 and keeps the name, even one that ends in a digit, like SCOTT2.
    Assert.Equal(12, OracleDataObjectEnumerator.GetOverload(ref name));
    Assert.Equal("HIRE", name);
    name = "SCOTT2";
    Assert.Equal(0, OracleDataObjectEnumerator.GetOverload(ref name));
    Assert.Equal("SCOTT2", name);
    // GetStoredIndexSql and IndexType are non-public, so they are reached by reflection, and the
    // int is converted to the enum. With value 4 the query ends in IndexType > 3, and with 3 it
    // ends in IN(1, 2). Value 7 carries the table and owner condition and ends without an
    // IndexType filter.
    MethodInfo indexSql = typeof(OracleDataObjectEnumerator).GetMethod("GetStoredIndexSql", BindingFlags.Static | BindingFlags.NonPublic);
    Type indexType = typeof(OracleDataObjectEnumerator).GetNestedType("IndexType", BindingFlags.NonPublic);
    Func<int, string> filter = type => (string)indexSql.Invoke(null, new object[] { Enum.ToObject(indexType, type), "SCOTT", "EMP", null });
    Assert.EndsWith("where \"IndexType\" > 3  ) U ", filter(4));
    Assert.EndsWith("where \"IndexType\"  IN(1, 2)  ) U ", filter(3));
    Assert.Contains("I.TABLE_NAME LIKE 'EMP' AND I.OWNER= 'SCOTT'  AND", filter(7));
    Assert.EndsWith(")  ) U ", filter(7));
  }

  [Fact]
  public void ConverterRoundTripsIdentifiers()
  {
    DataConnection connection = Connect();
    DataObjectIdentifierConverter converter = connection.GetService<DataObjectIdentifierConverter>();
    // Unquoted parts keep their case when split and when joined with no format.
    Assert.Equal(new object[] { "scott", "emp" }, converter.ConvertToArray("Table", "scott.emp"));
    Assert.Equal("scott.emp", converter.ConvertToString("Table", converter.ConvertToArray("Table", "scott.emp"), DataObjectIdentifierFormat.None));
    // Quoted parts lose their quotes when split, and WithQuotes puts them back.
    Assert.Equal(new object[] { "SCOTT", "Mixed Case" }, converter.ConvertToArray("Table", "SCOTT.\"Mixed Case\""));
    Assert.Equal("SCOTT.\"Mixed Case\"", converter.ConvertToString("Table", new object[] { "SCOTT", "Mixed Case" }, DataObjectIdentifierFormat.WithQuotes));
    // Reserved words and names that start with a digit are quoted too.
    Assert.Equal("SCOTT.\"TABLE\".\"1X\".ID", converter.ConvertToString("Column", new object[] { "SCOTT", "TABLE", "1X", "ID" }, DataObjectIdentifierFormat.WithQuotes));
    // A procedure without a schema gets the connection's user.
    Assert.Equal(new object[] { "SCOTT", "GET_DNAME" }, converter.ConvertToArray("StoredProcedure", "GET_DNAME"));
    Assert.Equal("SCOTT.EMP_PKG.HIRE", converter.ConvertToString("PackageObject", new object[] { "SCOTT", "EMP_PKG.HIRE" }, DataObjectIdentifierFormat.WithQuotes));
    // A one-part identifier fills the last part.
    Assert.Equal(new object[] { null, "EMP" }, converter.ConvertToArray("Table", "EMP"));
    // More parts than the type allows, or an unclosed quote, give FormatException. An unknown type
    // name gives NotSupportedException, and a null type gives ArgumentNullException.
    Assert.Throws<FormatException>(() => converter.ConvertToArray("Table", "A.B.C"));
    Assert.Throws<FormatException>(() => converter.ConvertToArray("Table", "SCOTT.\"EMP"));
    Assert.Equal(new object[] { "SCOTT", "T1" }, converter.ConvertToArray("Trigger", "SCOTT.T1"));
    Assert.Throws<NotSupportedException>(() => converter.ConvertToArray("Trigge", "SCOTT.T1"));
    Assert.Throws<ArgumentNullException>(() => converter.ConvertToArray(null, "X"));
  }

  [Fact]
  public void ResolverGivesPartCountsByType()
  {
    // Part counts: an empty type 0, User 1, Package 2, PackageObject 4 and ForeignKeyColumn 5. The
    // unknown name "table" gives -1.
    Assert.Equal(new[] { 0, 1, 2, 4, 5, -1 }, new[] { "", "User", "Package", "PackageObject", "ForeignKeyColumn", "table" }.Select(OracleDataObjectIdentifierResolver.GetIdentifierLength));
  }

  /// <summary>The package as the IDE sites it; its services come from here, since siting a package needs WPF.</summary>
  class SitedPackage : ShellPackage, IServiceProvider
  {
    /// <summary>
    /// The test sets Dte. Until then GetService returns null for DTE, which the first broadcast
    /// relies on.
    /// </summary>
    public object Dte;
    object IServiceProvider.GetService(Type serviceType) { return serviceType == typeof(EnvDTE.DTE) ? Dte : null; }
    /// <summary>
    /// The add-in helper is created on first use and then kept in CAddinHelper.
    /// </summary>
    protected override Devart.Common.Addin.AddinHelperBase AddinHelper { get { return CAddinHelper = CAddinHelper ?? new OracleAddin((EnvDTE.DTE)Dte); } }
    protected override string ProviderName { get { return ""; } }
    protected override string ProviderDetails { get { return ""; } }
    protected override string ProviderID { get { return ""; } }
    protected override Guid GuidVsPackageCmdSet { get { return Guid.Empty; } }
  }

  [Fact]
  public void FirstBroadcastAfterTheAutomationObjectRunsTheSetupOnce()
  {
    SitedPackage package = new SitedPackage();
    ShellBroadcastListener listener = new ShellBroadcastListener(package);
    // ApplicationObject is static and shared across tests, so it is reset first.
    ShellPackage.ApplicationObject = null;
    // With no DTE to be had, the broadcast leaves ApplicationObject null.
    listener.OnBroadcastMessage(0, IntPtr.Zero, IntPtr.Zero);
    Assert.Null(ShellPackage.ApplicationObject);
    IdeStandIn.DiskProject project = new IdeStandIn.DiskProject(Path.Combine(Path.GetTempPath(), "vs-test-" + Guid.NewGuid().ToString("N")), "P", "P");
    package.Dte = project.Dte;
    listener.OnBroadcastMessage(0, IntPtr.Zero, IntPtr.Zero);
    Assert.Same(project.Dte, ShellPackage.ApplicationObject);
    // Once the setup has run, a later broadcast does not set ApplicationObject again, even though
    // the DTE is still available.
    ShellPackage.ApplicationObject = null;
    listener.OnBroadcastMessage(0, IntPtr.Zero, IntPtr.Zero);
    Assert.Null(ShellPackage.ApplicationObject);
  }

  [Fact]
  public void AboutAndFeedbackCommandsRun()
  {
    new Designer();
    IdeStandIn.DiskProject project = new IdeStandIn.DiskProject(Path.Combine(Path.GetTempPath(), "vs-test-" + Guid.NewGuid().ToString("N")), "P", "P");
    OracleAddin addin = new OracleAddin((EnvDTE.DTE)project.Dte);
    List<string> texts = MessageBoxes.During(addin.DoAbout);
    // The About text ends with the version of the loaded provider assembly.
    Assert.EndsWith("\r\nProvider version " + typeof(OracleConnection).Assembly.GetName().Version, texts.Single());
    addin.DoSendFeedback();
    // Feedback navigates to the address constant, and the project object records each navigation.
    Assert.Equal(new[] { OracleAddin.FeedbackAddress }, project.Navigated);
  }

  [Fact]
  public void DesignTimeLoaderNamesTheProvidersDataTypes()
  {
    Assert.Equal(typeof(OracleDataSet), OracleDesignTimeLoader.DataSetType);
    Assert.Equal(typeof(OracleDataTable), OracleDesignTimeLoader.DataTableType);
    // The design assembly of this assembly's file version (Mono does not check the key token).
    Assert.Equal(typeof(Devart.Data.Oracle.Wizards.OraclePackWizardLauncherService), OracleDesignTimeLoader.LoadWizardLauncherServiceType());
  }
}
