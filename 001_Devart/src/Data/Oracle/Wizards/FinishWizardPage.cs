/*
 * Shows the closing page of the OraclePackage wizard, with a headline, explanatory labels and a
 * check box asking whether the OraclePackage should be visible in the WinForms designer.
 * Initialize builds the controls on the inherited pnPage panel. OnActivate then adapts them to the
 * hosting DesignWizard, hiding the designer-related controls when there is no designer host and
 * otherwise inserting the document name. Toggling the check box is passed straight to
 * OracleWizard.AddToDesigner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Devart.Common.Design.WizardBase;


namespace Devart.Data.Oracle.Wizards
{
	
	internal class FinishWizardPage : StartEndPage
	{
		#region Controls
		/// <summary>
		/// Each change of its Checked value goes to OracleWizard.AddToDesigner; OnActivate hides it
		/// when the wizard has no designer host.
		/// </summary>
		private CheckBox addToDesignerCheckBox;
		internal Label welcomeLabel;
		private Label descriptionLabel;
		internal Label commentLabel;
		private Label finishLabel;
		private Label comment2Label;

		private System.ComponentModel.IContainer components;

		#endregion
		#region Constructor

		/// <summary>
		/// The base constructor runs first and supplies pnPage, which Initialize then fills.
		/// </summary>
		public FinishWizardPage(Devart.Common.Design.WizardBase.Wizard wizard) : base(wizard)
		{
			Initialize();
		}

		#endregion
		#region Cleanup
		protected override void Dispose(bool Disposing)
		{
			if(Disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(Disposing);
		}
		#endregion
		#region Windows Form Designer generated code
		private void Initialize()
		{
			this.addToDesignerCheckBox = new CheckBox();
			this.welcomeLabel = new Label();
			this.descriptionLabel = new Label();
			this.commentLabel = new Label();
			this.finishLabel = new Label();
			this.comment2Label = new Label();
			pnPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnPage
			// 
			pnPage.Controls.Add(this.comment2Label);
			pnPage.Controls.Add(this.finishLabel);
			pnPage.Controls.Add(this.commentLabel);
			pnPage.Controls.Add(this.descriptionLabel);
			pnPage.Controls.Add(this.welcomeLabel      );
			pnPage.Controls.Add(this.addToDesignerCheckBox		 );
			// Moving each new control to index 0 in turn leaves all six at the front of the
			// z-order, ahead of anything the base page already put on pnPage, with comment2Label
			// first and addToDesignerCheckBox last.
			pnPage.Controls.SetChildIndex(this.addToDesignerCheckBox, 0);
			pnPage.Controls.SetChildIndex(this.welcomeLabel, 0);
			pnPage.Controls.SetChildIndex(this.descriptionLabel, 0);
			pnPage.Controls.SetChildIndex(this.commentLabel, 0);
			pnPage.Controls.SetChildIndex(this.finishLabel, 0);
			pnPage.Controls.SetChildIndex(this.comment2Label, 0);
			// 
			// cbAddToDesigner
			// 
			this.addToDesignerCheckBox.Location = new System.Drawing.Point(186, 200);
			this.addToDesignerCheckBox.Name = "cbAddToDesigner";
			this.addToDesignerCheckBox.Size = new System.Drawing.Size(206, 24);
			this.addToDesignerCheckBox.TabIndex = 5;
			this.addToDesignerCheckBox.Text = "Add this OraclePackage to designer";
			this.addToDesignerCheckBox.CheckedChanged += new System.EventHandler(cbAddToDesigner_CheckedChanged);
			// 
			// lbWelcome
			// 
			this.welcomeLabel.AutoSize = true;
			this.welcomeLabel.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.welcomeLabel.Location = new System.Drawing.Point(184, 24);
			this.welcomeLabel.Name = "lbWelcome";
			this.welcomeLabel.Size = new System.Drawing.Size(256, 18);
			this.welcomeLabel.TabIndex = 6;
			this.welcomeLabel.Text = "Wizard finished successfully ";
			// 
			// lbDescription
			// 
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Location = new System.Drawing.Point(184, 56);
			this.descriptionLabel.Name = "lbDescription";
			this.descriptionLabel.Size = new System.Drawing.Size(175, 13);
			this.descriptionLabel.TabIndex = 7;
			this.descriptionLabel.Text = "Choose OraclePackage placement.";
			// 
			// lbComment
			// 
			this.commentLabel.AutoSize = true;
			this.commentLabel.Location = new System.Drawing.Point(184, 136);
			this.commentLabel.Name = "lbComment";
			this.commentLabel.Size = new System.Drawing.Size(248, 13);
			this.commentLabel.TabIndex = 8;
			this.commentLabel.Text = "OraclePackage Wizard performed required actions.";
			// 
			// lbFinish
			// 
			this.finishLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.finishLabel.AutoSize = true;
			this.finishLabel.Location = new System.Drawing.Point(184, 288);
			this.finishLabel.Name = "lbFinish";
			this.finishLabel.Size = new System.Drawing.Size(164, 13);
			this.finishLabel.TabIndex = 9;
			this.finishLabel.Text = "Click \"Finish\" to close the wizard.";
			// 
			// lbComment2
			// 
			this.comment2Label.Location = new System.Drawing.Point(184, 152);
			this.comment2Label.Name = "lbComment2";
			this.comment2Label.Size = new System.Drawing.Size(288, 48);
			this.comment2Label.TabIndex = 10;
			this.comment2Label.Text = "Components on {0} were updated. Specify whether you want OraclePackage to be visi" +
				"ble in WinForms Designer.";
			// 
			// FinishPage
			// 

			Name = "FinishPage";
			pnPage.ResumeLayout(false);
			pnPage.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
		protected override bool OnActivate(bool forward)
		{
			// With no designer host, the description, second comment and check box are hidden,
			// leaving the headline, first comment and finish hint.
			if (((Devart.Common.Design.WizardBase.DesignWizard)Wizard).DesignerHost == null) 
			{
				descriptionLabel.Visible = false;
				comment2Label.Visible = false;
				addToDesignerCheckBox.Visible = false;
			}
			else 
			{
				// string.Format puts the document name in place of {0}, turning "Components on
				// {0}" into "Components on Form1" for a document named Form1. The result is
				// written back, so a later activation finds no placeholder and leaves the text as
				// it is.
				comment2Label.Text = string.Format(comment2Label.Text, ((Devart.Common.Design.WizardBase.DesignWizard)Wizard).DocumentName			);
			}

	
			// Cancel is switched off, and Next is relabelled Finish and focused, before the base
			// activation runs and its result is returned.
			Wizard.ButtonCancel.Enabled = false;

			Wizard.ButtonNext.Text = "Finish";
			Wizard.ButtonNext.Select();
			return base.OnActivate(forward);
		}

		/// <summary>
		/// The Wizard is cast to OracleWizard, so this page assumes it is hosted only by that
		/// wizard.
		/// </summary>
		private void cbAddToDesigner_CheckedChanged(object sender, System.EventArgs e)
		{
			((OracleWizard)Wizard).AddToDesigner(addToDesignerCheckBox.Checked);
		}
	}
}
