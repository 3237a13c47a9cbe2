// Test helper: plays the IDE's form designer (a design surface and the property window's editor
// service), and closes the message boxes that the code under test shows, keeping their texts.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;

class Designer : IWindowsFormsEditorService, IServiceProvider, ITypeDescriptorContext
{
  public readonly DesignSurface Surface = new DesignSurface();
  /// <summary>Plays the user in a modal editor form; returns when the user is done.</summary>
  public Action<Form> OnDialog;
  /// <summary>Plays the user in a drop-down control.</summary>
  public Action<Control> OnDropDown;
  object instance;
  PropertyDescriptor property;

  public Designer()
  {
    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    Surface.BeginLoad(typeof(Form));
  }

  public IDesignerHost Host { get { return (IDesignerHost)Surface.GetService(typeof(IDesignerHost)); } }

  public T Add<T>(string name) where T : IComponent
  {
    T component = (T)Host.CreateComponent(typeof(T), name);
    IComponentInitializer initializer = Host.GetDesigner(component) as IComponentInitializer;
    if (initializer != null)
      initializer.InitializeNewComponent(null);
    return component;
  }

  public UITypeEditor Editor(object instance, string propertyName)
  {
    return (UITypeEditor)TypeDescriptor.GetProperties(instance)[propertyName].GetEditor(typeof(UITypeEditor));
  }

  /// <summary>Opens the property's editor as the property window does, and stores the value it gives.</summary>
  public object Edit(object instance, string propertyName)
  {
    this.instance = instance;
    property = TypeDescriptor.GetProperties(instance)[propertyName];
    object value = Editor(instance, propertyName).EditValue(this, this, property.GetValue(instance));
    if (!property.IsReadOnly)
      property.SetValue(instance, value);
    return value;
  }

  public UITypeEditorEditStyle Style(object instance, string propertyName)
  {
    this.instance = instance;
    property = TypeDescriptor.GetProperties(instance)[propertyName];
    return Editor(instance, propertyName).GetEditStyle(this);
  }

  /// <summary>The entries of the list box in a drop-down control.</summary>
  public static List<string> Items(Control control)
  {
    ListBox list = control as ListBox ?? (ListBox)Find<ListBox>(control);
    List<string> items = new List<string>();
    foreach (object item in list.Items)
      items.Add(item.ToString());
    return items;
  }

  public static T Find<T>(Control parent) where T : Control
  {
    foreach (Control control in parent.Controls)
    {
      if (control is T)
        return (T)control;
      T found = Find<T>(control);
      if (found != null)
        return found;
    }
    return null;
  }

  public static T Find<T>(Control parent, string name) where T : Control
  {
    return (T)parent.Controls.Find(name, true)[0];
  }

  public static object Field(object target, string name)
  {
    for (Type type = target.GetType(); type != null; type = type.BaseType)
    {
      FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
      if (field != null)
        return field.GetValue(target);
    }
    throw new MissingFieldException(name);
  }

  public static object Call(object target, string name, params object[] args)
  {
    for (Type type = target.GetType(); type != null; type = type.BaseType)
    {
      MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
      if (method != null)
        return method.Invoke(target, args);
    }
    throw new MissingMethodException(name);
  }

  public DialogResult ShowDialog(Form dialog)
  {
    dialog.Show();
    Application.DoEvents();
    OnDialog(dialog);
    DialogResult result = dialog.DialogResult;
    dialog.Hide();
    return result;
  }

  public void DropDownControl(Control control)
  {
    OnDropDown(control);
  }

  public void CloseDropDown() { }

  public object GetService(Type serviceType)
  {
    return serviceType == typeof(IWindowsFormsEditorService) ? this : Surface.GetService(serviceType);
  }

  public IContainer Container { get { return Host.Container; } }
  public object Instance { get { return instance; } }
  public PropertyDescriptor PropertyDescriptor { get { return property; } }
  public bool OnComponentChanging() { return true; }
  public void OnComponentChanged() { }
}

/// <summary>
/// Closes every form that opens modally while an action runs: a message box's text is kept, any
/// other form is first handed to inspect.
/// </summary>
static class MessageBoxes
{
  public static List<string> During(Action action, Action<Form> inspect = null)
  {
    List<string> texts = new List<string>();
    System.Collections.ArrayList before = new System.Collections.ArrayList(Application.OpenForms);
    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
    timer.Tick += delegate
    {
      foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
        if (form.GetType().Name == "MessageBoxForm")
        {
          texts.Add((string)Designer.Field(form, "msgbox_text"));
          form.Close();
        }
        else if (!before.Contains(form) && form.Visible && form.Modal)
        {
          // A timer does not tick again while its handler runs: message boxes that the inspection
          // opens are closed by a timer of their own.
          if (inspect != null)
            texts.AddRange(During(() => inspect(form)));
          form.Close();
        }
    };
    timer.Start();
    try
    {
      action();
    }
    finally
    {
      timer.Stop();
      timer.Dispose();
    }
    return texts;
  }
}
