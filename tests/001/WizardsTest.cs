/*
 * Covers the package wizard that runs when an OraclePackage is dropped onto a design host, the
 * migration wizard launcher, and two helpers of OraclePackageWizard. Host builds a design host in
 * a new temporary project folder that already holds a connection component. Drop adds a package,
 * answers the chooser form by checking the named radio button, and passes any later window to the
 * wizard callback. It returns the components that appeared. The typed path generates a class file
 * in the project, builds it and places an instance of the built type, which a later drop can then
 * pick as an existing typed package.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devart.Common.Design;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Devart.Data.Oracle.Wizards;
using Xunit;

[Collection("UI")]
public class WizardsTest
{
  static DesignHostForm Host()
  {
    new Designer();
    DesignHostForm host = new DesignHostForm(Path.Combine(Path.GetTempPath(), "wizard-test-" + Guid.NewGuid().ToString("N")));
    // The connection is created through the design host, so it is sited as oracleConnection1, the
    // name that later assertions look up.
    OracleConnection connection = (OracleConnection)host.Host.CreateComponent(typeof(OracleConnection));
    connection.ConnectionString = ConnectionEditorsTest.ConnectionString;
    return host;
  }

  /// <summary>Drops an OraclePackage from the toolbox and answers the chooser with the given choice.</summary>
  static List<IComponent> Drop(DesignHostForm host, string choice, Action<Form> wizard = null)
  {
    // The container is snapshotted before the drop, and the set difference afterwards is exactly
    // what the drop added.
    List<IComponent> before = host.Host.Container.Components.Cast<IComponent>().ToList();
    MessageBoxes.During(() => host.Add(typeof(OraclePackage)), form =>
    {
      // The chooser comes first. Any other window the drop opens goes to the wizard callback, when
      // one is given.
      if (form is OraclePackageChooserForm)
      {
        ((RadioButton)Designer.Field(form, choice)).Checked = true;
        ((Button)Designer.Field(form, "btOK")).PerformClick();
      }
      else if (wizard != null)
        wizard(form);
    });
    return host.Host.Container.Components.Cast<IComponent>().Except(before).ToList();
  }

  static Button WizardButton(Form form, string name)
  {
    return (Button)Designer.Field(form, name);
  }

  [Fact]
  public void ChooserPlacesUntypedNewTypedAndExistingTypedPackages()
  {
    DesignHostForm host = Host();
    Assert.IsType<OraclePackage>(Drop(host, "rbUntyped").Single());

    List<string> packages = null, allPackages = null;
    // The package list first shows the user's packages without an owner, and with rbAll every
    // schema's packages with owners. rbUser is restored before going on, so the package placed is
    // the user's own.
    List<IComponent> added = Drop(host, "rbNewTyped", form =>
    {
      ListBox list = Designer.Find<ListBox>(form, "lbxPackages");
      packages = list.Items.Cast<object>().Select(i => i.ToString()).ToList();
      Designer.Find<RadioButton>(form, "rbAll").Checked = true;
      allPackages = list.Items.Cast<object>().Select(i => i.ToString()).ToList();
      Designer.Find<RadioButton>(form, "rbUser").Checked = true;
      WizardButton(form, "btNext").PerformClick();
      Designer.Find<TextBox>(form, "edTypeName").Text = "Employees";
      Designer.Find<TextBox>(form, "edNamespace").Text = "Company.Data";
      WizardButton(form, "btNext").PerformClick();
      Designer.Find<CheckBox>(form, "cbAddToDesigner").Checked = true;
      WizardButton(form, "btNext").PerformClick();
    });
    Assert.Equal(new[] { "EMP_PKG" }, packages);
    Assert.Equal(new[] { "HR.JOB_PKG", "SCOTT.EMP_PKG" }, allPackages);

    // The file is named after the chosen type name. Oracle names pass through CorrectName, so
    // COUNT_EMPS becomes CountEmps and the parameter P_ENAME becomes pEname.
    string code = File.ReadAllText(Path.Combine(host.Project.Folder, "Employees.cs"));
    Assert.Contains("namespace Company.Data", code);
    Assert.Contains("public class Employees : Devart.Data.Oracle.OraclePackage", code);
    Assert.Contains("public decimal CountEmps()", code);
    Assert.Contains("public void Hire(string pEname, out decimal result)", code);
    Assert.Equal(new[] { "Devart.Data", "Devart.Data.Oracle" }, host.Project.References);
    Assert.Equal(0, host.Project.LastBuildInfo);
    OraclePackage placed = (OraclePackage)added.Single();
    Assert.Equal("Company.Data.Employees", placed.GetType().FullName);
    Assert.Equal("SCOTT.EMP_PKG", placed.PackageName);
    // The placed package is wired to the connection already on the host.
    Assert.Same(host.Host.Container.Components["oracleConnection1"], placed.Connection);

    // The built class is now offered as an existing typed package.
    Assert.Equal("Company.Data.Employees", Drop(host, "rbExistingTyped").Single().GetType().FullName);
  }

  [Fact]
  public void WizardWithoutPackagesCannotGoOn()
  {
    DesignHostForm host = Host();
    ((OracleConnection)host.Host.Container.Components["oracleConnection1"]).ConnectionString = StandIn.Create("NOPACKAGES");
    bool? next = null;
    Drop(host, "rbNewTyped", form => next = WizardButton(form, "btNext").Enabled);
    Assert.False(next);
  }

  [Fact]
  public void MigrationWizardOpensItsWindow()
  {
    DesignHostForm host = Host();
    Form window = null;
    // The only window opened is captured, and it must be the migration wizard.
    MessageBoxes.During(() => OracleMigrWizardLauncherService.ActivateMigrationWizard(host.Project.Dte, host.Host, new VsIdeProject(host.Project.Project), "Form1.cs"),
      form => window = form);
    Assert.IsType<MigrWizardForm>(window);
  }

  /// <summary>
  /// CorrectName is private. capital decides whether the first letter is upper-cased, which is how
  /// method names differ from parameter names.
  /// </summary>
  static string CorrectName(string name, CaseStyle caseStyle, bool removeUnderscores, bool capital = true)
  {
    OraclePackageWizard generator = new OraclePackageWizard { CaseMode = caseStyle, RemoveUnderscores = removeUnderscores };
    return (string)Designer.Call(generator, "CorrectName", name, capital);
  }

  [Fact]
  public void NamesFollowTheCaseStyle()
  {
    Assert.Equal("EmpPkg", CorrectName("EMP_PKG", CaseStyle.PascalCase, true));
    Assert.Equal("pEname", CorrectName("P_ENAME", CaseStyle.PascalCase, true, false));
    // CamelCase with underscores removed yields emppkg, all lower case, not empPkg.
    Assert.Equal("emppkg", CorrectName("EMP_PKG", CaseStyle.CamelCase, true));
    Assert.Equal("EMP_PKG", CorrectName("emp_pkg", CaseStyle.UpperCase, false));
    Assert.Equal("Emp_Pkg", CorrectName("Emp_Pkg", CaseStyle.AsIs, false));
    // Leading digits are dropped, and ":n" (an overload's number) ends the name.
    Assert.Equal("StItem", CorrectName("1ST_ITEM", CaseStyle.PascalCase, true));
    Assert.Equal("Hire", CorrectName("HIRE:2", CaseStyle.PascalCase, true));
    // A name made only of digits loses them all.
    Assert.Equal("", CorrectName("123", CaseStyle.PascalCase, true));
  }

  [Fact]
  public void OracleTypesMapToClrTypes()
  {
    OracleConnection connection = new OracleConnection(ConnectionEditorsTest.ConnectionString);
    connection.Open();
    // GetClrType takes an open connection because object types are looked up in the dictionary.
    // nullable turns value types into their Nullable form, while reference types such as string
    // stay as they are.
    Func<OracleDbType, bool, Type> map = (type, nullable) => OraclePackageWizard.GetClrType(new OracleParameter("p", type), connection, nullable);
    Assert.Equal(typeof(decimal), map(OracleDbType.Number, false));
    Assert.Equal(typeof(decimal?), map(OracleDbType.Integer, true));
    Assert.Equal(typeof(string), map(OracleDbType.Clob, true));
    Assert.Equal(typeof(DateTime?), map(OracleDbType.TimeStamp, true));
    Assert.Equal(typeof(byte[]), map(OracleDbType.Raw, false));
    Assert.Equal(typeof(OracleCursor), map(OracleDbType.Cursor, false));
    // Float is not mapped and throws NotSupportedException.
    Assert.Throws<NotSupportedException>(() => map(OracleDbType.Float, false));
    // An object parameter takes the kind of its named type from the dictionary.
    OracleParameter address = new OracleParameter("p", OracleDbType.Object) { ObjectTypeName = "SCOTT.ADDRESS_T" };
    Assert.Equal(typeof(NativeOracleObject), OraclePackageWizard.GetClrType(address, connection, false));
    address.ObjectTypeName = "SCOTT.NO_SUCH_T";
    // An unknown object type surfaces the server's OracleException, with no fallback type.
    Assert.Equal(4043, Assert.Throws<OracleException>(() => OraclePackageWizard.GetClrType(address, connection, false)).Code);
    connection.Close();
  }
}
