using System;
using System.Data;
using System.Windows.Forms;
using Devart.Data.Oracle;

namespace Samples.XMLType
{
  /// <summary>
  /// Shows the rows of the demo's XMLType tables; the selected row's document can be edited and
  /// saved back.
  /// </summary>
  public class XMLTypeDemoControl : BaseDemoControl
  {
    #region Fields

    readonly OracleConnection connection;
    readonly ComboBox cbTable = new ComboBox();
    readonly Button btSave = new Button();
    internal readonly Label lbStatus = new Label();
    readonly DataGridView grid = new DataGridView();
    readonly TextBox tbXml = new TextBox();
    readonly BindingSource bindingSource = new BindingSource();
    OracleDataAdapter adapter;
    internal DataTable Table;

    #endregion


    #region Constructors

    public XMLTypeDemoControl(OracleConnection connection) {
      this.connection = connection;
      // Sized first: the anchored controls keep their distances to the edges of this size.
      Size = new System.Drawing.Size(664, 348);

      cbTable.DropDownStyle = ComboBoxStyle.DropDownList;
      cbTable.Items.AddRange(new object[] { "xml_type", "xmlschema_type" });
      cbTable.SetBounds(8, 8, 160, 24);
      cbTable.SelectedIndexChanged += (s, e) => Fill((string)cbTable.SelectedItem);
      btSave.Text = "Save";
      btSave.SetBounds(176, 6, 80, 26);
      btSave.Click += (s, e) => Save();
      lbStatus.SetBounds(264, 10, 400, 24);
      lbStatus.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
      grid.SetBounds(8, 40, 300, 300);
      grid.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;
      grid.ReadOnly = true;
      grid.AllowUserToAddRows = false;
      grid.DataSource = bindingSource;
      tbXml.Multiline = true;
      tbXml.ScrollBars = ScrollBars.Both;
      tbXml.SetBounds(316, 40, 340, 300);
      tbXml.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
      tbXml.DataBindings.Add("Text", bindingSource, "XMLField");
      Controls.AddRange(new Control[] { cbTable, btSave, lbStatus, grid, tbXml });
      cbTable.SelectedIndex = 0;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Reads the rows of the table; a table that is not there shows the provider's error.
    /// </summary>
    public void Fill(string tableName) {
      adapter = new OracleDataAdapter("SELECT ID, XMLField FROM " + tableName + " ORDER BY ID", connection);
      new OracleCommandBuilder(adapter);
      Table = new DataTable(tableName);
      try {
        adapter.Fill(Table);
        lbStatus.Text = Table.Rows.Count + " row(s)";
      }
      catch (OracleException ex) {
        lbStatus.Text = ex.Message;
      }
      bindingSource.DataSource = Table;
    }

    /// <summary>
    /// Writes the edited documents back to the table.
    /// </summary>
    public void Save() {
      try {
        bindingSource.EndEdit();
        lbStatus.Text = adapter.Update(Table) + " row(s) saved";
      }
      catch (Exception ex) {
        lbStatus.Text = ex.Message;
      }
    }

    #endregion

  }

}
