/*
 * Value editor for OracleParameter. Array-bound parameters (ArrayLength above zero) and Array or
 * Table types get a one-column DataGrid instead of the base editor control. CreateEditorControl
 * builds the grid, LoadValue fills one row per element, OnColumnChanging parses each edited string
 * into that row's SpecificValue, and SaveValue writes the SpecificValues back as the parameter's
 * elements. Every other parameter goes to the base class. LoadValue binds ParamArrayGrid, so it
 * relies on CreateEditorControl having run first.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using Devart.Common;
using Devart.Common.Design;
using Devart.Data;
using Devart.Data.Oracle;

namespace Devart.Data.Oracle.Design 
{
  internal class OracleParamValueEditor : ParameterValueEditorForm 
  {
    /// <summary>
    /// Holds one row per element: the text shown in the grid and, in a hidden column, the
    /// SpecificValue that is saved.
    /// </summary>
    private System.Data.DataTable Table;

    private System.Data.DataColumn StringValueColumn;
    private System.Data.DataColumn NativeValueColumn;
    private System.Windows.Forms.DataGrid ParamArrayGrid;

    public OracleParamValueEditor(object context) : base(context)
    {
      InitializeComponent();
      // By default the row count is fixed; CreateEditorControl unlocks adding and deleting rows
      // only for Array and Table types.
      Table.DefaultView.AllowDelete = false;
      Table.DefaultView.AllowNew = false;
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
          components.Dispose();
      }
      base.Dispose( disposing );
    }

    protected override Control CreateEditorControl()
    {
      OracleDbType parameterType = ((OracleParameter)parameter).OracleDbType;

      // The same array test appears in LoadValue and SaveValue, and all three must agree on which
      // parameters use the grid.
      if (((OracleParameter)parameter).ArrayLength > 0 || parameterType == OracleDbType.Array || parameterType == OracleDbType.Table)
      {
        if (parameterType == OracleDbType.Array || parameterType == OracleDbType.Table)
        {
          // Collection types may grow or shrink; a plain array-bound parameter keeps its existing
          // element count.
          Table.DefaultView.AllowDelete = true;
          Table.DefaultView.AllowNew = true;
        }
          
        ParamArrayGrid = new DataGrid();
        ParamArrayGrid.CaptionVisible = false;
        ParamArrayGrid.ColumnHeadersVisible = false;
        DataGridTableStyle ts = new DataGridTableStyle();
        // "Table" matches the TableName set in InitializeComponent, so the style applies; it maps
        // only the string column, which keeps the native column out of view.
        ts.MappingName = "Table";
        ts.GridColumnStyles.Add(new DataGridTextBoxColumn());
        ts.GridColumnStyles[0].MappingName = StringValueColumn.ColumnName;
        ParamArrayGrid.TableStyles.Add(ts);
        return ParamArrayGrid;
      }
      else
      {
        return base.CreateEditorControl(); 
      }
    }

    protected override void LoadValue()
    {
      OracleParameter par = (OracleParameter)parameter;
      OracleDbType parameterType = ((OracleParameter)parameter).OracleDbType;

      if (par.ArrayLength > 0 || parameterType == OracleDbType.Array || parameterType == OracleDbType.Table)
      {
        // An Array or Table parameter with ArrayLength 0 starts with an empty grid.
        for (int i = 0; i < par.ArrayLength; i++)
        {
          SpecificValue value;
          // Without a parameter value, every element becomes a null SpecificValue; DBNull elements
          // are also turned into null so that SaveValue's all-null check counts them as empty.
          if (((DbParameter)par).Value != null)
          {
            value = new SpecificValue(par.OracleDbType, par[i]);

            if (value.NativeValue == DBNull.Value)
              value.NativeValue = null;
          }
          else
          {
            value = new SpecificValue(par.OracleDbType, null);
          }
          DataRow row = Table.NewRow();
          // Null values are stored as DBNull so that the grid shows an empty cell instead of text.
          if (value.NativeValue == null)
            row[StringValueColumn] = DBNull.Value;
          else
            row[StringValueColumn] = value.ToString();
          row[NativeValueColumn] = value;
          Table.Rows.Add(row);
        }
        // Handlers are attached only after the initial rows are filled.
        Table.ColumnChanged += new DataColumnChangeEventHandler(OnColumnChanged);
        Table.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
        ParamArrayGrid.DataSource = Table.DefaultView;
      }
      else
      {
        base.LoadValue();
      }
    }

    protected override void SaveValue()
    {
      OracleParameter par = (OracleParameter)parameter;
      OracleDbType parameterType = ((OracleParameter)parameter).OracleDbType;

      if (par.ArrayLength > 0 || parameterType == OracleDbType.Array || parameterType == OracleDbType.Table)
      {
        // If the parameter had no value and every row is still null (for example, three untouched
        // rows), nothing is saved and Value stays null.
        if (((DbParameter)par).Value == null)
        {
          bool allNull = true;
          foreach (DataRow aRow in Table.Rows)
          {
            if (((SpecificValue)aRow[NativeValueColumn]).NativeValue != null)
            {
              allNull = false;
              break;
            }
          }
          if (allNull)
            return;
        }

        ((DbParameter)par).Value = null;
        // ArrayLength follows the row count, so rows added or deleted in the grid resize the
        // parameter before its elements are rewritten.
        par.ArrayLength = Table.Rows.Count;
        for (int i = 0; i < Table.Rows.Count; i++)
          par[i] = ((SpecificValue)Table.Rows[i][NativeValueColumn]).NativeValue;
      }
      else
      {
        base.SaveValue();
      }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated (e);

      if (ParamArrayGrid != null)
        ParamArrayGrid.TableStyles[0].GridColumnStyles[0].Width = ParamArrayGrid.Width - 39;
    }

    private void OnColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e) 
    {
    }

    private void OnColumnChanging(object sender, System.Data.DataColumnChangeEventArgs e) 
    {
      if (e.Column == StringValueColumn)
      {
        SpecificValue value;
        // Rows added through the grid have no SpecificValue yet, so one is created as VarChar with
        // an empty string.
        if (Convert.IsDBNull(e.Row[NativeValueColumn]))
        {
          value = new SpecificValue(OracleDbType.VarChar, "");
          e.Row[NativeValueColumn] = value;
        } 
        else 
        {
          value = (SpecificValue)e.Row[NativeValueColumn];
        }

        try 
        {
          // A cleared cell sets the native value to null; any other text is parsed by SetString.
          if (e.ProposedValue == DBNull.Value)
            value.NativeValue = null;
          else
            value.SetString((string)e.ProposedValue);
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
          // If parsing fails, the error is shown and the cell takes the current native value
          // instead of the rejected text.
          e.ProposedValue = value.NativeValue;
        }
      }
    }

    private System.ComponentModel.Container components = null; 
    private void InitializeComponent()
    {
      this.Table = new System.Data.DataTable();
      this.StringValueColumn = new System.Data.DataColumn();
      this.NativeValueColumn = new System.Data.DataColumn();
      ((System.ComponentModel.ISupportInitialize)(this.Table)).BeginInit();
      this.SuspendLayout();
      // 
      // Table
      // 
      this.Table.Columns.AddRange(new System.Data.DataColumn[] {
                                                                  this.StringValueColumn,
                                                                  this.NativeValueColumn});
      this.Table.TableName = "Table";
      // 
      // StringValueColumn
      // 
      this.StringValueColumn.ColumnName = "String Value";
      // 
      // NativeValueColumn
      // 
      this.NativeValueColumn.ColumnName = "Native Value";
      this.NativeValueColumn.DataType = typeof(object);
      // 
      // OracleParameterValueEditorForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
      this.ClientSize = new System.Drawing.Size(556, 234);
      this.Name = "OracleParameterValueEditorForm";
      this.Resize += new System.EventHandler(this.OracleParameterValueEditorForm_Resize);
      ((System.ComponentModel.ISupportInitialize)(this.Table)).EndInit();
      this.ResumeLayout(false);

    }

    private void OracleParameterValueEditorForm_Resize(object sender, System.EventArgs e)
    {
       if (ParamArrayGrid != null)
        ParamArrayGrid.TableStyles[0].GridColumnStyles[0].Width = ParamArrayGrid.Width - 39;
    }

  }
}
