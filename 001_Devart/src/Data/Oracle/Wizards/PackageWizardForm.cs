/*
 * Sets up the fixed-size dialog for the dotConnect for Oracle Package Wizard, reusing the Back,
 * Next and Cancel buttons inherited from WizardForm. Initialize places the three buttons in a row
 * near the bottom of a 490 by 359 client area, makes them visible and adds them to the form. It
 * then loads the window icon.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Devart.Common.Design.WizardBase;
using Devart;

namespace Devart.Data.Oracle.Wizards
{
	public class PackageWizardForm : WizardForm
	{
		private System.ComponentModel.IContainer components;

		public PackageWizardForm()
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
			// Resources are looked up under PackageWizardForm's type, so the "$this.Icon" entry
			// must be among the resources built for this class.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PackageWizardForm));
			this.SuspendLayout();
			//
			// btBack
			//
			btBack.Location = new System.Drawing.Point(244, 330);
			btBack.Visible = true;
			// 
			// btNext
			// 
			btNext.Location = new System.Drawing.Point(323, 330);
			btNext.Visible = true;
			//
			// btCancel
			//
			btCancel.Location = new System.Drawing.Point(408, 330);
			btCancel.Visible = true;
			// 
			// PackageWizardForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 359);
			this.Controls.AddRange(new Control[] {
                                             btBack,
                                             btNext,
                                             btCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PackageWizardForm";
			this.Text = "dotConnect for Oracle Package Wizard";
			this.ResumeLayout(false);
		}
	}
}
