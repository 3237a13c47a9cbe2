/*
 * Wizard page for the wrapper class name, namespace, naming case and underscore and Nullable
 * options. OnActivate copies values from the OracleWizard's Generator into the controls. A forward
 * OnDeactivate writes them back and runs code generation before the page is left. Both methods
 * share fParams, which is assigned only during activation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using EnvDTE;
using VSLangProj;
using Devart.Data.Schema;
using Devart.Data.Oracle;
using Devart.Common;
using Devart.Common.Design;
using Devart.Common.Design.WizardBase;

namespace Devart.Data.Oracle.Wizards
{
	internal class CodeGenerationPage : InteriorPage
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.TextBox edTypeName;
		private System.Windows.Forms.TextBox edNamespace;
		private System.Windows.Forms.RadioButton rbUnchanged;
		private System.Windows.Forms.RadioButton rbLower;
		private System.Windows.Forms.RadioButton rbUpper;
		private System.Windows.Forms.RadioButton rbCapitalized;
		private System.Windows.Forms.CheckBox chkUnderscores;
    /// <summary>
    /// Generator settings object taken from the wizard in OnActivate. OnDeactivate writes to it and
    /// assumes activation has already set it.
    /// </summary>
    private OraclePackageWizard fParams;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.CheckBox chkUseNullable;

		private System.ComponentModel.Container components = null;

    public CodeGenerationPage(Wizard wizard) : base(wizard)
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    protected override bool OnActivate(bool forward)
    {
      try
      {
        fParams = ((OracleWizard)Wizard).Generator;

        edTypeName.Text = fParams.ClassName;
        // An empty namespace falls back to the project's default namespace. That value is also
        // stored in the generator, not just shown.
        if (fParams.NamespaceName == "")
          fParams.NamespaceName = ((OracleWizard)Wizard).Project.DefaultNamespace;

        edNamespace.Text = fParams.NamespaceName;

        chkUnderscores.Checked = fParams.RemoveUnderscores;

        // CaseMode values other than PascalCase, CamelCase or UpperCase select Unchanged.
        if (fParams.CaseMode == CaseStyle.PascalCase)
          rbCapitalized.Checked = true;
        else if (fParams.CaseMode == CaseStyle.CamelCase)
          rbLower.Checked = true;
        else if (fParams.CaseMode == CaseStyle.UpperCase)
          rbUpper.Checked = true;
        else
          rbUnchanged.Checked = true;
      }
      catch (Exception e)
      {
        // On failure the error is shown and false is returned without calling base, so the page
        // does not activate.
        Wizard.ShowErrorMessage(e.Message);
        return false;
      }

			return base.OnActivate (forward);
    }

		protected override bool OnDeactivate(bool forward)
		{
			// Only forward moves save and generate. Going back just resets the Next caption.
			if (forward)
			{
        try
        {
          // Next is disabled while settings are saved and code is generated. The finally block
          // re-enables it on every exit, including the early returns.
          Wizard.ButtonNext.Enabled = false;

          try
          {
            fParams.ClassName = edTypeName.Text;
            fParams.NamespaceName = edNamespace.Text;
            fParams.RemoveUnderscores = chkUnderscores.Checked;
            fParams.NullableTypes = chkUseNullable.Checked;

            // Reverse of the OnActivate mapping. If no listed radio button is checked, the result
            // is AsIs.
            if (rbCapitalized.Checked)
              fParams.CaseMode = CaseStyle.PascalCase;
            else if (rbLower.Checked)
              fParams.CaseMode = CaseStyle.CamelCase;
            else if (rbUpper.Checked)
              fParams.CaseMode = CaseStyle.UpperCase;
            else
              fParams.CaseMode = CaseStyle.AsIs;
          }
          catch (Exception e)
          {
            Wizard.ShowErrorMessage(e.Message);
            return false;
          }

          // If generation fails, false keeps the wizard on this page.
          if (!((OracleWizard)Wizard).GenerateCode())
            return false;
        }
        finally
        {
          Wizard.ButtonNext.Enabled = true;
        }
      }
			else
        Wizard.ButtonNext.Text = "Next >";

			return base.OnDeactivate (forward);
		}

    private void InitializeComponent()
    {
      ResourceManager resources = new ResourceManager(typeof(CodeGenerationPage));
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.edTypeName = new System.Windows.Forms.TextBox();
      this.edNamespace = new System.Windows.Forms.TextBox();
      this.groupBox = new System.Windows.Forms.GroupBox();
      this.rbUpper = new System.Windows.Forms.RadioButton();
      this.rbLower = new System.Windows.Forms.RadioButton();
      this.rbCapitalized = new System.Windows.Forms.RadioButton();
      this.rbUnchanged = new System.Windows.Forms.RadioButton();
      this.chkUnderscores = new System.Windows.Forms.CheckBox();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.chkUseNullable = new System.Windows.Forms.CheckBox();
      this.pnHeader.SuspendLayout();
      this.pnPage.SuspendLayout();
      this.groupBox.SuspendLayout();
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
                                                                     this.chkUseNullable,
                                                                     this.chkUnderscores,
                                                                     this.groupBox,
                                                                     this.edNamespace,
                                                                     this.edTypeName,
                                                                     this.label3,
                                                                     this.label2,
                                                                     this.label1});
      this.lbHeaderTitle.Size = new System.Drawing.Size(164, 13);
      this.lbHeaderTitle.Text = "Setup code generation options";
      this.lbHeaderSubtitle.Size = new System.Drawing.Size(360, 32);
      this.lbHeaderSubtitle.Text = "Code generation options directly affect code style of the produced compile unit.";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.label1.Location = new System.Drawing.Point(16, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(319, 14);
      this.label1.TabIndex = 3;
      this.label1.Text = "What is the type name of the generated wrapper class?";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.label2.Location = new System.Drawing.Point(16, 59);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(233, 14);
      this.label2.TabIndex = 5;
      this.label2.Text = "What namespace it should be placed in?";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.label3.Location = new System.Drawing.Point(16, 113);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(260, 14);
      this.label3.TabIndex = 7;
      this.label3.Text = "Choose method and parameter naming style.";
      // 
      // edTypeName
      // 
      this.edTypeName.Location = new System.Drawing.Point(24, 24);
      this.edTypeName.Name = "edTypeName";
      this.edTypeName.Size = new System.Drawing.Size(444, 20);
      this.edTypeName.TabIndex = 4;
      this.edTypeName.Text = "";
      this.edTypeName.TextChanged += new System.EventHandler(this.edTypeName_TextChanged);
      // 
      // edNamespace
      // 
      this.edNamespace.Location = new System.Drawing.Point(24, 77);
      this.edNamespace.Name = "edNamespace";
      this.edNamespace.Size = new System.Drawing.Size(444, 20);
      this.edNamespace.TabIndex = 6;
      this.edNamespace.Text = "";
      this.edNamespace.TextChanged += new System.EventHandler(this.edTypeName_TextChanged);
      // 
      // groupBox
      // 
      this.groupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                               this.rbUpper,
                                                                               this.rbLower,
                                                                               this.rbCapitalized,
                                                                               this.rbUnchanged});
      this.groupBox.Location = new System.Drawing.Point(24, 133);
      this.groupBox.Name = "groupBox";
      this.groupBox.Size = new System.Drawing.Size(184, 120);
      this.groupBox.TabIndex = 8;
      this.groupBox.TabStop = false;
      this.groupBox.Text = " Case ";
      // 
      // rbUpper
      // 
      this.rbUpper.Location = new System.Drawing.Point(16, 88);
      this.rbUpper.Name = "rbUpper";
      this.rbUpper.TabIndex = 3;
      this.rbUpper.Text = "U&pper";
      // 
      // rbLower
      // 
      this.rbLower.Location = new System.Drawing.Point(16, 64);
      this.rbLower.Name = "rbLower";
      this.rbLower.TabIndex = 2;
      this.rbLower.Text = "&Lower";
      // 
      // rbCapitalized
      // 
      this.rbCapitalized.Location = new System.Drawing.Point(16, 40);
      this.rbCapitalized.Name = "rbCapitalized";
      this.rbCapitalized.TabIndex = 1;
      this.rbCapitalized.Text = "&Capitalized";
      // 
      // rbUnchanged
      // 
      this.rbUnchanged.Location = new System.Drawing.Point(16, 16);
      this.rbUnchanged.Name = "rbUnchanged";
      this.rbUnchanged.TabIndex = 0;
      this.rbUnchanged.Text = "&Unchanged";
      // 
      // chkUnderscores
      // 
      this.chkUnderscores.Location = new System.Drawing.Point(232, 141);
      this.chkUnderscores.Name = "chkUnderscores";
      this.chkUnderscores.Size = new System.Drawing.Size(176, 24);
      this.chkUnderscores.TabIndex = 9;
      this.chkUnderscores.Text = "&Remove underscores";
      // 
      // pictureBox1
      // 
      this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.pictureBox1.Image = ((System.Drawing.Bitmap)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(403, 3);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(85, 52);
      this.pictureBox1.TabIndex = 3;
      this.pictureBox1.TabStop = false;
      // 
      // chkUseNullable
      // 
      this.chkUseNullable.Location = new System.Drawing.Point(232, 173);
      this.chkUseNullable.Name = "chkUseNullable";
      this.chkUseNullable.Size = new System.Drawing.Size(176, 24);
      this.chkUseNullable.TabIndex = 10;
      this.chkUseNullable.Text = "Use &Nullable types";
      // 
      // PackWizStep3Page
      // 
      this.Controls.AddRange(new System.Windows.Forms.Control[] {this.pnHeader,
                                                                  this.pnPage});
      this.Name = "PackWizStep3Page";
      this.pnHeader.ResumeLayout(false);
      this.pnPage.ResumeLayout(false);
      this.groupBox.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Both text boxes share this handler. Next is enabled only when both are non-empty, and text
    /// made only of spaces still counts as filled.
    /// </summary>
    private void edTypeName_TextChanged(object sender, System.EventArgs e)
    {
      Wizard.ButtonNext.Enabled = edTypeName.Text != "" && edNamespace.Text != "";
    }
	}
}
