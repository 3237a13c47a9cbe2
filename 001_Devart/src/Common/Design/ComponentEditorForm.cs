using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Common.Design
{
  /// <summary>
  /// Base of the design-time editor forms. When the form loads, the component is handed to
  /// SetComponent and Init runs; OK applies the edits through AcceptChanges and, when anything was
  /// modified, tells the designer that the edited object changed.
  /// </summary>
  public class ComponentEditorForm : Form
  {
    protected Button btOK;
    protected Button btCancel;

    public ComponentEditorForm()
    {
      btOK = new Button();
      btCancel = new Button();
      btOK.Text = "OK";
      btOK.Location = new Point(336, 273);
      btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      btOK.Visible = false;
      btOK.Click += new EventHandler(btOK_Click);
      btCancel.Text = "Cancel";
      btCancel.Location = new Point(416, 273);
      btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      btCancel.Visible = false;
      btCancel.DialogResult = DialogResult.Cancel;
      ClientSize = new Size(504, 305);
      Controls.Add(btOK);
      Controls.Add(btCancel);
      AcceptButton = btOK;
      CancelButton = btCancel;
      FormBorderStyle = FormBorderStyle.Sizable;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
    }

    /// <summary>The component being edited.</summary>
    public object Component { get; set; }

    /// <summary>Set by the editors when the user changes anything.</summary>
    public bool Modified { get; set; }

    public virtual void SetComponent(IComponent value)
    {
      Component = value;
    }

    protected virtual void Init() { }

    /// <summary>Applies the edits; returning false keeps the form open.</summary>
    protected virtual bool AcceptChanges()
    {
      object edited = GetEditedObject();
      IComponent component = edited as IComponent;
      if (Modified && component != null && component.Site != null)
      {
        IComponentChangeService changeService = (IComponentChangeService)component.Site.GetService(typeof(IComponentChangeService));
        if (changeService != null)
          changeService.OnComponentChanged(edited, null, null, null);
      }
      return true;
    }

    protected virtual object GetEditedObject()
    {
      return Component;
    }

    protected override void OnLoad(EventArgs e)
    {
      if (Component is IComponent)
        SetComponent((IComponent)Component);
      Init();
      base.OnLoad(e);
    }

    private void btOK_Click(object sender, EventArgs e)
    {
      if (AcceptChanges())
        DialogResult = DialogResult.OK;
    }
  }
}
