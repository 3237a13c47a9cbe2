/*
 * Previews what a data adapter returns. ShowPreview calls Fill, which runs the adapter into a new
 * DataSet and lists each resulting table's name in a combo box. If that yields data, the form
 * opens as a modal dialog. Choosing a name binds the grid to that table. If there is no data, or
 * the adapter throws, a message box is shown instead of the dialog.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;
using System.Drawing;

namespace Devart.Common.Design
{
	internal class DataPreviewForm : ComponentEditorForm
	{
		private DataSet dataset = null;
		private IDbDataAdapter dbDataAdapter;
		private string caption;
		private Label label;
		private ComboBox comboBoxResultSet;
		private bool isNonQuery = false;
		private DataGridView dataGrid;
		private Container components = null;
		private object component;

		public DataPreviewForm(IDbDataAdapter dbda, string captionText, object comp):base()
		{
			component = comp;
			dbDataAdapter = dbda;
			caption = captionText;
			InitializeComponent();

			dataGrid.AllowUserToAddRows = false;
			dataGrid.DataError += new DataGridViewDataErrorEventHandler(DataGrid_DataError);

			// This must follow InitializeComponent, which makes btOK visible. Only the Close
			// button (the relabelled btCancel) remains.
			btOK.Visible = false;
		}

		public DataPreviewForm(IDbDataAdapter dbda, string captionText, object comp, bool nonQuery):base()
		{
			// Only changes the "no result" message in ShowPreview to a completion notice instead
			// of "no result set".
			isNonQuery = nonQuery;
			component = comp;
			dbDataAdapter = dbda;
			caption = captionText;
			InitializeComponent();

			dataGrid.AllowUserToAddRows = false;
			dataGrid.DataError += new DataGridViewDataErrorEventHandler(DataGrid_DataError);

			btOK.Visible = false;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label = new Label();
			this.dataGrid = new DataGridView();
			this.comboBoxResultSet = new ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.SuspendLayout();

			btCancel.Location = new System.Drawing.Point(416, 285);
			btCancel.Text = "Close";
			btCancel.Visible = true;

			btOK.Location = new System.Drawing.Point(336, 285);
			btOK.Visible = true;


			this.label.AutoSize = true;
			this.label.Location = new System.Drawing.Point(8, 14);
			this.label.Name = "labelResultSet";
			this.label.Size = new System.Drawing.Size(44, 14);
			this.label.TabIndex = 0;
			this.label.Text = "&Results:";

			this.dataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.dataGrid.DataMember = "";
			this.dataGrid.Location = new System.Drawing.Point(8, 40);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Size = new System.Drawing.Size(488, 236);
			this.dataGrid.TabIndex = 2;

			this.comboBoxResultSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxResultSet.Location = new System.Drawing.Point(56, 8);
			this.comboBoxResultSet.Name = "comboBoxResultSet";
			this.comboBoxResultSet.TabIndex = 1;
			this.comboBoxResultSet.SelectedIndexChanged += new System.EventHandler(this.CommandPreviewForm_SelectedIndexChanged);

			this.AcceptButton = this.btCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(504, 317);
			this.MinimumSize = new System.Drawing.Size(300, 200);
			this.Controls.AddRange(new Control[] {this.btCancel, this.btOK, this.label, this.comboBoxResultSet, this.dataGrid});
			this.Name = "CommandPreviewForm";
			this.Text = "Preview Data";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		public void ShowPreview()
		{
			try
			{
				// The dialog only opens when Fill found something to show.
				if (Fill())
				{
					this.ShowDialog();
				}
				else
				{
					string message = string.Empty;
					if (isNonQuery)
					{
						message = "Command execution complete.";
					}
					else
					{
						message = "Command returned no result set";
					}

					MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Devart", MessageBoxButtons.OK, MessageBoxIcon.Error); 
			}
		}
		
		private bool Fill()
		{
			dataset = new DataSet();
			dbDataAdapter.Fill(dataset);
			if (dataset.Tables.Count == 0)
			{
				return false;
			}
			// A single empty table counts as no result. Several tables are listed even if every
			// one is empty: two empty tables still open the dialog.
			if (dataset.Tables.Count == 1 && dataset.Tables[0].Rows.Count == 0)
			{
				return false;
			}

			comboBoxResultSet.Items.Clear();
			foreach (DataTable dt in dataset.Tables)
			{
				comboBoxResultSet.Items.Add(dt.TableName);
			}
			// Setting the index raises SelectedIndexChanged, which binds the grid to the first
			// table before the dialog appears.
			comboBoxResultSet.SelectedIndex = 0;

			return true;
		}

		private void CommandPreviewForm_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The lookup is by the selected table name and returns null when no table has that
			// name, so the grid keeps its previous source.
			if (dataset.Tables[comboBoxResultSet.Text] != null)
			{
				dataGrid.DataSource = dataset.Tables[comboBoxResultSet.Text];
			}
		}

		/// <summary>
		/// Handling the event, even with an empty body, keeps DataGridView from showing its default
		/// error dialog for cells it cannot format or parse.
		/// </summary>
		private void DataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
		}

		protected override object GetEditedObject()
		{
			return component;
		}
	}
}
