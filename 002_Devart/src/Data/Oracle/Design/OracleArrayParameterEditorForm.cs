/*
 * Edits an Oracle parameter's value in a designer form. Parameters with an array length, and
 * cursor-typed parameters, are shown as a one-column grid of strings; all other parameters fall
 * through to the base editor. Each table row holds a display string plus a hidden SpecificValue
 * carrying the native value. LoadValue fills the rows from the parameter, ColumnChanging parses
 * each edited string into its row's SpecificValue, and SaveValue writes the native values back.
 * LoadValue binds the grid built by CreateEditorControl, so that grid must already exist.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using Devart.Data.Oracle;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
  internal class OracleArrayParameterEditorForm : Common.Design.ParameterValueEditorForm
  {
    private System.ComponentModel.Container components;
    private DataTable DataTable;
    private DataColumn StrColumn;
    private DataColumn NativeColumn;
    private DataGrid dataGrid;
    public OracleArrayParameterEditorForm(object value)
      : base(value)
    {
      this.InitializeComponent();
      // Rows can't be added or deleted by default, so the array keeps its length;
      // CreateEditorControl re-enables both for cursor types.
      this.DataTable.DefaultView.AllowDelete = false;
      this.DataTable.DefaultView.AllowNew = false;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    protected override Control CreateEditorControl()
    {
      OracleDbType type = ((Devart.Data.Oracle.OracleParameter)parameter).OracleDbType;
      // The same test appears in LoadValue and SaveValue: a non-cursor parameter with no array
      // length is handled entirely by the base form.
      if (((Devart.Data.Oracle.OracleParameter)parameter).ArrayLength <= 0 &&
        type != OracleDbType.Cursor && type != OracleDbType.RefCursor)
        return base.CreateEditorControl();

      // Cursor types reach this point even when ArrayLength is 0, and may grow or shrink their row
      // list.
      if (type == OracleDbType.Cursor || type == OracleDbType.RefCursor)
      {
        this.DataTable.DefaultView.AllowDelete = true;
        this.DataTable.DefaultView.AllowNew = true;
      }

      dataGrid = new DataGrid();
      dataGrid.CaptionVisible = false;
      dataGrid.ColumnHeadersVisible = false;
      DataGridTableStyle tableStyle = new DataGridTableStyle();
      // "Table" matches the TableName set in InitializeComponent, and only the string column gets
      // a style, so the native column stays hidden.
      tableStyle.MappingName = "Table";
      tableStyle.GridColumnStyles.Add(new DataGridTextBoxColumn());
      tableStyle.GridColumnStyles[0].MappingName = StrColumn.ColumnName;
      dataGrid.TableStyles.Add(tableStyle);
      return dataGrid;
    }

    protected override void LoadValue()
    {
      OracleParameter parameter = (OracleParameter)this.parameter;
      OracleDbType type = ((Devart.Data.Oracle.OracleParameter)parameter).OracleDbType;
      if (parameter.ArrayLength <= 0 &&
        type != OracleDbType.Cursor && type != OracleDbType.RefCursor)
      {
        base.LoadValue();
        return;
      }

      // A cursor with ArrayLength 0 gets no rows here and starts with an empty grid.
      for (int i = 0; i < parameter.ArrayLength; i++)
      {
        SpecificValue paramValue;
        if (parameter.Value != null)
        {
          paramValue = new SpecificValue(parameter.OracleDbType, parameter[i]);
          // DBNull is turned into null so the null check below and SaveValue's all-null test see
          // one form of empty.
          if (paramValue.NativeValue == DBNull.Value)
            paramValue.NativeValue = null;
        }
        else
          paramValue = new SpecificValue(parameter.OracleDbType, null);

        DataRow newRow = DataTable.NewRow();
        if (paramValue.NativeValue == null)
          newRow[StrColumn] = DBNull.Value;
        else
          newRow[StrColumn] = paramValue.ToString();
        newRow[NativeColumn] = paramValue;

        DataTable.Rows.Add(newRow);
      }
      DataTable.ColumnChanged += new DataColumnChangeEventHandler(this.DataTable_ColumnChanged);
      DataTable.ColumnChanging += new DataColumnChangeEventHandler(this.DataTable_ColumnChanging);

      dataGrid.DataSource = DataTable.DefaultView;
    }

    protected override void SaveValue()
    {
      OracleParameter parameter = (OracleParameter)this.parameter;
      OracleDbType type = ((Devart.Data.Oracle.OracleParameter)parameter).OracleDbType;
      if (parameter.ArrayLength <= 0 &&
          type != OracleDbType.Cursor && type != OracleDbType.RefCursor)
      {
        base.SaveValue();
        return;
      }

      // If the parameter had no value and every row is still null, Value is left null rather than
      // replaced by an array of nulls.
      if (parameter.Value == null)
      {
        bool allNull = true;
        foreach (DataRow row in DataTable.Rows)
          if (((SpecificValue)row[NativeColumn]).NativeValue != null)
          {
            allNull = false;
            break;
          }

        if (allNull)
          return;
      }

      parameter.Value = null;
      // The row count becomes the new length; for example, a cursor whose user added three rows
      // gets ArrayLength 3 and indexes 0 to 2 filled in order.
      parameter.ArrayLength = DataTable.Rows.Count;
      for (int i = 0; i < DataTable.Rows.Count; i++)
        parameter[i] = ((SpecificValue)DataTable.Rows[i][NativeColumn]).NativeValue;
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      // The single column is stretched to the grid width less 39, here and again on every resize.
      if (dataGrid !=  null)
        dataGrid.TableStyles[0].GridColumnStyles[0].Width = dataGrid.Width - 39;
    }

    private void DataTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
    {
    }

    private void DataTable_ColumnChanging(object sender, DataColumnChangeEventArgs e)
    {
      if (e.Column == this.StrColumn)
      {
        SpecificValue formValue;
        // A row added through the grid has no SpecificValue yet, so an empty VarChar one is
        // created and stored.
        if (Convert.IsDBNull(e.Row[this.NativeColumn]))
        {
          formValue = new SpecificValue(OracleDbType.VarChar, "");
          e.Row[this.NativeColumn] = formValue;
        }
        else
        {
          formValue = (SpecificValue)e.Row[this.NativeColumn];
        }
        try
        {
          if (e.ProposedValue == DBNull.Value)
            formValue.NativeValue = null;
          else
            formValue.SetString((string)e.ProposedValue);
        }
        catch (Exception ex)
        {
          // On a parse failure the error is shown and the proposed text reverts to the current
          // value's string, so the cell keeps its old value.
          MessageBox.Show(ex.Message, this.Text,MessageBoxButtons.OK,MessageBoxIcon.Error);
          e.ProposedValue = formValue.ToString();
        }
      }
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.DataTable = new System.Data.DataTable();
      this.StrColumn = new System.Data.DataColumn();
      this.NativeColumn = new System.Data.DataColumn();
      ((System.ComponentModel.ISupportInitialize)(this.DataTable)).BeginInit();
      this.SuspendLayout();

      //
      // DataTable
      //
      this.DataTable.Columns.AddRange(new System.Data.DataColumn[] {
      this.StrColumn,
      this.NativeColumn});
      this.DataTable.TableName = "Table";
      //
      // StrColumn
      //
      this.StrColumn.ColumnName = "String Value";
      //
      // NativeColumn
      //
      this.NativeColumn.ColumnName = "Native Value";
      this.NativeColumn.DataType = typeof(object);
      //
      // OracleArrayParameterEditorForm
      //
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
      this.ClientSize = new System.Drawing.Size(556, 234);
      this.Name = "OracleParameterValueEditorForm";
      this.Resize += new EventHandler(OnResize);

      ((System.ComponentModel.ISupportInitialize)(this.DataTable)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    void OnResize(object sender, EventArgs e)
    {
      if (dataGrid != null)
        dataGrid.TableStyles[0].GridColumnStyles[0].Width = dataGrid.Width - 39;
    }

  }
}
