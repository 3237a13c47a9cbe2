using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Devart.Common.Design;
using Devart.Common.Design.WizardBase;
using Devart.Data.Oracle.Design;

namespace Devart.Data.Oracle.Wizards
{
  /// <summary>Naming style of the generated methods and parameters.</summary>
  internal enum CaseStyle
  {
    /// <summary>Capitalized words: the first letter and each letter after an underscore.</summary>
    PascalCase,
    /// <summary>Lower case.</summary>
    CamelCase,
    UpperCase,
    AsIs
  }

  /// <summary>
  /// The package wizard: choose a package, set the code generation options, then the wrapper class
  /// is written into the project and, if asked, an instance is placed on the designer.
  /// </summary>
  internal class OracleWizard : DesignWizard
  {
    public OracleWizard()
    {
      pages.Add(new PackageSelectionPage(this));
      pages.Add(new CodeGenerationPage(this));
      pages.Add(new FinishWizardPage(this));
      ListForUserTables = new ArrayList();
      ListForAllTables = new ArrayList();
    }

    protected override WizardForm CreateForm()
    {
      return new PackageWizardForm();
    }

    public OraclePackageWizard Generator { get; } = new OraclePackageWizard();

    /// <summary>The connection component on the designer, which a placed package uses.</summary>
    public OracleConnection Connection { get; set; }

    /// <summary>The wizard's own connection, when the designer has no connection component.</summary>
    public OracleConnection OracleConnection { get; set; }

    /// <summary>The connection that the dictionary is read through.</summary>
    public OracleConnection SourceConnection
    {
      get { return Connection ?? OracleConnection; }
    }

    public string DbUser { get; set; }
    public string DbHost { get; set; }

    /// <summary>The packages of the user and of all schemas, read once per wizard.</summary>
    public ArrayList ListForUserTables { get; private set; }
    public ArrayList ListForAllTables { get; private set; }

    public void AddToDesigner(bool addToDesigner)
    {
      Generator.AddToDesigner = addToDesigner;
    }

    /// <summary>Writes the wrapper class into the project folder; false when the user keeps the existing file.</summary>
    public bool GenerateCode()
    {
      Generator.Connection = SourceConnection;
      Generator.DesignerHost = DesignerHost;
      return Generator.GenerateFile(Project.Project);
    }

    /// <summary>Adds the generated file and the provider's references to the project, and the instance to the designer.</summary>
    protected override bool OnFinish()
    {
      Generator.InsertComponent(this, Project.Project);
      return true;
    }
  }

  /// <summary>Starts the package wizard on a designer's project.</summary>
  public class OraclePackWizardLauncherService
  {
    /// <summary>
    /// The wizard reads the dictionary through the designer's first connection component, or,
    /// when there is none, through a connection that the login dialog opens.
    /// </summary>
    public static void ActivatePackageWizard(IDesignerHost designerHost, IIdeProject project, string documentName)
    {
      OracleWizard wizard = new OracleWizard();
      foreach (IComponent component in designerHost.Container.Components)
        if (component is OracleConnection)
        {
          wizard.Connection = (OracleConnection)component;
          break;
        }
      if (wizard.Connection == null)
      {
        OracleConnection connection = new OracleConnection();
        using (ConnectForm login = new ConnectForm(connection))
          if (login.ShowDialog() != DialogResult.OK)
            return;
        wizard.OracleConnection = connection;
      }
      wizard.ShowWizard(designerHost, project, documentName);
    }
  }

  /// <summary>The migration wizard: its window for the host, project and document.</summary>
  internal class MigrationWizard : DesignWizard
  {
    public MigrationWizard(object application)
    {
      Application = application;
    }

    /// <summary>The IDE's automation object.</summary>
    public object Application { get; private set; }

    protected override WizardForm CreateForm()
    {
      return new MigrWizardForm();
    }
  }

  /// <summary>
  /// The wizard in which ObjectsWizardPage chooses object types; its choice goes back to the
  /// connection form. The page caches the types of a user and of all schemas here.
  /// </summary>
  internal class ConnectionHelper : Wizard
  {
    public ConnectionHelper(ConnectionStringForm connectionForm, OracleConnection connection)
    {
      ConnectionForm = connectionForm;
      Connection = connection;
      ObjectsHash = new SortedList();
      KnownTypes = new SortedList();
      pages.Add(new ObjectsWizardPage(this));
    }

    public ConnectionStringForm ConnectionForm { get; private set; }
    public OracleConnection Connection { get; private set; }
    public string UserName { get; set; }
    public string DBName { get; set; }
    public SortedList ObjectsHash { get; private set; }
    public SortedList KnownTypes { get; private set; }
  }
}
