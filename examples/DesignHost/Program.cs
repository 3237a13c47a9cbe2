// Plays the IDE's form designer: a design surface holding a form (Form1.cs of a project in a
// folder, DesignHostProject under the temp folder), a toolbox of the provider's components, the
// components placed on the surface, and a property grid in which their editors open as they do in
// the IDE. The designers come from the components' [Designer] attributes, and a component with a
// [ToolboxItem] is created through that item.
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Data.Common;
using System.IO;
using Microsoft.CSharp;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Devart.Common.Addin;
using Devart.Common.Design;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;

public class DesignHostForm : Form
{
  /// <summary>
  /// The list shows these types in this order, and the double-click handler picks the type by the
  /// list's SelectedIndex, so the array and the list entries must stay in step; reordering one
  /// without the other would create the wrong component.
  /// </summary>
  static readonly Type[] Toolbox = { typeof(OracleConnection), typeof(OracleCommand), typeof(OracleDataAdapter), typeof(OracleCommandBuilder),
    typeof(OracleScript), typeof(OraclePackage), typeof(OracleLoader), typeof(OracleQueueTable), typeof(OracleQueue), typeof(OracleAlerter), typeof(OracleMonitor) };

  public readonly DesignSurface Surface;
  public readonly IdeStandIn.DiskProject Project;
  public readonly PropertyGrid Grid = new PropertyGrid();
  /// <summary>
  /// Holds each placed component's site name; the grid finds the component again by looking that
  /// name up in the host's container.
  /// </summary>
  readonly ListBox toolbox = new ListBox();
  readonly ListBox components = new ListBox();

  public DesignHostForm(string projectFolder = null)
  {
    // With no folder given, the project lives in a fixed folder under the temp path, so separate
    // runs share it.
    Project = new IdeStandIn.DiskProject(projectFolder ?? Path.Combine(Path.GetTempPath(), "DesignHostProject"), "DesignHostProject", "DesignHostProject");
    Text = "DesignHost";
    ClientSize = new Size(900, 600);
    // The services must be in the container before the surface is built on it, because the surface
    // falls back to this parent provider for every service it does not offer itself; designers
    // asking for the project item, type resolution or naming get them from here.
    ServiceContainer services = new ServiceContainer();
    services.AddService(typeof(EnvDTE.ProjectItem), Project.Item("Form1.cs"));
    services.AddService(typeof(ITypeResolutionService), new TypeResolution(Project));
    services.AddService(typeof(INameCreationService), new NameCreation());
    Surface = new DesignSurface(services);
    // Loading with a type creates a Form as the root component; Host has no root and no designers
    // to hand out before this call.
    Surface.BeginLoad(typeof(Form));
    // This runs after BeginLoad, so the ComponentAdded handler attached next never sees the root
    // form, and the list holds only placed components. Each later addition is listed by site name
    // and selected, which through SelectedIndexChanged puts it in the grid.
    Project.ActiveDesigner = Host;
    ((IComponentChangeService)Host).ComponentAdded += delegate(object sender, ComponentEventArgs e) { components.Items.Add(e.Component.Site.Name); components.SelectedItem = e.Component.Site.Name; };
    toolbox.Dock = DockStyle.Left;
    toolbox.Width = 170;
    foreach (Type type in Toolbox)
      toolbox.Items.Add(type.Name);
    // A double-click with nothing selected gives SelectedIndex -1, which the guard skips.
    toolbox.DoubleClick += delegate { if (toolbox.SelectedIndex >= 0) Add(Toolbox[toolbox.SelectedIndex]); };
    components.Dock = DockStyle.Left;
    components.Width = 170;
    // A cleared selection gives null and empties the grid; otherwise the name must still match a
    // site name in the container, which Rename keeps true.
    components.SelectedIndexChanged += delegate { Grid.SelectedObject = components.SelectedItem == null ? null : Host.Container.Components[(string)components.SelectedItem]; };
    Grid.Dock = DockStyle.Fill;
    Grid.CommandsVisibleIfAvailable = true;
    // Editors opened from the grid ask this site for services, and GridSite hands every request to
    // the designer host.
    Grid.Site = new GridSite(Host);
    MenuStrip menu = new MenuStrip();
    ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
    // Only a selected connection opens the dialog, but the grid is refreshed either way, so values
    // changed in the dialog show at once.
    tools.DropDownItems.Add("Connect...", null, delegate { if (Selected is OracleConnection) new ConnectForm((OracleConnection)Selected).ShowDialog(this); Grid.Refresh(); });
    tools.DropDownItems.Add("Rename...", null, delegate { Rename(); });
    tools.DropDownItems.Add("Project issues...", null, delegate { ShowIssues(); });
    tools.DropDownItems.Add("Download offer...", null, delegate { new DownloadDialog("http://localhost/", "Data Tools", "1.0", @"Software\DesignHost\DontShowDownload", @"Software\DesignHost\DataTools", null, null).ShowDialog(this); });
    tools.DropDownItems.Add("Product notice", null, delegate { new ProductMessage(this, 1, null).Show(); });
    // "Form1.cs" matches the project item registered as a service in the constructor.
    tools.DropDownItems.Add("Migration wizard...", null, delegate { Devart.Data.Oracle.Wizards.OracleMigrWizardLauncherService.ActivateMigrationWizard(Project.Dte, Host, new VsIdeProject(Project.Project), "Form1.cs"); });
    tools.DropDownItems.Add("View code", null, delegate { ShowText("Code", SerializeComponents()); });
    tools.DropDownItems.Add("Generate typed DataSet", null, delegate { GenerateDataSet(); });
    menu.Items.Add(tools);
    Controls.AddRange(new Control[] { Grid, components, toolbox, menu });
    MainMenuStrip = menu;
  }

  /// <summary>
  /// Null when the grid shows nothing or shows an object that is not a component.
  /// </summary>
  IComponent Selected { get { return Grid.SelectedObject as IComponent; } }

  /// <summary>Asks for a new name of the selected component, as the IDE's rename does.</summary>
  void Rename()
  {
    if (Selected == null)
      return;
    // The dialog is seeded with the component's type name and its current site name.
    ObjectNameDialog dialog = new ObjectNameDialog(Selected.GetType().Name, Selected.Site.Name);
    dialog.OriginalName = Selected.Site.Name;
    dialog.ObjectName = Selected.Site.Name;
    if (dialog.ShowDialog(this) != DialogResult.OK)
      return;
    // The site gets the new name, and the same string replaces the selected list entry, so the
    // list still finds the component by name.
    components.Items[components.SelectedIndex] = Selected.Site.Name = dialog.ObjectName;
  }

  /// <summary>The code that the components' serializers write, as the IDE's designer loader asks for it.</summary>
  public string SerializeComponents()
  {
    // The manager uses the surface as its service provider, so serializers reach the designer host
    // and the surface's other services.
    DesignerSerializationManager manager = new DesignerSerializationManager(Surface);
    StringWriter code = new StringWriter();
    // Serializer lookup and serialization only work while a session is open, so every step stays
    // inside it.
    using (manager.CreateSession())
    {
      ((IDesignerSerializationManager)manager).AddSerializationProvider((IDesignerSerializationProvider)Activator.CreateInstance(
        typeof(CodeDomSerializer).Assembly.GetType("System.ComponentModel.Design.Serialization.CodeDomSerializationProvider"), true));
      ((IDesignerSerializationManager)manager).Context.Push(new RootContext(new CodeThisReferenceExpression(), Host.RootComponent));
      // The root form is skipped; each other component's statements, in container order, are
      // written as C# into the one writer.
      foreach (IComponent component in Host.Container.Components)
        if (component != Host.RootComponent)
          foreach (CodeStatement statement in (CodeStatementCollection)((CodeDomSerializer)manager.GetSerializer(component.GetType(), typeof(CodeDomSerializer))).Serialize(manager, component))
            new CSharpCodeProvider().GenerateCodeFromStatement(statement, code, null);
    }
    return code.ToString();
  }

  /// <summary>Runs the typed DataSet generator on the selected adapter, as the IDE's custom tool does.</summary>
  void GenerateDataSet()
  {
    OracleDataAdapter adapter = Selected as OracleDataAdapter;
    // Nothing happens unless the selection is an adapter with a select command, because FillSchema
    // reads the schema through that command.
    if (adapter == null || adapter.SelectCommand == null)
      return;
    DataSet schema = new DataSet("DataSet1");
    try
    {
      // SchemaType.Source keeps the source's own column names and puts them in a table called
      // "Table1".
      adapter.FillSchema(schema, SchemaType.Source, "Table1");
    }
    catch (Exception ex)
    {
      MessageBox.Show(this, ex.Message, Text);
      // On failure the message is shown and no code is generated.
      return;
    }
    // The dictionary key "Table1" must match the table name given to FillSchema, so the generator
    // can pair that table with this adapter.
    ShowText("DataSet1", new OracleDataSetGenerator().GenerateCode(schema, "DesignHostData", new Dictionary<string, DbDataAdapter> { { "Table1", adapter } }, new CSharpCodeProvider()));
  }

  void ShowText(string title, string text)
  {
    Form window = new Form { Text = title, ClientSize = new Size(700, 500) };
    // A multiline TextBox breaks lines only at "\r\n", so each bare "\n" is widened.
    window.Controls.Add(new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = text.Replace("\n", "\r\n"), Font = new Font(FontFamily.GenericMonospace, 9) });
    window.ShowDialog(this);
  }

  /// <summary>Lists the components that lack a connection, as the IDE's project check does.</summary>
  void ShowIssues()
  {
    // The columns are filled by position in Rows.Add below, so their order and the argument order
    // must match.
    DataTable issues = new DataTable();
    issues.Columns.Add("Project", typeof(string));
    issues.Columns.Add("Type", typeof(int));
    issues.Columns.Add("Description", typeof(string));
    issues.Columns.Add("Checked", typeof(bool));
    issues.Columns.Add("Action", typeof(int));
    foreach (IComponent component in Host.Container.Components)
    {
      PropertyDescriptor connection = TypeDescriptor.GetProperties(component)["Connection"];
      // A component with an unset Connection property gives a row with type 2 and action 1; for
      // example, an unconnected oracleCommand1 gives ("DesignHost", 2, "oracleCommand1 has no
      // connection.", false, 1). Anything else except a Form gives a type 0, action 0 row; the
      // root form has no Connection property, so it falls to the else branch and is left out.
      if (connection != null && connection.GetValue(component) == null)
        issues.Rows.Add("DesignHost", 2, component.Site.Name + " has no connection.", false, 1);
      else if (!(component is Form))
        issues.Rows.Add("DesignHost", 0, component.Site.Name + " is ready.", false, 0);
    }
    Form window = new Form { Text = "Project issues", ClientSize = new Size(560, 300) };
    ProjectIssuesPanel panel = new ProjectIssuesPanel { Dock = DockStyle.Fill };
    // The handler expects the sender to be a control whose Tag holds the issue's DataRow.
    panel.ValidationChanged += delegate(object sender, EventArgs e) { MessageBox.Show(window, (string)((DataRow)((Control)sender).Tag)["Description"], "Fix"); };
    panel.DataSource = issues;
    window.Controls.Add(panel);
    window.ShowDialog(this);
  }

  /// <summary>
  /// Fetched from the surface on each access instead of kept in a field.
  /// </summary>
  public IDesignerHost Host { get { return (IDesignerHost)Surface.GetService(typeof(IDesignerHost)); } }

  /// <summary>Places a new component on the surface, as dropping it from the toolbox does.</summary>
  public void Add(Type type)
  {
    // TypeDescriptor also returns inherited and default attributes, so a plain component still
    // gets an attribute naming the base ToolboxItem; excluding that type leaves only toolbox items
    // a component asked for itself.
    ToolboxItemAttribute item = (ToolboxItemAttribute)TypeDescriptor.GetAttributes(type)[typeof(ToolboxItemAttribute)];
    if (item != null && item.ToolboxItemType != null && item.ToolboxItemType != typeof(System.Drawing.Design.ToolboxItem))
    {
      ((System.Drawing.Design.ToolboxItem)Activator.CreateInstance(item.ToolboxItemType)).CreateComponents(Host);
      return;
    }
    IComponent component = Host.CreateComponent(type);
    // A designer that can initialize a new component is given no default values; a designer
    // without that interface leaves the component as created.
    IComponentInitializer initializer = Host.GetDesigner(component) as IComponentInitializer;
    if (initializer != null)
      initializer.InitializeNewComponent(null);
  }

  /// <summary>Names new components after their type, as the IDE does: oracleConnection1, oracleConnection2, ...</summary>
  class NameCreation : INameCreationService
  {
    public string CreateName(IContainer container, Type type)
    {
      int n = 1;
      // The type name with its first letter lowered becomes the stem, and n counts up from 1 to
      // the first free number. With oracleCommand1 and oracleCommand2 placed, the next is
      // oracleCommand3; with only oracleCommand2 placed, the gap is filled with oracleCommand1.
      string name = char.ToLower(type.Name[0]) + type.Name.Substring(1);
      while (container.Components[name + n] != null)
        n++;
      return name + n;
    }

    /// <summary>
    /// Any non-empty name passes, and ValidateName never throws.
    /// </summary>
    public bool IsValidName(string name) { return !string.IsNullOrEmpty(name); }
    public void ValidateName(string name) { }
  }

  /// <summary>Finds types in the project's last build, then in the loaded assemblies, as the IDE does.</summary>
  class TypeResolution : ITypeResolutionService
  {
    readonly IdeStandIn.DiskProject project;

    public TypeResolution(IdeStandIn.DiskProject project)
    {
      this.project = project;
    }

    public Type GetType(string name, bool throwOnError, bool ignoreCase)
    {
      // The project is asked first, then Type.GetType, then each loaded assembly in turn; once a
      // type is found, the ?? leaves it in place, so the first match wins.
      Type type = project.GetType(name) ?? Type.GetType(name);
      foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        type = type ?? assembly.GetType(name);
      // A missing type throws only when throwOnError is set; otherwise the caller gets null.
      if (type == null && throwOnError)
        throw new TypeLoadException(name);
      return type;
    }

    public Type GetType(string name, bool throwOnError) { return GetType(name, throwOnError, false); }
    public Type GetType(string name) { return GetType(name, false, false); }
    public System.Reflection.Assembly GetAssembly(System.Reflection.AssemblyName name) { return GetAssembly(name, false); }
    public System.Reflection.Assembly GetAssembly(System.Reflection.AssemblyName name, bool throwOnError) { return System.Reflection.Assembly.Load(name); }
    public string GetPathOfAssembly(System.Reflection.AssemblyName name) { return GetAssembly(name).Location; }
    public void ReferenceAssembly(System.Reflection.AssemblyName name) { }
  }

  /// <summary>Gives the grid's editors the designer's services, as the IDE's property window does.</summary>
  class GridSite : ISite
  {
    readonly IDesignerHost host;

    public GridSite(IDesignerHost host)
    {
      this.host = host;
    }

    /// <summary>
    /// The grid's site stands for no component; only its services matter.
    /// </summary>
    public IComponent Component { get { return null; } }
    public IContainer Container { get { return host.Container; } }
    /// <summary>
    /// Reporting design mode makes editors that check it act as they do in a designer.
    /// </summary>
    public bool DesignMode { get { return true; } }
    public string Name { get; set; }

    public object GetService(Type serviceType)
    {
      // Every request goes to the designer host, so editors find the same host, type resolution,
      // naming and project item services that the designers use.
      return host.GetService(serviceType);
    }
  }

  /// <summary>
  /// Windows Forms dialogs, and the OLE services some editors use, need a single-threaded apartment
  /// on the UI thread.
  /// </summary>
  [STAThread]
  static void Main()
  {
    Application.Run(new DesignHostForm());
  }
}
