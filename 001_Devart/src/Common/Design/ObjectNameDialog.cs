/*
 * Modal rename dialog: the caller gives the object type and context for the caption and header
 * text, then sets the original and starting names and reads ObjectName back after OK. The OK
 * button stays disabled while the typed name matches the original.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Devart.Common.Design
{
	internal class ObjectNameDialog : Form
	{
		private System.Windows.Forms.Label lbBottomBorder;
		private System.Windows.Forms.Panel pnHeader;
		protected System.Windows.Forms.Button OkButton;
		protected System.Windows.Forms.Button CancelBtn;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.Label lbSubheader;
		private System.Windows.Forms.Label lbTopBorder;
		private System.Windows.Forms.Label lbNewName;
		private string checkName;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Text and lbSubheader.Text hold "{0}" templates assigned in InitializeComponent, so they
		/// must be built before these Format calls fill them in.
		/// </summary>
		public ObjectNameDialog(string type, string caption)
		{
			InitializeComponent();
			Text = String.Format(Text, type);
			lbSubheader.Text = String.Format(lbSubheader.Text, caption);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
      this.lbBottomBorder = new System.Windows.Forms.Label();
      this.pnHeader = new System.Windows.Forms.Panel();
      this.lbSubheader = new System.Windows.Forms.Label();
      this.lbTopBorder = new System.Windows.Forms.Label();
      this.OkButton = new System.Windows.Forms.Button();
      this.CancelBtn = new System.Windows.Forms.Button();
      this.lbNewName = new System.Windows.Forms.Label();
      this.tbName = new System.Windows.Forms.TextBox();
      this.pnHeader.SuspendLayout();
      this.SuspendLayout();
      // 
      // lbBottomBorder
      // 
      this.lbBottomBorder.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.lbBottomBorder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lbBottomBorder.Location = new System.Drawing.Point(0, 135);
      this.lbBottomBorder.Name = "lbBottomBorder";
      this.lbBottomBorder.Size = new System.Drawing.Size(324, 2);
      this.lbBottomBorder.TabIndex = 0;
      // 
      // pnHeader
      // 
      this.pnHeader.BackColor = System.Drawing.Color.White;
      this.pnHeader.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.lbSubheader,
                                                                                       this.lbTopBorder});
      this.pnHeader.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnHeader.Name = "pnHeader";
      this.pnHeader.Size = new System.Drawing.Size(319, 59);
      this.pnHeader.TabIndex = 1;
      // 
      // lbSubheader
      // 
      this.lbSubheader.Location = new System.Drawing.Point(10, 9);
      this.lbSubheader.Name = "lbSubheader";
      this.lbSubheader.Size = new System.Drawing.Size(306, 42);
      this.lbSubheader.TabIndex = 2;
      this.lbSubheader.Text = "This dialog allows you to change name of selected object. This name must be uniqu" +
        "e in the context of \"{0}\".";
      // 
      // lbTopBorder
      // 
      this.lbTopBorder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lbTopBorder.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.lbTopBorder.Location = new System.Drawing.Point(0, 57);
      this.lbTopBorder.Name = "lbTopBorder";
      this.lbTopBorder.Size = new System.Drawing.Size(319, 2);
      this.lbTopBorder.TabIndex = 1;
      // 
      // OkButton
      // 
      this.OkButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.OkButton.Location = new System.Drawing.Point(148, 148);
      this.OkButton.Name = "btOK";
      this.OkButton.TabIndex = 1;
      this.OkButton.Text = "OK";
      // 
      // CancelBtn
      // 
      this.CancelBtn.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.CancelBtn.Location = new System.Drawing.Point(232, 148);
      this.CancelBtn.Name = "btCancel";
      this.CancelBtn.TabIndex = 2;
      this.CancelBtn.Text = "Cancel";
      // 
      // lbNewName
      // 
      this.lbNewName.AutoSize = true;
      this.lbNewName.Location = new System.Drawing.Point(16, 72);
      this.lbNewName.Name = "lbNewName";
      this.lbNewName.Size = new System.Drawing.Size(58, 13);
      this.lbNewName.TabIndex = 7;
      this.lbNewName.Text = "New name";
      // 
      // tbName
      // 
      this.tbName.Location = new System.Drawing.Point(16, 96);
      this.tbName.Name = "tbName";
      this.tbName.Size = new System.Drawing.Size(288, 20);
      this.tbName.TabIndex = 0;
      this.tbName.Text = "";
      this.tbName.TextChanged += new System.EventHandler(this.tbName_TextChanged);
      // 
      // ObjectNameForm
      // 
      this.AcceptButton = this.OkButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.CancelBtn;
      this.ClientSize = new System.Drawing.Size(319, 180);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                  this.tbName,
                                                                                  this.lbNewName,
                                                                                  this.OkButton,
                                                                                  this.CancelBtn,
                                                                                  this.pnHeader,
                                                                                  this.lbBottomBorder});
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ObjectNameForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Select name for {0}";
      this.pnHeader.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    public string ObjectName 
		{
			get
			{
				return tbName.Text;
			}
			set
			{
				tbName.Text = value;
			}
		}

		public string OriginalName
		{
			set
			{
				checkName = value;
			}
		}

    /// <summary>
    /// Setting ObjectName runs this handler, so set OriginalName first or the check compares
    /// against null. Setting the same text again raises no event.
    /// </summary>
    private void tbName_TextChanged(object sender, System.EventArgs e)
    {
      OkButton.Enabled = checkName != tbName.Text;
    }

	}
}
