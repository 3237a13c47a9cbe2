/*
 * Provides a wizard page that lists Oracle packages and hands the chosen one to the package
 * generator. On activation it opens the wizard's source connection and fills the list according to
 * the checked radio button. It also reads the current schema name. The query results are kept in
 * lists held by the wizard, so a list is queried only while it is empty. On leaving the page, the
 * selected owner and name go to the generator. Next stays disabled while nothing is selected or
 * listed.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Devart.Common;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Wizards
{
  internal class PackageSelectionPage : Devart.Common.Design.WizardBase.InteriorPage
  {
    #region Variables and constants
    private ListBox lbxPackages = null;
    private Label label2 = null;
    private Label label3 = null;
    private RadioButton rbAll = null;
    private RadioButton rbUser = null;
    private System.ComponentModel.IContainer components = null;
    private Devart.Data.Oracle.OracleConnection connection = null;
    private System.Windows.Forms.PictureBox pictureBox1;

    private string _UserName = "";

    #endregion

    #region Constructors destructors

    public PackageSelectionPage(Devart.Common.Design.WizardBase.Wizard wizard)
      : base(wizard)
    {
      InitializeComponent();
    }

    #endregion

    #region Methods
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Copies the selected package into the generator: the owner becomes Schema, falling back to
    /// the user name read in OnActivate when blank, and the object name becomes PackageName. Any
    /// exception is shown, and returning false keeps the wizard on this page.
    /// </summary>
    protected override bool OnDeactivate(bool forward)
    {
      try
      {
        OraclePackageWizard wizard = ((OracleWizard)Wizard).Generator;
        if (lbxPackages.SelectedIndex >= 0)
        {
          PackageSelectionPage.PackageItem table = (PackageSelectionPage.PackageItem)lbxPackages.Items[lbxPackages.SelectedIndex];
          if (table.Owner == null || table.Owner == "")
            wizard.Schema = this._UserName;
          else
            wizard.Schema = table.Owner;

          wizard.PackageName = table.ObjectName;
        }
      }
      catch (Exception e)
      {
        Wizard.ShowErrorMessage(e.Message);
        return false;
      }
      return base.OnDeactivate(forward);
    }

    /// <summary>
    /// The wizard-held list acts as a cache: the query runs only when list is empty, otherwise the
    /// stored items are shown again. The first item is selected, or Next is disabled when nothing
    /// is listed; errors are shown, not rethrown.
    /// </summary>
    private void FillListBox(string sql, ArrayList list)
    {
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        lbxPackages.Items.Clear();

        if (list.Count == 0)
        {
          OracleWizard wizard = (OracleWizard)Wizard;
          // The connection's user and server are recorded on the wizard each time a query runs.
          wizard.DbUser = this.connection.UserId;
          wizard.DbHost = this.connection.Server;

          using OracleCommand command = new OracleCommand(sql, this.connection);
          using OracleDataReader reader = command.ExecuteReader();

          list.Clear();

          while (reader.Read())
          {
            PackageSelectionPage.PackageItem tmp = new PackageSelectionPage.PackageItem();
            // Reader column 0 is the package name and column 1 its owner, matching both queries
            // below.
            tmp.Owner = reader.GetString(1);
            tmp.ObjectName = reader.GetString(0);
            list.Add(tmp);
          }
        }

        for (int i = 0; i < list.Count; i++)
        {
          lbxPackages.Items.Add(list[i]);
        }

        if (lbxPackages.Items.Count > 0)
          lbxPackages.SelectedIndex = 0;

        else
          Wizard.ButtonNext.Enabled = false;
      }
      catch (Exception e)
      {
        Wizard.ShowErrorMessage(e.Message);
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    #endregion

    #region struct PackageItem
    private struct PackageItem
    {
      public string Owner;
      public string ObjectName;
      /// <summary>
      /// Display text for the list: owner HR and name PKG give HR.PKG; a blank owner shows just
      /// PKG.
      /// </summary>
      public override string ToString()
      {
        if (this.Owner == null || this.Owner == "")
          return this.ObjectName;
        else
          return this.Owner + '.' + this.ObjectName;
      }
    }
    #endregion

    #region InitializeComponent

    /// <summary>
    /// Places the list and radio buttons in the base page's body panel and the picture in its
    /// header, with User as the initial choice.
    /// </summary>
    private void InitializeComponent()
    {
          System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PackageSelectionPage));
          this.lbxPackages = new System.Windows.Forms.ListBox();
          this.label2 = new System.Windows.Forms.Label();
          this.label3 = new System.Windows.Forms.Label();
          this.rbAll = new System.Windows.Forms.RadioButton();
          this.rbUser = new System.Windows.Forms.RadioButton();
          this.pictureBox1 = new System.Windows.Forms.PictureBox();
          this.pnHeader.SuspendLayout();
          this.pnPage.SuspendLayout();
          this.SuspendLayout();
          // 
          // pnHeader
          // 
          this.pnHeader.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.pictureBox1});
          // 
          // pnPage
          // 
          this.pnPage.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.label3,
            this.label2,
            this.rbAll,
            this.rbUser,
            this.lbxPackages});
          // 
          // lbHeaderTitle
          // 
          this.lbHeaderTitle.Size = new System.Drawing.Size(130, 13);
          this.lbHeaderTitle.Text = "Choose Oracle package";
          // 
          // lbHeaderSubtitle
          // 
          this.lbHeaderSubtitle.Size = new System.Drawing.Size(352, 32);
          this.lbHeaderSubtitle.Text = "From list below choose Oracle package to create wrapper class for.";
          // 
          // lbxPackages
          // 
          this.lbxPackages.Location = new System.Drawing.Point(16, 24);
          this.lbxPackages.Name = "lbxPackages";
          this.lbxPackages.Size = new System.Drawing.Size(258, 225);
          this.lbxPackages.TabIndex = 4;
          this.lbxPackages.SelectedIndexChanged += new System.EventHandler(this.ListBox_SelectedIndexChanged);
          // 
          // label2
          // 
          this.label2.AutoSize = true;
          this.label2.Location = new System.Drawing.Point(16, 8);
          this.label2.Name = "label2";
          this.label2.Size = new System.Drawing.Size(105, 13);
          this.label2.TabIndex = 3;
          this.label2.Text = "&Available packages:";
          // 
          // label3
          // 
          this.label3.AutoSize = true;
          this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
          this.label3.Location = new System.Drawing.Point(288, 24);
          this.label3.Name = "label3";
          this.label3.Size = new System.Drawing.Size(146, 14);
          this.label3.TabIndex = 5;
          this.label3.Text = "What packages to show?";
          // 
          // rbAll
          // 
          this.rbAll.Location = new System.Drawing.Point(296, 72);
          this.rbAll.Name = "rbAll";
          this.rbAll.Size = new System.Drawing.Size(104, 16);
          this.rbAll.TabIndex = 7;
          this.rbAll.Text = "&All";
          this.rbAll.CheckedChanged += new System.EventHandler(this.rbAll_CheckedChanged);
          // 
          // rbUser
          // 
          this.rbUser.Checked = true;
          this.rbUser.Location = new System.Drawing.Point(296, 48);
          this.rbUser.Name = "rbUser";
          this.rbUser.Size = new System.Drawing.Size(104, 16);
          this.rbUser.TabIndex = 6;
          this.rbUser.TabStop = true;
          this.rbUser.Text = "&User";
          this.rbUser.CheckedChanged += new System.EventHandler(this.rbUser_CheckedChanged);
          // 
          // pictureBox1
          // 
          this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
          this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
          this.pictureBox1.Location = new System.Drawing.Point(404, 3);
          this.pictureBox1.Name = "pictureBox1";
          this.pictureBox1.Size = new System.Drawing.Size(85, 52);
          this.pictureBox1.TabIndex = 3;
          this.pictureBox1.TabStop = false;
          // 
          // PackageSelectionPage
          // 
          this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.pnHeader,
            this.pnPage});
          this.Name = "PackWizStep2Page";
          this.pnHeader.ResumeLayout(false);
          this.pnPage.ResumeLayout(false);
          this.ResumeLayout(false);

        }

    #endregion

    /// <summary>
    /// Opens the source connection if needed, then calls both radio handlers; each acts only when
    /// its button is checked, so only the current choice is listed. The schema name from SELECT
    /// USER FROM DUAL is kept for OnDeactivate, and a failure refuses activation.
    /// </summary>
    protected override bool OnActivate(bool forward)
    {
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        connection = ((OracleWizard)Wizard).SourceConnection;
        if (connection.State != ConnectionState.Open)
          connection.Open();

        rbUser_CheckedChanged(rbUser, new EventArgs());
        rbAll_CheckedChanged(rbAll, new EventArgs());
        OracleCommand command = new OracleCommand("SELECT USER FROM DUAL", connection);
        this._UserName = (string)command.ExecuteScalar();
      }
      catch (Exception e)
      {
        Wizard.ShowErrorMessage(e.Message);
        return false;
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }

      return base.OnActivate(forward);
    }

    #region lbxPackages
    /// <summary>
    /// CheckedChanged fires on both the newly checked and the unchecked button; the Checked test
    /// lets only the selected one refill the list.
    /// </summary>
    private void rbUser_CheckedChanged(object sender, System.EventArgs e)
    {
      if (rbUser.Checked)
      {
        string sql =
          "SELECT DISTINCT object_name, '' owner" +
          " FROM sys.user_objects WHERE object_type = 'PACKAGE'" +
          " ORDER BY 1";
        this.FillListBox(sql, ((OracleWizard)Wizard).ListForUserTables);
      }
    }

    private void rbAll_CheckedChanged(object sender, System.EventArgs e)
    {
      if (rbAll.Checked)
      {
        // Ordering by owner and name matches the OWNER.NAME display text.
        string sql =
          "SELECT DISTINCT object_name, owner" +
          " FROM sys.all_objects WHERE object_type = 'PACKAGE'" +
          " ORDER BY owner || '.' || object_name";
        this.FillListBox(sql, ((OracleWizard)Wizard).ListForAllTables);
      }
    }

    private void ListBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Next is enabled only while a package is selected.
      Wizard.ButtonNext.Enabled = (lbxPackages.SelectedIndex >= 0);
    }

    #endregion
  }
}
