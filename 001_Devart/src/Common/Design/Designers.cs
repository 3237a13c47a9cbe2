using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

namespace Devart.Common.Design
{
  /// <summary>The designer of command builder components.</summary>
  public class CommandBuilderDesigner : ComponentDesigner
  {
  }

  /// <summary>The designer of monitor components.</summary>
  public class DbMonitorDesigner : ComponentDesigner
  {
  }
}

namespace Devart.Common.Design
{
  /// <summary>
  /// The designer of components that refer to other components; ccs is the designer's component
  /// change service, ready for ComponentEventMonitor.
  /// </summary>
  public class CRComponentDesigner : ComponentDesigner
  {
    protected IComponentChangeService ccs;

    public override void Initialize(IComponent component)
    {
      base.Initialize(component);
      ccs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
    }
  }

  /// <summary>
  /// Clears a reference property when the component it refers to is removed from the designer:
  /// every component of the monitored type (and, unless exactType, of its subtypes) that refers
  /// to the removed component gets null.
  /// </summary>
  public class ComponentEventMonitor
  {
    private static readonly List<ComponentEventMonitor> monitors = new List<ComponentEventMonitor>();
    private readonly IComponentChangeService ccs;
    private readonly Type type;
    private readonly bool exactType;
    private readonly PropertyInfo property;

    private ComponentEventMonitor(IComponentChangeService ccs, Type type, bool exactType, PropertyInfo property)
    {
      this.ccs = ccs;
      this.type = type;
      this.exactType = exactType;
      this.property = property;
      ccs.ComponentRemoving += new ComponentEventHandler(OnComponentRemoving);
    }

    /// <summary>Monitors the property once per change service, however many designers ask.</summary>
    public static ComponentEventMonitor RegisterEvent(IComponentChangeService ccs, Type type, bool exactType, PropertyInfo property)
    {
      lock (monitors)
      {
        ComponentEventMonitor monitor = monitors.Find(m => m.ccs == ccs && m.type == type && m.property == property);
        if (monitor == null)
          monitors.Add(monitor = new ComponentEventMonitor(ccs, type, exactType, property));
        return monitor;
      }
    }

    private void OnComponentRemoving(object sender, ComponentEventArgs e)
    {
      if (e.Component.Site == null || e.Component.Site.Container == null)
        return;
      PropertyDescriptor descriptor = TypeDescriptor.GetProperties(type)[property.Name];
      foreach (IComponent component in e.Component.Site.Container.Components)
        if ((exactType ? component.GetType() == type : type.IsInstanceOfType(component)) && property.GetValue(component, null) == e.Component)
          descriptor.SetValue(component, null);
    }
  }
}
