// Plays the IDE's form designer: a design surface holding a form, a toolbox of the provider's
// components, the components placed on the surface, and a property grid in which their editors
// open as they do in the IDE. The designers come from the components' [Designer] attributes.
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Devart.Data.Oracle;

public class DesignHostForm : Form
{
  static readonly Type[] Toolbox = { typeof(OracleConnection), typeof(OracleCommand), typeof(OracleDataAdapter), typeof(OracleCommandBuilder),
    typeof(OracleScript), typeof(OraclePackage), typeof(OracleLoader), typeof(OracleQueueTable), typeof(OracleQueue), typeof(OracleAlerter), typeof(OracleMonitor) };

  public readonly DesignSurface Surface = new DesignSurface();
  public readonly PropertyGrid Grid = new PropertyGrid();
  readonly ListBox toolbox = new ListBox();
  readonly ListBox components = new ListBox();

  public DesignHostForm()
  {
    Text = "DesignHost";
    ClientSize = new Size(900, 600);
    Surface.BeginLoad(typeof(Form));
    toolbox.Dock = DockStyle.Left;
    toolbox.Width = 170;
    foreach (Type type in Toolbox)
      toolbox.Items.Add(type.Name);
    toolbox.DoubleClick += delegate { if (toolbox.SelectedIndex >= 0) Add(Toolbox[toolbox.SelectedIndex]); };
    components.Dock = DockStyle.Left;
    components.Width = 170;
    components.SelectedIndexChanged += delegate { Grid.SelectedObject = components.SelectedItem == null ? null : Host.Container.Components[(string)components.SelectedItem]; };
    Grid.Dock = DockStyle.Fill;
    Grid.Site = new GridSite(Host);
    Controls.AddRange(new Control[] { Grid, components, toolbox });
  }

  public IDesignerHost Host { get { return (IDesignerHost)Surface.GetService(typeof(IDesignerHost)); } }

  /// <summary>Places a new component on the surface, as dropping it from the toolbox does, and selects it.</summary>
  public IComponent Add(Type type)
  {
    int n = 1;
    string name = char.ToLower(type.Name[0]) + type.Name.Substring(1);
    while (Host.Container.Components[name + n] != null)
      n++;
    IComponent component = Host.CreateComponent(type, name + n);
    IComponentInitializer initializer = Host.GetDesigner(component) as IComponentInitializer;
    if (initializer != null)
      initializer.InitializeNewComponent(null);
    components.Items.Add(component.Site.Name);
    components.SelectedItem = component.Site.Name;
    return component;
  }

  /// <summary>Gives the grid's editors the designer's services, as the IDE's property window does.</summary>
  class GridSite : ISite
  {
    readonly IDesignerHost host;

    public GridSite(IDesignerHost host)
    {
      this.host = host;
    }

    public IComponent Component { get { return null; } }
    public IContainer Container { get { return host.Container; } }
    public bool DesignMode { get { return true; } }
    public string Name { get; set; }

    public object GetService(Type serviceType)
    {
      return host.GetService(serviceType);
    }
  }

  [STAThread]
  static void Main()
  {
    Application.Run(new DesignHostForm());
  }
}
