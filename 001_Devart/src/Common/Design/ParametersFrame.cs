/*
 * User control that edits a DbCommand's Parameters collection directly. SetCommand loads the
 * provider's type list and refreshes. FillControls lists the parameter names, and selecting one
 * calls SelectedParameterChanged to copy its properties into the detail controls. Each detail
 * handler writes back into SelectedParameter and sets Modified, but only when Editing is true, so
 * filling the controls from code changes nothing. SetCommand has to run before any member that
 * reads Command.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits a command's parameters: the list on the left adds, removes and renames them; the panel
  /// on the right edits the selected one's type, direction, value, size and source column. The
  /// provider's frame supplies its types through GetTypeValues, GetSelectedType and SetSelectedType.
  /// While loadingParam is set, the controls are being filled and their handlers leave the
  /// parameter alone.
  /// </summary>
  public class ParametersFrame : UserControl
  {
    protected Label lbParameterName = new Label();
    protected ListView lvParamName = new ListView();
    protected Button btAdd = new Button();
    protected Button btRemove = new Button();
    protected Panel panel1 = new Panel();
    protected Label lbType = new Label();
    protected ComboBox cbType = new ComboBox();
    protected Label lbDirection = new Label();
    protected ComboBox cbDirection = new ComboBox();
    protected Label lbValue = new Label();
    protected TextBox edValue = new TextBox();
    protected Button btValue = new Button();
    protected CheckBox cbNull = new CheckBox();
    protected CheckBox cbIsNullMapping = new CheckBox();
    protected Label lbSize = new Label();
    protected TextBox edSize = new TextBox();
    protected Label lbSourceColumn = new Label();
    protected ComboBox cbSourceColumn = new ComboBox();
    protected Label lbSourceVersion = new Label();
    protected ComboBox cbSourceVersion = new ComboBox();
    protected bool loadingParam;

    public ParametersFrame()
    {
      // Sized first: the anchored controls keep their distances to the edges of this size.
      Size = new Size(481, 273);
      // details and names are parallel arrays. Entry i gives control i its Name and a TabIndex of
      // i+1 inside panel1, so tab order follows the array order.
      Control[] details = { lbType, cbType, lbDirection, cbDirection, lbValue, edValue, btValue, cbNull, cbIsNullMapping,
        lbSize, edSize, lbSourceColumn, cbSourceColumn, lbSourceVersion, cbSourceVersion };
      string[] names = { "lbType", "cbType", "lbDirection", "cbDirection", "lbValue", "edValue", "btValue", "cbNull", "cbIsNullMapping",
        "lbSize", "edSize", "lbSourceColumn", "cbSourceColumn", "lbSourceVersion", "cbSourceVersion" };
      for (int i = 0; i < details.Length; i++)
      {
        details[i].Name = names[i];
        details[i].TabIndex = i + 1;
      }
      lbParameterName.Name = "lbParameterName";
      lbParameterName.Text = "Parameters:";
      lbParameterName.SetBounds(8, 8, 152, 14);
      lvParamName.Name = "lvParamName";
      lvParamName.SetBounds(8, 24, 152, 205);
      lvParamName.View = View.List;
      lvParamName.MultiSelect = false;
      lvParamName.HideSelection = false;
      lvParamName.LabelEdit = true;
      lvParamName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      // Clearing the selection also fires this event; only an actual selection loads the details.
      lvParamName.SelectedIndexChanged += delegate { if (SelectedIndex >= 0) SelectedParameterChanged(SelectedIndex); };
      lvParamName.AfterLabelEdit += new LabelEditEventHandler(lvParamName_AfterLabelEdit);
      btAdd.Name = "btAdd";
      btAdd.Text = "Add";
      btAdd.SetBounds(8, 239, 72, 23);
      btAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      btAdd.Click += delegate { AddParameter(); };
      btRemove.Name = "btRemove";
      btRemove.Text = "Remove";
      btRemove.SetBounds(88, 239, 72, 23);
      btRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      btRemove.Click += delegate { RemoveParameter(); };

      lbType.Text = "Type";
      lbType.SetBounds(8, 8, 136, 14);
      cbType.DropDownStyle = ComboBoxStyle.DropDownList;
      cbType.SetBounds(8, 24, 136, 21);
      cbType.SelectedIndexChanged += new EventHandler(cbType_SelectedIndexChanged);
      lbDirection.Text = "Direction";
      lbDirection.SetBounds(152, 8, 110, 14);
      cbDirection.DropDownStyle = ComboBoxStyle.DropDownList;
      cbDirection.SetBounds(152, 24, 110, 21);
      cbDirection.Items.AddRange(new object[] { ParameterDirection.Input, ParameterDirection.Output, ParameterDirection.InputOutput, ParameterDirection.ReturnValue });
      // SelectedItem is one of the boxed ParameterDirection values added above, so casting it back
      // is direct.
      cbDirection.SelectedIndexChanged += delegate { if (Editing) { SelectedParameter.Direction = (ParameterDirection)cbDirection.SelectedItem; Modified = true; } };
      lbValue.Text = "Value";
      lbValue.SetBounds(8, 55, 136, 14);
      edValue.SetBounds(8, 71, 222, 21);
      edValue.Leave += new EventHandler(edValue_Leave);
      btValue.Text = "...";
      btValue.SetBounds(234, 71, 28, 21);
      btValue.Click += new EventHandler(btValue_Click);
      cbNull.Text = "Null";
      cbNull.SetBounds(8, 96, 80, 16);
      cbNull.CheckedChanged += new EventHandler(cbNull_CheckedChanged);
      cbIsNullMapping.Text = "Null mapping";
      cbIsNullMapping.SetBounds(152, 96, 101, 20);
      cbIsNullMapping.CheckedChanged += delegate { if (Editing) { SelectedParameter.SourceColumnNullMapping = cbIsNullMapping.Checked; Modified = true; } };
      lbSize.Text = "Size";
      lbSize.SetBounds(8, 115, 136, 14);
      edSize.SetBounds(8, 132, 136, 21);
      edSize.TextChanged += new EventHandler(edSize_TextChanged);
      lbSourceColumn.Text = "Source Column";
      lbSourceColumn.SetBounds(8, 157, 136, 14);
      cbSourceColumn.SetBounds(8, 173, 136, 21);
      // TextChanged fires on every keystroke, so SourceColumn follows the text as it is typed.
      cbSourceColumn.TextChanged += delegate { if (Editing) { SelectedParameter.SourceColumn = cbSourceColumn.Text; Modified = true; } };
      lbSourceVersion.Text = "Source Version";
      lbSourceVersion.SetBounds(152, 157, 110, 14);
      cbSourceVersion.DropDownStyle = ComboBoxStyle.DropDownList;
      cbSourceVersion.SetBounds(152, 173, 110, 21);
      cbSourceVersion.Items.AddRange(new object[] { DataRowVersion.Original, DataRowVersion.Current, DataRowVersion.Proposed, DataRowVersion.Default });
      cbSourceVersion.SelectedIndexChanged += delegate { if (Editing) { SelectedParameter.SourceVersion = (DataRowVersion)cbSourceVersion.SelectedItem; Modified = true; } };

      panel1.Name = "panel1";
      panel1.SetBounds(200, 8, 272, 257);
      panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      // The detail controls sit inside panel1, so their bounds are relative to the panel.
      panel1.Controls.AddRange(details);
      Controls.AddRange(new Control[] { btRemove, btAdd, lbParameterName, lvParamName, panel1 });
    }

    /// <summary>The command whose parameters are edited, in place.</summary>
    public DbCommand Command { get; private set; }

    public bool ReadOnly { get; set; }

    public bool Modified { get; set; }

    /// <summary>
    /// Indexes match the list view's items, because FillControls adds one item for each parameter
    /// in collection order.
    /// </summary>
    public DbParameter this[int index]
    {
      get { return (DbParameter)Command.Parameters[index]; }
    }

    private int SelectedIndex
    {
      // Returns -1 when nothing is selected. MultiSelect is off, so there is never more than one
      // selected index.
      get { return lvParamName.SelectedIndices.Count > 0 ? lvParamName.SelectedIndices[0] : -1; }
    }

    public DbParameter SelectedParameter
    {
      get { return SelectedIndex >= 0 ? this[SelectedIndex] : null; }
    }

    /// <summary>True when a control change comes from the user and a parameter is selected.</summary>
    private bool Editing
    {
      get { return !loadingParam && SelectedParameter != null; }
    }

    public void SetCommand(DbCommand command)
    {
      Command = command;
      // Type items are reloaded for each command, before the refresh, because loading the first
      // parameter sets cbType.SelectedItem from them.
      cbType.Items.Clear();
      foreach (object type in GetTypeValues())
        cbType.Items.Add(type);
      OnRefresh();
    }

    /// <summary>Refills the list from the command and selects the first parameter.</summary>
    protected void FillControls()
    {
      lvParamName.Items.Clear();
      foreach (DbParameter parameter in Command.Parameters)
        lvParamName.Items.Add(parameter.ParameterName);
      // Add is disabled in read-only mode; Remove and the details are governed by EnableControls.
      btAdd.Enabled = !ReadOnly;
      // Selecting item 0 raises SelectedIndexChanged, which loads that parameter. An empty list
      // disables the details instead.
      if (lvParamName.Items.Count > 0)
        lvParamName.Items[0].Selected = true;
      else
        EnableControls(false);
    }

    public virtual void OnRefresh()
    {
      FillControls();
    }

    protected virtual void EnableControls(bool enable)
    {
      // ReadOnly overrides the request, so a read-only frame never enables the details or Remove.
      if (ReadOnly)
        enable = false;
      foreach (Control control in new Control[] { lbType, cbType, lbDirection, cbDirection, lbValue, edValue, btValue, cbNull,
        cbIsNullMapping, lbSize, edSize, lbSourceColumn, cbSourceColumn, lbSourceVersion, cbSourceVersion, btRemove })
        control.Enabled = enable;
    }

    protected virtual void SelectedParameterChanged(int index)
    {
      DbParameter parameter = this[index];
      // The flag is held for the whole load and cleared in finally, so an exception during loading
      // cannot leave the handlers silenced.
      loadingParam = true;
      try
      {
        EnableControls(true);
        cbType.SelectedItem = GetSelectedType(index);
        cbDirection.SelectedItem = parameter.Direction;
        edSize.Text = parameter.Size.ToString();
        cbSourceColumn.Text = parameter.SourceColumn;
        cbSourceVersion.SelectedItem = parameter.SourceVersion;
        cbIsNullMapping.Checked = parameter.SourceColumnNullMapping;
        // cbNull's handler is muted here, so checking the box for a null value does not overwrite
        // the parameter or clear the text just shown.
        DisplayValue(parameter);
        cbNull.Checked = Utils.IsNull(parameter.Value);
        // The type hook runs while the flag is still set, so any control changes it makes are not
        // written back.
        ParameterDbTypeChanged(GetSelectedType(index));
      }
      finally
      {
        loadingParam = false;
      }
    }

    protected virtual Array GetTypeValues()
    {
      // The default type list is the DbType members. A subclass that returns its own enum's values
      // must also override GetSelectedType and SetSelectedType to use that enum.
      return Enum.GetValues(typeof(DbType));
    }

    protected virtual Enum GetSelectedType(int index)
    {
      return this[index].DbType;
    }

    protected virtual void SetSelectedType(int index, Enum value)
    {
      this[index].DbType = (DbType)value;
    }

    /// <summary>Adjusts the controls to the selected parameter's new type.</summary>
    protected virtual void ParameterDbTypeChanged(Enum dbType) { }

    protected virtual Form CreateParamValueEditor()
    {
      return new ParameterValueEditorForm(this);
    }

    protected virtual void DisplayValue(IDbDataParameter param)
    {
      // The text is formatted by SpecificValue for the selected parameter's type, so this method
      // relies on a selection existing. Values that Utils.IsNull accepts show as empty text.
      edValue.Text = new SpecificValue(GetSelectedType(SelectedIndex), param.Value).ToString();
    }

    /// <summary>Web data sources bind parameters by name alone, so the source column controls are hidden.</summary>
    public virtual void InitializeForWebEnvironment()
    {
      // Only visibility changes; the hidden controls keep their values and handlers.
      lbSourceColumn.Visible = cbSourceColumn.Visible = lbSourceVersion.Visible = cbSourceVersion.Visible = cbIsNullMapping.Visible = false;
    }

    private void AddParameter()
    {
      DbParameter parameter = Command.CreateParameter();
      // Naming starts at p followed by the count plus one and counts up past names already taken.
      // With p1 and p3 present, n starts at 3, p3 is taken, so the new parameter is p4.
      int n = Command.Parameters.Count + 1;
      while (Command.Parameters.Contains("p" + n))
        n++;
      parameter.ParameterName = "p" + n;
      Command.Parameters.Add(parameter);
      Modified = true;
      FillControls();
      // The list is rebuilt and its last item, the new parameter, is selected, which loads it into
      // the details.
      lvParamName.Items[lvParamName.Items.Count - 1].Selected = true;
    }

    private void RemoveParameter()
    {
      int index = SelectedIndex;
      if (index < 0)
        return;
      Command.Parameters.RemoveAt(index);
      Modified = true;
      FillControls();
      // Selection moves to the item now at the removed index, or to the last item if the last one
      // was removed. Removing index 2 of 3 leaves 2 items, so index 1 is selected.
      if (lvParamName.Items.Count > 0)
        lvParamName.Items[Math.Min(index, lvParamName.Items.Count - 1)].Selected = true;
    }

    private void lvParamName_AfterLabelEdit(object sender, LabelEditEventArgs e)
    {
      // A null label means the edit was cancelled. In read-only mode the parameter's name is left
      // unchanged.
      if (e.Label == null || ReadOnly)
        return;
      this[e.Item].ParameterName = e.Label;
      Modified = true;
    }

    private void cbType_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Type changes made from code, and an empty selection, are ignored. Otherwise the type is
      // stored first and the controls are then adjusted to it.
      if (!Editing || cbType.SelectedItem == null)
        return;
      SetSelectedType(SelectedIndex, (Enum)cbType.SelectedItem);
      ParameterDbTypeChanged((Enum)cbType.SelectedItem);
      Modified = true;
    }

    private void edSize_TextChanged(object sender, EventArgs e)
    {
      int size;
      // Text that is not an integer, such as an empty box or 12a, leaves Size unchanged and does
      // not set Modified.
      if (Editing && int.TryParse(edSize.Text, out size))
      {
        SelectedParameter.Size = size;
        Modified = true;
      }
    }

    /// <summary>The typed text becomes the value; text that does not parse is refused with a message.</summary>
    private void edValue_Leave(object sender, EventArgs e)
    {
      // Leave fires whenever focus moves away, so even unchanged text is parsed and stored again,
      // and Modified is set.
      if (!Editing || !edValue.Enabled)
        return;
      SpecificValue value = new SpecificValue(GetSelectedType(SelectedIndex), null);
      try
      {
        // Parsing follows the selected parameter's type. An empty text for a numeric type fails
        // here, and the previous value is shown again.
        value.SetString(edValue.Text);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Parameter value", MessageBoxButtons.OK, MessageBoxIcon.Error);
        DisplayValue(SelectedParameter);
        return;
      }
      SelectedParameter.Value = value.NativeValue;
      // A parsed value means the parameter is no longer null, so the Null box is cleared with its
      // handler muted.
      loadingParam = true;
      cbNull.Checked = false;
      loadingParam = false;
      Modified = true;
    }

    private void cbNull_CheckedChanged(object sender, EventArgs e)
    {
      // Only checking the box has an effect: it sets DBNull.Value and blanks the text. Unchecking
      // keeps the value until new text is entered.
      if (!Editing || !cbNull.Checked)
        return;
      SelectedParameter.Value = DBNull.Value;
      edValue.Text = "";
      Modified = true;
    }

    private void btValue_Click(object sender, EventArgs e)
    {
      // The form comes from CreateParamValueEditor and receives this frame. On OK, the value text
      // and the Null box are reloaded from the parameter with the handlers muted.
      using (Form editor = CreateParamValueEditor())
        if (editor.ShowDialog(this) == DialogResult.OK)
        {
          loadingParam = true;
          DisplayValue(SelectedParameter);
          cbNull.Checked = Utils.IsNull(SelectedParameter.Value);
          loadingParam = false;
          Modified = true;
        }
    }
  }
}
