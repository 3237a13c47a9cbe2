/*
 * Asks the user whether to download a product, unless a per-user "do not show" flag is set or a
 * given product key exists under HKEY_LOCAL_MACHINE. The constructor splits the registry name it
 * receives at its last backslash into a key path and a value name under HKEY_CURRENT_USER. The
 * Load handler reads the flag from there and closes the form at once if the dialog should be
 * skipped. FormClosed always writes the check box state back. Download opens the URL, and Help
 * opens a help topic through the host's "Help" object.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;

namespace Devart.Common.Design
{
	public class DownloadDialog : System.Windows.Forms.Form
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Button btHelp;
		string link;
		string regKeyName = "";
		string regKeyValue = "";
		string hrefURL = "";
		string helpFileUrl;
		EnvDTE._DTE hostObject; 
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lbMessage;
		private System.Windows.Forms.Button btYes;
		private System.Windows.Forms.Button btNo;
		private System.Windows.Forms.CheckBox cbDontShow;
		
		public DownloadDialog(string url, string prodName, string version, string regKeyName, string productRegKey, string helpFileURL, EnvDTE._DTE hostObject)
		{
			InitializeComponent();

			if (url == null || url == String.Empty)
			{
				throw new ArgumentNullException("url");
			}
			
			if (regKeyName == null || regKeyName == String.Empty)
			{
				throw new ArgumentNullException("regKeyName");
			}
			
			hrefURL = url;
			// This key path is what the Load handler tests with RegistryKeyExists.
			link = productRegKey;
			helpFileUrl = helpFileURL;
			this.hostObject = hostObject;
			
			// Replaces the text loaded from resources. The {0} placeholders are filled with
			// prodName further down.
			lbMessage.Text = "Would you like to download {0} now?\r\n\r\n{0} is a powerful add-in designed to simplify the\r\ndatabase application development and administration process.\r\n\r\nYou can also quickly download the Trial Edition of {0} using\r\nthe button below.";
			Size = new Size(Size.Width, Size.Height - 35);			
			

			if (regKeyName.LastIndexOf("\\") != -1)
			{
				// The field names are swapped relative to their roles: for "A\B\C", regKeyValue
				// becomes the key path "A\B" and this.regKeyName becomes the value name "C".
				// Without a backslash the whole string is the path, and the value name stays ""
				// (the key's default value).
				regKeyValue = regKeyName.Remove(regKeyName.LastIndexOf("\\"), regKeyName.Length - regKeyName.LastIndexOf("\\"));
				this.regKeyName = regKeyName.Substring(regKeyName.LastIndexOf("\\") + 1);
			}
			else
				regKeyValue = regKeyName;
			
			lbMessage.Text = String.Format(lbMessage.Text, prodName);
			
			this.Text = String.Format(this.Text, prodName, version);
			
			this.FormClosed += new FormClosedEventHandler(form_FormClosed);
		}
		
		public bool ReadDontShowFlag()
		{
			// On first use the key is created with the flag stored as 0, so the dialog is shown.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(regKeyValue);
			if (registryKey == null)
			{
				registryKey = Registry.CurrentUser.CreateSubKey(regKeyValue);
				registryKey.SetValue(regKeyName, 0);
				registryKey.Close();
				return false;
			}
				
			// Any nonzero stored number reads as true. A missing value comes back as null, which
			// converts to false.
			bool result = Convert.ToBoolean(registryKey.GetValue(regKeyName));
			registryKey.Close();
			return result;
		}
		
		public static bool ReadDontShowFlagFor(string regKeyName)
		{
			if (regKeyName == null || regKeyName == String.Empty)
			{
				throw new ArgumentNullException("regKeyName");
			}
			
			string regKeyValue = "";
			
			if (regKeyName.LastIndexOf("\\") != -1)
			{
				// Here the local names are the other way round from the instance fields:
				// regKeyName ends as the path and regKeyValue as the value name. Without a
				// backslash, the value name stays "".
				regKeyValue = regKeyName.Substring(regKeyName.LastIndexOf("\\") + 1);
				regKeyName = regKeyName.Remove(regKeyName.LastIndexOf("\\"), regKeyName.Length - regKeyName.LastIndexOf("\\"));
			}
			
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(regKeyName);
			if (registryKey == null)
			{
				registryKey = Registry.CurrentUser.CreateSubKey(regKeyName);
				registryKey.SetValue(regKeyValue, 0);
				registryKey.Close();
				return false;
			}
				
			bool result = Convert.ToBoolean(registryKey.GetValue(regKeyValue));
			registryKey.Close();
			return result;
		}

		public static bool RegistryKeyExists(string productRegKey)
		{
			// Null or empty means no product key to check, so the dialog is not suppressed on that
			// ground.
			if (productRegKey == null || productRegKey == String.Empty)
			{
				return false;
			}

			RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(productRegKey);
			if (registryKey == null)
			{
				return false;
			}

			return true;
		}
		
		private void SetRegValueProperty(bool value)
		{
			// Opened writable so SetValue can succeed. The key is created if it does not exist
			// yet.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(regKeyValue, true);
			if (registryKey == null)
			{
				registryKey = Registry.CurrentUser.CreateSubKey(regKeyValue);
			}
			
			// Stored as 1 or 0, which ReadDontShowFlag turns back into a bool.
			registryKey.SetValue(regKeyName, Convert.ToInt32(value));
			registryKey.Close();
		}

		private void DownloadDialog_Load(object sender, System.EventArgs e)
		{
			this.cbDontShow.Checked = ReadDontShowFlag();
			
			// Calling Close from Load dismisses the form before the user interacts with it.
			// FormClosed still runs and rewrites the flag just read.
			if (cbDontShow.Checked || RegistryKeyExists(link))
			{
				Close();
			}
		}

		private void btNo_Click(object sender, System.EventArgs e)
		{
			// Overrides the Cancel result assigned to this button in the designer, so callers see
			// No.
			DialogResult = DialogResult.No;
			Close();
		}

		private void btYes_Click(object sender, System.EventArgs e)
		{
			// Starts the URL with its default handler, and the dialog reports Yes.
			System.Diagnostics.Process.Start(hrefURL);
			DialogResult = DialogResult.Yes;
			Close();
		}

		private void form_FormClosed(Object sender, FormClosedEventArgs e)
		{
			// Runs on every close, including the automatic close from Load and the window's own
			// close button.
			SetRegValueProperty(cbDontShow.Checked);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadDialog));
			this.lbMessage = new System.Windows.Forms.Label();
			this.btYes = new System.Windows.Forms.Button();
			this.btNo = new System.Windows.Forms.Button();
			this.cbDontShow = new System.Windows.Forms.CheckBox();
			this.btHelp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbMessage
			// 
			this.lbMessage.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lbMessage.Location = new System.Drawing.Point(9, 19);
			this.lbMessage.Name = "lbMessage";
			this.lbMessage.Size = new System.Drawing.Size(557, 137);
			this.lbMessage.TabIndex = 0;
			this.lbMessage.Text = resources.GetString("lbMessage.Text");
			// 
			// btYes
			// 
			this.btYes.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btYes.Location = new System.Drawing.Point(161, 188);
			this.btYes.Name = "btYes";
			this.btYes.Size = new System.Drawing.Size(75, 23);
			this.btYes.TabIndex = 1;
			this.btYes.Text = "&Download";
			this.btYes.Click += new System.EventHandler(this.btYes_Click);
			// 
			// btNo
			// 
			this.btNo.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btNo.Location = new System.Drawing.Point(241, 188);
			this.btNo.Name = "btNo";
			this.btNo.Size = new System.Drawing.Size(75, 23);
			this.btNo.TabIndex = 2;
			this.btNo.Text = "&Cancel";
			this.btNo.Click += new System.EventHandler(this.btNo_Click);
			// 
			// cbDontShow
			// 
			this.cbDontShow.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.cbDontShow.Location = new System.Drawing.Point(12, 161);
			this.cbDontShow.Name = "cbDontShow";
			this.cbDontShow.Size = new System.Drawing.Size(192, 17);
			this.cbDontShow.TabIndex = 4;
			this.cbDontShow.Text = "Do not show this dialog any more";
			// 
			// btHelp
			// 
			this.btHelp.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btHelp.Location = new System.Drawing.Point(321, 188);
			this.btHelp.Name = "btHelp";
			this.btHelp.Size = new System.Drawing.Size(75, 23);
			this.btHelp.TabIndex = 3;
			this.btHelp.Text = "&Help";
			this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
			// 
			// DownloadDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(410, 224);
			this.Controls.Add(this.btHelp);
			this.Controls.Add(this.cbDontShow);
			this.Controls.Add(this.btNo);
			this.Controls.Add(this.btYes);
			this.Controls.Add(this.lbMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "DownloadDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Download {0}?";
			this.Load += new System.EventHandler(this.DownloadDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void btHelp_Click(object sender, System.EventArgs e)
		{
			// Help does nothing without both a help URL and a host object, or if the host's "Help"
			// object is not an IHelp.
			if (helpFileUrl != null && helpFileUrl != String.Empty && hostObject != null)
			{
				Microsoft.VisualStudio.Help.Interop.IHelp helpObject = hostObject.GetObject("Help") as Microsoft.VisualStudio.Help.Interop.IHelp;
				if (helpObject != null)
				{
					helpObject.DisplayTopicFromURL(helpFileUrl);
				}
			}
		}
	}
}
