using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits a property with a drop-down list. The list is read once per editor, or on every
  /// drop-down when DynamicValueList is set; ApplyEditedValue turns the chosen entry into the value.
  /// </summary>
  public abstract class PopUpEditor : UITypeEditor
  {
    protected object component;
    private ArrayList valueList;

    protected bool DynamicValueList { get; set; }

    protected abstract ArrayList GetValueList(object component);

    protected virtual void ApplyEditedValue(ITypeDescriptorContext context, object value, ref object result)
    {
      result = value;
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
      if (service == null)
        return value;
      component = context == null ? null : context.Instance;
      if (valueList == null || DynamicValueList)
        valueList = GetValueList(component);
      object chosen = DropDownList.Show(service, valueList, value);
      if (chosen == null)
        return value;
      object result = value;
      ApplyEditedValue(context, chosen.ToString(), ref result);
      return result;
    }
  }

  /// <summary>
  /// The list box that the drop-down editors show; a click or Enter picks the entry.
  /// </summary>
  internal class DropDownList : ListBox
  {
    public DropDownList(IWindowsFormsEditorService service)
    {
      BorderStyle = BorderStyle.None;
      Click += delegate { service.CloseDropDown(); };
      KeyDown += delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Return) service.CloseDropDown(); };
    }

    public void Fill(IEnumerable values, object current)
    {
      Items.Clear();
      foreach (object value in values)
        Items.Add(value);
      SelectedIndex = current == null ? -1 : Items.IndexOf(current.ToString());
      Height = Math.Min(Math.Max(Items.Count, 1), 12) * ItemHeight + 4;
    }

    /// <summary>Shows the values under the property; the entry picked, or null when none was.</summary>
    public static object Show(IWindowsFormsEditorService service, IEnumerable values, object current)
    {
      using (DropDownList list = new DropDownList(service))
      {
        list.Fill(values, current);
        int selected = list.SelectedIndex;
        service.DropDownControl(list);
        return list.SelectedIndex >= 0 && list.SelectedIndex != selected ? list.SelectedItem : null;
      }
    }
  }
}
