/*
 * Property editor that shows a drop-down list of names supplied by a subclass's GetValues, with an
 * "All schemas" check box under it that refills the list. EditValue stores the context in
 * currentContext for subclasses and fills the list with the current value. It then shows the panel
 * through the editor service and returns the chosen item's text, or the old value when nothing is
 * chosen.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Devart.Common.Design
{
  /// <summary>
  /// Drop-down of database object names. The list holds the user's own objects by name; with
  /// "All schemas" checked it holds every schema's objects as schema.name (GetValues' tinyName).
  /// </summary>
  public abstract class DropDownDatadaseObjectEditor : UITypeEditor
  {
    protected ITypeDescriptorContext currentContext;

    protected abstract IList GetValues(bool tinyName, object context);

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // Without the editor service, a context or an instance to read from, the value is returned
      // unchanged.
      IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
      if (service == null || context == null || context.Instance == null)
        return value;
      currentContext = context;
      object instance = context.Instance;
      using (Panel panel = new Panel())
      using (DropDownList list = new DropDownList(service))
      using (CheckBox allSchemas = new CheckBox())
      {
        allSchemas.Text = "All schemas";
        allSchemas.Dock = DockStyle.Bottom;
        // A current value that contains a dot, such as HR.EMPLOYEES, opens with All schemas
        // checked, so the list uses the same form of name.
        allSchemas.Checked = value is string && ((string)value).IndexOf('.') >= 0;
        list.Fill(GetValues(allSchemas.Checked, instance), value);
        // Each toggle refills the list with the other form of name and resizes the panel to the
        // list's new height.
        allSchemas.CheckedChanged += delegate { list.Fill(GetValues(allSchemas.Checked, instance), value); panel.Height = list.Height + allSchemas.Height; };
        list.Dock = DockStyle.Fill;
        panel.Controls.Add(list);
        panel.Controls.Add(allSchemas);
        panel.Height = list.Height + allSchemas.Height;
        service.DropDownControl(panel);
        return list.SelectedItem != null ? list.SelectedItem.ToString() : value;
      }
    }
  }
}
