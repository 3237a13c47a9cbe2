/*
 * Sets up the fixed-size dialog for the dotConnect for Oracle Migration Wizard, reusing the Back,
 * Next and Cancel buttons inherited from WizardForm. Initialize places the three buttons in a row
 * near the bottom of a 488 by 357 client area, makes them visible and adds them to the form. It
 * then loads the window icon.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Devart.Common.Design.WizardBase;
using Devart;

namespace Devart.Data.Oracle.Wizards
{
	public class MigrWizardForm : WizardForm
	{
		private System.ComponentModel.IContainer components;

		public MigrWizardForm()
		{
			Initialize();
		}

		protected override void Dispose(bool Disposing)
		{
			if(Disposing && components != null)
				components.Dispose();

			base.Dispose(Disposing);
		}


		private void Initialize()
		{
			// Resources are looked up under MigrWizardForm's type, so the "$this.Icon" entry must
			// be among the resources built for this class.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MigrWizardForm));
			this.SuspendLayout();
			//
			// btBack
			//
			btBack.Location = new System.Drawing.Point(242, 328);
			btBack.Visible = true;
			// 
			// btNext
			// 
			btNext.Location = new System.Drawing.Point(321, 328);
			btNext.Visible = true;
			//
			// btCancel
			//
			btCancel.Location = new System.Drawing.Point(406, 328);
			btCancel.Visible = true;
			// 
			// MigrWizardForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 357);
			this.Controls.AddRange(new Control[] {
                                             btBack,
                                             btNext,
                                             btCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MigrWizardForm";
			this.Text = "dotConnect for Oracle Migration Wizard";
			this.ResumeLayout(false);
		}
	}
}
