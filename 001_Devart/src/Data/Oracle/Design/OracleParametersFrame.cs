/*
 * Adds Oracle-specific editing to the parameter designer frame: array length, object type name and
 * a per-type enablement of the base frame's value, size and direction controls. The base
 * loadingParam flag is raised while controls are filled from code, so the change handlers skip
 * writing back into the current parameter or marking the frame modified. User edits to length and
 * type name flow through the handlers into CurrentOracleParameter, and ParameterDbTypeChanged then
 * recomputes which controls are usable. Object type names load lazily on the first drop-down and
 * stay cached until All Types is toggled. Four drop-down editors read a Connection property from
 * their context by reflection and list queue tables, payload types, queues or collection types,
 * showing a message box on any failure.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

using Devart.Common.Design;
using Devart.Common;

namespace Devart.Data.Oracle.Design
{
  internal class OracleParametersFrame : ParametersFrame
  {
    private Label lbLength;
    private TextBox edLength;
    private CheckBox cbAllTypes;
    private ComboBox cbObjectTypeName;
    /// <summary>
    /// Set once a type-name load throws, so the drop-down never queries again for this frame.
    /// </summary>
    private bool LoadTypesFailed = false;
    private Label lbObjectTypeName;
    /// <summary>
    /// Set by InitializeForWebEnvironment; it narrows the type list and keeps the direction
    /// controls enabled.
    /// </summary>
    private bool webMode = false;
    private IContainer components = null;

    public OracleParametersFrame()
    {
      InitializeComponent();
      // Moves the parameter name label behind the other controls in the z-order.
      lbParameterName.SendToBack();
    }

    #region Component Designer generated code

    protected override void Dispose(bool disposing)
    {
      if( disposing )
      {
        if(components != null)
          components.Dispose();
      }
      base.Dispose( disposing );
    }

    #endregion

    public OracleParameter CurrentOracleParameter
    {
      get {return (OracleParameter)base.SelectedParameter;}
    }

    public override void OnRefresh()
    {
      // The length box is cleared only when the command has no parameters. Otherwise FillControls
      // is left to reload it for the selected parameter.
      if (Command.Parameters.Count == 0)
        edLength.Text = "";
      // The flag is raised so the TextChanged handler does not copy the blank text into the
      // current parameter or mark the frame modified.
      loadingParam = true;
      try 
      {
        cbObjectTypeName.Text = "";
      }
      finally
      {
        loadingParam = false;
      }
      base.FillControls();
    }

    /// <summary>
    /// The object type controls start disabled here in every case. SelectedParameterChanged and
    /// ParameterDbTypeChanged re-enable them only for Object, Array and Table parameters.
    /// </summary>
    protected override void EnableControls(bool enable)
    {
      if (ReadOnly)
        enable = false;

      lbLength.Enabled = enable;
      edLength.Enabled = enable;
      lbObjectTypeName.Enabled = false;
      cbObjectTypeName.Enabled = false;
      cbAllTypes.Enabled = false;

      base.EnableControls(enable);
    }

    protected override void SelectedParameterChanged(int index)
    {
      // The base runs first so its own enablement is in place before the Oracle-specific controls
      // adjust it.
      base.SelectedParameterChanged(index);
      loadingParam = true;
      try 
      {
        edLength.Text = ((OracleParameter)this[index]).ArrayLength.ToString();
        // A nonzero array length disables direct value entry, because array values go through the
        // separate editor chosen in CreateParamValueEditor.
        edValue.Enabled = !ReadOnly && edValue.Enabled && ((OracleParameter)this[index]).ArrayLength == 0;
        OracleDbType dbType = ((OracleParameter)this[index]).OracleDbType;
        // Ref is not in this check, so a Ref parameter shows an empty, disabled type name here.
        if (dbType == OracleDbType.Object || dbType == OracleDbType.Array || dbType == OracleDbType.Table)
        {
          cbObjectTypeName.Text = ((OracleParameter)this[index]).ObjectTypeName;
          cbObjectTypeName.Enabled = !ReadOnly;
          cbAllTypes.Enabled = !ReadOnly;
        }
        else
        {
          cbObjectTypeName.Text = "";
          cbObjectTypeName.Enabled = false;
          cbAllTypes.Enabled = false;
        }
      }
      finally
      {
        loadingParam = false;
      }
    }

    protected override Array GetTypeValues()
    {
      // In web mode only these twelve scalar types are offered; otherwise every OracleDbType value
      // is listed.
      if (webMode)
      {
        ArrayList allowedList = new ArrayList();
        allowedList.Add(OracleDbType.Boolean);
        allowedList.Add(OracleDbType.Char);
        allowedList.Add(OracleDbType.Date);
        allowedList.Add(OracleDbType.Double);
        allowedList.Add(OracleDbType.Float);
        allowedList.Add(OracleDbType.Integer);
        allowedList.Add(OracleDbType.Long);
        allowedList.Add(OracleDbType.NChar);
        allowedList.Add(OracleDbType.NVarChar);
        allowedList.Add(OracleDbType.Number);
        allowedList.Add(OracleDbType.RowId);
        allowedList.Add(OracleDbType.VarChar);
        return allowedList.ToArray(typeof(OracleDbType));
      }
      else
        return Enum.GetValues(typeof(OracleDbType));
    }

    protected override System.Enum GetSelectedType(int index)
    {
      return ((OracleCommand)Command).Parameters[index].OracleDbType;
    }

    protected override void SetSelectedType(int index, System.Enum value)
    {
      ((OracleCommand)Command).Parameters[index].OracleDbType = (OracleDbType)value;
    }
    
    protected override void ParameterDbTypeChanged(System.Enum dbType)
    {
      OracleDbType oracleType = (OracleDbType)dbType;
      // Ref counts as an object parameter here for length and value purposes, but it does not get
      // the type-name controls enabled below.
      bool isObjectParameter = oracleType == OracleDbType.Object || oracleType == OracleDbType.Array || oracleType == OracleDbType.Ref || oracleType == OracleDbType.Table;

      // Array length is unavailable for object-like types and for Long and LongRaw.
      edLength.Enabled = !ReadOnly && !isObjectParameter && oracleType != OracleDbType.Long && oracleType != OracleDbType.LongRaw;
      lbLength.Enabled = edLength.Enabled;

      // When length is unavailable the box shows 0, but ArrayLength is reset only for non-object
      // types, so an object parameter keeps its stored length.
      if (!edLength.Enabled)
      {
        edLength.Text = "0";
        if (!isObjectParameter)
          CurrentOracleParameter.ArrayLength = 0;
      }
      else if (!loadingParam)
      {
        // Outside loading, the typed length is applied directly. For example, VarChar with '5' in
        // the box sets ArrayLength to 5, which then disables value entry below.
        try
        {
          CurrentOracleParameter.ArrayLength = Convert.ToInt32(edLength.Text);
        }
        catch
        {
          CurrentOracleParameter.ArrayLength = 0;
          edLength.Text = "0";
          // A length that does not parse is reset to 0 and fed back through edLength_Modified.
          // That re-runs this method once with '0', which parses, so the loop stops there.
          edLength_Modified(null, null);
        }
      }

      bool isLob = oracleType == OracleDbType.BFile || oracleType == OracleDbType.Blob || oracleType == OracleDbType.LongRaw || oracleType == OracleDbType.Raw || oracleType == OracleDbType.Cursor;
      btValue.Enabled = !ReadOnly && oracleType != OracleDbType.Object && !isLob;
      lbObjectTypeName.Enabled = cbObjectTypeName.Enabled = cbAllTypes.Enabled = !ReadOnly && 
          (oracleType == OracleDbType.Object || oracleType == OracleDbType.Array || oracleType == OracleDbType.Table);
      // When the type-name controls are usable the combo text is copied only outside loading. When
      // they are not usable the type name is cleared even during loading.
      if (lbObjectTypeName.Enabled)
      {
        if (!loadingParam)
          CurrentOracleParameter.ObjectTypeName = cbObjectTypeName.Text;
      }
      else
        CurrentOracleParameter.ObjectTypeName = "";

      edValue.Enabled = !ReadOnly && !isObjectParameter && !isLob && CurrentOracleParameter.ArrayLength == 0;
      lbValue.Enabled = edValue.Enabled;
      // The Null checkbox stays usable as long as either the text box or the value editor button
      // can set a value.
      cbNull.Enabled = edValue.Enabled || btValue.Enabled;

      // A Cursor parameter is forced to Output direction and its direction is locked.
      if (oracleType == OracleDbType.Cursor)
        cbDirection.SelectedIndex = cbDirection.Items.IndexOf(ParameterDirection.Output);
      cbDirection.Enabled = !ReadOnly && !(oracleType == OracleDbType.Cursor);
      lbDirection.Enabled = cbDirection.Enabled;

      // Size applies only to the character types and Raw.
      lbSize.Enabled = edSize.Enabled = !ReadOnly && (oracleType == OracleDbType.Char || 
        oracleType == OracleDbType.NChar || oracleType == OracleDbType.VarChar || 
        oracleType == OracleDbType.NVarChar || oracleType == OracleDbType.Raw);

      // Web mode re-enables direction after the lines above, even for Cursor and read-only frames.
      if (webMode)
      {
        cbDirection.Enabled = lbDirection.Enabled = true;
      }
    }

    protected override Form CreateParamValueEditor()
    {
      OracleDbType dbType = CurrentOracleParameter.OracleDbType;
      // An array length above zero, or an Array or Table type, needs the element editor;
      // everything else uses the base editor.
      if (CurrentOracleParameter.ArrayLength > 0 ||
        dbType == OracleDbType.Array ||
        dbType == OracleDbType.Table)
        return new OracleParamValueEditor(this);

      return base.CreateParamValueEditor();
    }

    protected override void DisplayValue(IDbDataParameter param)
    {
      OracleParameter arParam = (OracleParameter)param;
      // Array values are shown as elements joined by '; ' with a trailing separator, and nulls are
      // printed as '(null)'. For example, three elements 1, null and 3 show as '1; (null); 3; '.
      if (arParam.Value != null && arParam.ArrayLength > 0)
      {
        StringBuilder sb = new StringBuilder(256);
        for (int i = 0; i < arParam.ArrayLength; i++)
        {
          Object v = arParam[i];
          if (Utils.IsNull(v))
            sb.Append("(null)");
          else
          {
            sb.Append(v.ToString());
          }
          sb.Append("; ");
        }
        edValue.Text = sb.ToString();
      }
      else
        base.DisplayValue(param);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lbLength = new System.Windows.Forms.Label();
      this.edLength = new System.Windows.Forms.TextBox();
      this.lbObjectTypeName = new System.Windows.Forms.Label();
      this.cbAllTypes = new System.Windows.Forms.CheckBox();
      this.cbObjectTypeName = new System.Windows.Forms.ComboBox();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // lvParamName
      // 
      this.lvParamName.Size = new System.Drawing.Size(152, 205);
      // 
      // btRemove
      // 
      this.btRemove.Location = new System.Drawing.Point(88, 239);
      // 
      // btAdd
      // 
      this.btAdd.Location = new System.Drawing.Point(8, 239);
      // 
      // panel1
      // 
      this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.lbLength,
                                                                          this.lbObjectTypeName,
                                                                          this.cbObjectTypeName,
                                                                          this.cbAllTypes,
                                                                          this.edLength});
      this.panel1.Size = new System.Drawing.Size(272, 257);
      // 
      // lbSourceVersion
      // 
      this.lbSourceVersion.Location = new System.Drawing.Point(152, 157);
      this.lbSourceVersion.TabIndex = 15;
      // 
      // lbSourceColumn
      // 
      this.lbSourceColumn.Location = new System.Drawing.Point(8, 157);
      this.lbSourceColumn.TabIndex = 13;
      // 
      // cbSourceVersion
      // 
      this.cbSourceVersion.TabIndex = 16;
      // 
      // cbSourceColumn
      // 
      this.cbSourceColumn.TabIndex = 14;
      // 
      // lbSize
      // 
      this.lbSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
      this.lbSize.Location = new System.Drawing.Point(8, 115);
      // 
      // edSize
      // 
      this.edSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
      this.edSize.Location = new System.Drawing.Point(8, 132);
      this.edSize.Size = new System.Drawing.Size(136, 21);
      // 
      // cbNull
      // 
      this.cbNull.Location = new System.Drawing.Point(8, 96);
      this.cbNull.Size = new System.Drawing.Size(80, 16);
      // 
      // cbIsNullMapping
      // 
      this.cbIsNullMapping.Location = new System.Drawing.Point(152, 96);
      this.cbIsNullMapping.Size = new System.Drawing.Size(101, 20);
      // 
      // lbValue
      // 
      this.lbValue.Location = new System.Drawing.Point(8, 55);
      // 
      // edValue
      // 
      this.edValue.Location = new System.Drawing.Point(8, 71);
      // 
      // btValue
      // 
      this.btValue.Location = new System.Drawing.Point(234, 71);
      // 
      // lbLength
      // 
      this.lbLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.lbLength.AutoSize = true;
      this.lbLength.Location = new System.Drawing.Point(152, 115);
      this.lbLength.Name = "lbLength";
      this.lbLength.Size = new System.Drawing.Size(69, 14);
      this.lbLength.TabIndex = 11;
      this.lbLength.Text = "Array Length";
      // 
      // edLength
      // 
      this.edLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.edLength.Location = new System.Drawing.Point(152, 132);
      this.edLength.Name = "edLength";
      this.edLength.Size = new System.Drawing.Size(110, 21);
      this.edLength.TabIndex = 12;
      this.edLength.Text = "";
      this.edLength.TextChanged += new System.EventHandler(this.edLength_TextChanged);
      this.edLength.Leave += new System.EventHandler(this.edLength_Modified);
      // 
      // lbObjectTypeName
      // 
      this.lbObjectTypeName.AutoSize = true;
      this.lbObjectTypeName.Location = new System.Drawing.Point(8, 199);
      this.lbObjectTypeName.Name = "lbObjectTypeName";
      this.lbObjectTypeName.Size = new System.Drawing.Size(97, 14);
      this.lbObjectTypeName.TabIndex = 17;
      this.lbObjectTypeName.Text = "Object Type Name";
      // 
      // cbAllTypes
      // 
      this.cbAllTypes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.cbAllTypes.Location = new System.Drawing.Point(152, 215);
      this.cbAllTypes.Name = "cbAllTypes";
      this.cbAllTypes.TabIndex = 18;
      this.cbAllTypes.Text = "All Types";
      this.cbAllTypes.CheckedChanged += new System.EventHandler(this.cbAllTypes_CheckedChanged);
      // 
      // cbObjectTypeName
      // 
      this.cbObjectTypeName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
      this.cbObjectTypeName.Location = new System.Drawing.Point(8, 216);
      this.cbObjectTypeName.Name = "cbObjectTypeName";
      this.cbObjectTypeName.Size = new System.Drawing.Size(136, 21);
      this.cbObjectTypeName.TabIndex = 19;
      this.cbObjectTypeName.DropDown += new System.EventHandler(this.cbObjectTypeName_DropDown);
      this.cbObjectTypeName.TextChanged += new System.EventHandler(this.cbObjectTypeName_TextChanged);
      this.cbObjectTypeName.SelectedIndexChanged += new System.EventHandler(this.cbObjectTypeName_SelectedIndexChanged);
      this.cbObjectTypeName.Leave += new System.EventHandler(this.cbObjectTypeName_Modified);
      // 
      // OracleParametersFrame
      // 
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.btRemove,
                                                                  this.btAdd,
                                                                  this.lbParameterName,
                                                                  this.lvParamName,
                                                                  this.panel1});
      this.Name = "OracleParametersFrame";
      this.Size = new System.Drawing.Size(481, 273);
      this.panel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Runs when the length box loses focus and is also called directly with null arguments. Empty
    /// or unparsable text becomes 0, and the box is rewritten to '0'.
    /// </summary>
    private void edLength_Modified(object sender, System.EventArgs e)
    {
      if (loadingParam)
        return;

      int v = 0;
      try 
      {
        if (edLength.Text != "")
          v = Convert.ToInt32(edLength.Text);
      }
      catch
      {
      }
      if (v == 0)
        edLength.Text = "0";

      try
      {
        // If the parameter rejects the length, its message is shown and the length falls back to
        // 0.
        CurrentOracleParameter.ArrayLength = v;
      }
      catch (Exception error)
      {
        MessageBox.Show(error.Message, "dotConnect for Oracle");
        CurrentOracleParameter.ArrayLength = 0;
      }
      // After the length changes, enablement, the value display and the Null checkbox are
      // refreshed, because each of them depends on ArrayLength.
      ParameterDbTypeChanged(CurrentOracleParameter.OracleDbType);
      DisplayValue(CurrentOracleParameter);
      cbNull.Checked = Utils.IsNull(CurrentOracleParameter.Value);
    }

    /// <summary>
    /// Typing only marks the frame modified. The parameter itself is updated when focus leaves the
    /// box.
    /// </summary>
    private void edLength_TextChanged(object sender, System.EventArgs e)
    {
      if (loadingParam)
        return;

      Modified = true;
    }

    /// <summary>
    /// Clearing the items makes the next drop-down reload the list with the new scope.
    /// </summary>
    private void cbAllTypes_CheckedChanged(object sender, System.EventArgs e)
    {
      cbObjectTypeName.Items.Clear();
    }

    private void cbObjectTypeName_DropDown(object sender, System.EventArgs e)
    {
      // The list loads once. Later openings reuse the items, and after a failure no load is tried
      // again.
      if (LoadTypesFailed || cbObjectTypeName.Items.Count > 0)
        return;

      try 
      {
        if (Command.Connection != null)
        {
          if (Command.Connection.State != ConnectionState.Open)
            Command.Connection.Open();
          String cmdText;
          // All owners are listed when the box is checked or the connection has no user id.
          // Otherwise only types owned by the connected user are listed.
          bool seeAll = cbAllTypes.Checked || ((OracleConnection)Command.Connection).UserId == null;
          if (seeAll)
            cmdText = "select owner, type_name from sys.all_types where owner IS NOT NULL order by 1";
          else
            cmdText = "select owner, type_name from sys.all_types where owner = :usr order by 1";

          OracleCommand cmd = new OracleCommand(cmdText, (OracleConnection) Command.Connection);
          // The user id is uppercased with the invariant culture, because the data dictionary
          // stores unquoted names in upper case.
          if (!seeAll)
            cmd.Parameters.Add("usr", 
              ((OracleConnection)Command.Connection).UserId.ToUpper(System.Globalization.CultureInfo.InvariantCulture));

          try 
          {
            OracleDataReader dr = cmd.ExecuteReader();
            try 
            {
              // Each item is owner.type with each part quoted as needed, so the chosen text can be
              // stored directly as the ObjectTypeName.
              while (dr.Read())
                cbObjectTypeName.Items.Add(OracleUtils.QuoteIfNeed((string)dr[0]) 
                  + "." + OracleUtils.QuoteIfNeed((string)dr[1]));
            }
            finally 
            {
              dr.Close();
            }
          }
          finally 
          {
            cmd.Dispose();
          }
        }
      }
      catch 
      {
        // Any error during opening, querying or reading is swallowed here, and the flag stops
        // further attempts.
        LoadTypesFailed = true;
      }
    }

    /// <summary>
    /// Leave, TextChanged and SelectedIndexChanged all copy the combo text into the parameter when
    /// the combo is enabled. Only the latter two also mark the frame modified.
    /// </summary>
    private void cbObjectTypeName_Modified(object sender, System.EventArgs e)
    {
      if (loadingParam)
        return;

      if (cbObjectTypeName.Enabled)
        CurrentOracleParameter.ObjectTypeName = cbObjectTypeName.Text;
    }

    private void cbObjectTypeName_TextChanged(object sender, System.EventArgs e)
    {
      if (loadingParam)
        return;

      if (cbObjectTypeName.Enabled)
        CurrentOracleParameter.ObjectTypeName = cbObjectTypeName.Text;

      Modified = true;
    }

    private void cbObjectTypeName_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (loadingParam)
        return;

      if (cbObjectTypeName.Enabled)
        CurrentOracleParameter.ObjectTypeName = cbObjectTypeName.Text;

      Modified = true;
    }

    public override void InitializeForWebEnvironment()
    {
      // The flag is set before the base runs, so the restricted type list and the direction
      // override are in force from then on.
      webMode = true;
      base.InitializeForWebEnvironment ();
    }
  }

  public class OracleQueueTableNameEditor : DropDownDatadaseObjectEditor
  {
    /// <summary>
    /// With tinyName set, queue tables of all owners are listed as owner.table. With it cleared,
    /// only the connected user's tables are listed, as bare names. Any failure, including a missing
    /// connection, shows an error box and returns whatever was collected.
    /// </summary>
    protected override IList GetValues(bool tinyName, object context)
    {
      ArrayList values = new ArrayList();
      try 
      {
        OracleConnection conn = null;

        // The connection is read by reflection from any context that has a Connection property.
        System.Reflection.PropertyInfo pi = context.GetType().GetProperty("Connection");
        if (pi != null)
          conn = (pi.GetValue(context, null) as OracleConnection);

        if (conn == null)
          throw new Exception("Connection property has not been initialized.");

        if (conn.State != ConnectionState.Open)
          conn.Open();

        string cmdText = "SELECT owner, queue_table FROM sys.all_queue_tables";
        if (!tinyName)
        {
          cmdText = cmdText + " WHERE owner = :owner";
        }
        cmdText = cmdText + " ORDER BY owner, queue_table";

        OracleCommand cmd = new OracleCommand(cmdText, conn);
        if (!tinyName)
          cmd.Parameters.Add("owner", conn.UserId.ToUpper(CultureInfo.InvariantCulture));

        using (OracleDataReader reader = cmd.ExecuteReader())
          while (reader.Read())
          {
            if (tinyName)
              values.Add(
                OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(0)) + "." +
                OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
            else
              values.Add(
                OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
          }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Can't retrieve queue table names from the server." + 
          "\r\n" + ex.Message, "dotConnect for Oracle", MessageBoxButtons.OK, 
          MessageBoxIcon.Error);
      }

      return values;
    }
  }

  public class OracleQueuePayloadTypeEditor : DropDownDatadaseObjectEditor
  {
    protected override IList GetValues(bool tinyName, object context)
    {
      ArrayList values = new ArrayList();
      try 
      {
        OracleConnection conn = null;

        System.Reflection.PropertyInfo pi = context.GetType().GetProperty("Connection");
        if (pi != null)
          conn = (pi.GetValue(context, null) as OracleConnection);
        else
          if (context is OracleQueueTableOptions)
        {
            // When the context is a queue table's options object, the owning queue table is found
            // by reference identity among the designer container's components, and its connection
            // is used.
            foreach (System.ComponentModel.Component comp in currentContext.Container.Components)
            if (comp is OracleQueueTable)
            {
              OracleQueueTable queueTable = (OracleQueueTable)comp;
              if (object.ReferenceEquals(queueTable.Options, context))
              {
                conn = queueTable.Connection;
                break;
              }
            }
        }

        if (conn == null)
          throw new Exception("Connection property has not been initialized.");

        if (conn.State != ConnectionState.Open)
          conn.Open();

        {
          // The owner filter binds to the owned types only, so the LOB types, which have no owner,
          // are listed in either mode.
          string cmdText = "SELECT owner, type_name FROM all_types WHERE owner is not null";
          if (!tinyName)
          {
            cmdText = cmdText + " AND owner = :owner";
          }
          cmdText = cmdText + " OR (type_name = 'BLOB' OR type_name = 'CLOB' OR type_name = 'BFILE') ORDER BY owner, type_name";

          OracleCommand cmd = new OracleCommand(cmdText, conn);
          if (!tinyName)
            cmd.Parameters.Add("owner", conn.UserId.ToUpper(CultureInfo.InvariantCulture));
          {
            OracleDataReader reader = cmd.ExecuteReader();
            try
            {
              while (reader.Read())
              {
                // Rows are formatted as in the queue table editor: owner.type when tinyName is
                // set, and bare type names otherwise.
                if (tinyName)
                  values.Add(
                    OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(0)) + "." +
                    OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
                else
                  values.Add(
                    OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
              }
            }
            finally
            {
              if (reader != null)
                reader.Dispose();
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Can't retrieve type names from the server." + 
          "\r\n" + ex.Message, "dotConnect for Oracle", MessageBoxButtons.OK, 
          MessageBoxIcon.Error);
      }

      // RAW is appended after the query on every call, even after an error, so it is always
      // offered as a payload type.
      values.Add("RAW");
      return values;
    }
  }

  public class OracleQueueNameEditor : DropDownDatadaseObjectEditor
  {
    protected override IList GetValues(bool tinyName, object context)
    {
      ArrayList values = new ArrayList();
      try 
      {
        OracleConnection conn = null;
        string queueTableName = null;

        // Both the connection and an optional queue table name are read by reflection from the
        // context.
        System.Reflection.PropertyInfo connPropInfo = context.GetType().GetProperty("Connection");
        System.Reflection.PropertyInfo queuePropInfo = context.GetType().GetProperty("QueueTableName");

        if (connPropInfo != null)
          conn = (connPropInfo.GetValue(context, null) as OracleConnection);
        if (queuePropInfo != null)
          queueTableName = (queuePropInfo.GetValue(context, null) as string);

        if (conn == null)
          throw new Exception("Connection property has not been initialized.");

        if (conn.State != ConnectionState.Open)
          conn.Open();

        // Without a queue table name, queues are read from all_queues and filtered and formatted
        // by tinyName, as in the other editors.
        if (queueTableName == null || queueTableName == string.Empty)
        {
          string cmdText = "SELECT owner, name FROM all_queues";
          if (!tinyName)
          {
            cmdText = cmdText + " WHERE owner = :owner";
          }
          cmdText = cmdText + " ORDER BY owner, name";

          OracleCommand cmd = new OracleCommand(cmdText, conn);
          if (!tinyName)
            cmd.Parameters.Add("owner", conn.UserId.ToUpper(CultureInfo.InvariantCulture));

          using (OracleDataReader reader = cmd.ExecuteReader())
            while (reader.Read())
            {
              if (tinyName)
                values.Add(
                  OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(0)) + "." +
                  OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
              else
                values.Add(
                  OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
            }
        }
        else
        {
          // With a queue table name, that table's own queue names are listed as returned, and
          // tinyName is ignored.
          OracleQueueTable queueTable = new OracleQueueTable(queueTableName, conn);
          string[] queueNames = queueTable.GetQueueNames();
          foreach (string queueName in queueNames)
            values.Add(queueName);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Can't retrieve queue names from the server." + 
          "\r\n" + ex.Message, "dotConnect for Oracle", MessageBoxButtons.OK, 
          MessageBoxIcon.Error);
      }

      return values;
    }
  }
  
  /// <summary>
  /// Collection types whose element is an object or LOB type; the appended owner filter applies to
  /// both.
  /// </summary>
  public class OracleQueuePayloadArrayTypeEditor : DropDownDatadaseObjectEditor
  {
    protected override IList GetValues(bool tinyName, object context)
    {
      ArrayList values = new ArrayList();
      try 
      {
        OracleConnection conn = null;
  
        System.Reflection.PropertyInfo pi = context.GetType().GetProperty("Connection");
        if (pi != null)
          conn = (pi.GetValue(context, null) as OracleConnection);
  
        if (conn == null)
          throw new Exception("Connection property has not been initialized.");
  
        if (conn.State != ConnectionState.Open)
          conn.Open();
  
        // Rows are formatted as owner.type when tinyName is set, and as bare type names otherwise.
        // Any failure shows an error box and returns what was collected.
        string cmdText = "SELECT owner, type_name FROM ALL_COLL_TYPES WHERE (ELEM_TYPE_OWNER is not null "
                + " OR (ELEM_TYPE_NAME = 'BLOB' OR ELEM_TYPE_NAME = 'CLOB' OR ELEM_TYPE_NAME = 'BFILE'))";
        if (!tinyName)
        {
          cmdText = cmdText + " AND owner = :owner";
        }
        cmdText = cmdText + " ORDER BY owner, type_name";
  
        OracleCommand cmd = new OracleCommand(cmdText, conn);
        if (!tinyName)
          cmd.Parameters.Add("owner", conn.UserId.ToUpper(CultureInfo.InvariantCulture));
  
        using (OracleDataReader reader = cmd.ExecuteReader())
          while (reader.Read())
          {
            if (tinyName)
              values.Add(
                OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(0)) + "." +
                OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
            else
              values.Add(
                OracleIdentifierQuoter.ToUnquotedOracleName(reader.GetString(1)));
          }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Can't retrieve array type names from the server." + 
          "\r\n" + ex.Message, "dotConnect for Oracle", MessageBoxButtons.OK, 
          MessageBoxIcon.Error);
      }
  
      return values;
    }
  }
}
