using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits one parameter's value: CreateEditorControl makes the editing control, LoadValue fills it
  /// and SaveValue writes it back on OK. A value that does not parse is refused with a message.
  /// The context is the parameters frame (its selected parameter is edited) or the parameter.
  /// </summary>
  public class ParameterValueEditorForm : ComponentEditorForm
  {
    protected DbParameter parameter;
    private Control editor;

    public ParameterValueEditorForm(object context)
    {
      parameter = context is ParametersFrame ? ((ParametersFrame)context).SelectedParameter : (DbParameter)context;
      Text = "Value of " + parameter.ParameterName;
      btOK.Visible = btCancel.Visible = true;
    }

    protected virtual Control CreateEditorControl()
    {
      TextBox textBox = new TextBox();
      textBox.Multiline = true;
      textBox.ScrollBars = ScrollBars.Both;
      return textBox;
    }

    protected virtual void LoadValue()
    {
      editor.Text = new SpecificValue(parameter.DbType, parameter.Value).ToString();
    }

    protected virtual void SaveValue()
    {
      SpecificValue value = new SpecificValue(parameter.DbType, null);
      value.SetString(editor.Text);
      parameter.Value = value.NativeValue;
    }

    protected override void Init()
    {
      // A derived editor may size the form after the buttons were placed: they keep to its corner.
      btCancel.Location = new Point(ClientSize.Width - btCancel.Width - 13, ClientSize.Height - btCancel.Height - 9);
      btOK.Location = new Point(btCancel.Left - btOK.Width - 5, btCancel.Top);
      editor = CreateEditorControl();
      editor.Name = "editor";
      editor.SetBounds(8, 8, ClientSize.Width - 16, btOK.Top - 16);
      editor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      Controls.Add(editor);
      LoadValue();
    }

    protected override bool AcceptChanges()
    {
      try
      {
        SaveValue();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      Modified = true;
      return base.AcceptChanges();
    }
  }
}
