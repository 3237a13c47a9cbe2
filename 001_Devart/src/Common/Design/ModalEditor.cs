using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits a property in a modal form: CreateForm builds the form for the component that owns the
  /// property, and when the form closes with OK, GetValue reads the new property value from it.
  /// </summary>
  public abstract class ModalEditor : UITypeEditor
  {
    protected IServiceProvider provider;
    protected Form form;

    protected abstract Form CreateForm(object value);

    protected abstract object GetValue();

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      this.provider = provider;
      using (form = CreateForm(context != null && context.Instance != null ? context.Instance : value))
      {
        IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
        DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
        return result == DialogResult.OK ? GetValue() : value;
      }
    }
  }
}
