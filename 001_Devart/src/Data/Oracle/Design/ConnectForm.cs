/*
 * Modal dialog that edits the login and address settings of the OracleConnection passed to the
 * constructor, then tries to open that connection. The constructor copies the connection's UserId,
 * Password, Server, Port, Sid and Direct values into the controls and saves its ConnectionString.
 * btnOk_Click writes the controls back onto the same object and opens it, closing the dialog with
 * OK on success. If the form closes with any other result, ConnectForm_Closed puts the saved
 * ConnectionString back, which undoes settings left by failed attempts. Toggling the Direct box
 * shows or hides the SID/port panel, relabels the server field and refills its drop-down.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;

using Devart.Common;
using Devart.Common.Design;
using Devart.Data;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;

namespace Devart.Data.Oracle.Design
{
  internal class ConnectForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label lbUsername;
    private System.Windows.Forms.Label lbPassword;
    private System.Windows.Forms.Label lbServer;
    private System.Windows.Forms.TextBox edUsername;
    private System.Windows.Forms.TextBox edPassword;
    private System.Windows.Forms.ComboBox edServer;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// The caller's own connection, which btnOk_Click changes in place instead of working on a
    /// copy.
    /// </summary>
    private OracleConnection FConnection = null;
    private Panel pDirect;
    private TextBox edSid;
    private NumericUpDown edPort;
    private Label lbSid;
    private Label lbPort;
    private CheckBox cbDirect;
    private Label lbDirect;
    /// <summary>
    /// Snapshot taken in the constructor before any edits; ConnectForm_Closed restores it unless
    /// the result is OK.
    /// </summary>
    private string ConnectionString;

    /// <summary>
    /// Decremented once per OracleException, so the third Oracle failure (3 to 2 to 1 to 0) closes
    /// the dialog with Cancel.
    /// </summary>
    private int ConnectAttempts = 3;

    public ConnectForm(OracleConnection oraConnection)
    {
        //
        // Required for Windows Form Designer support
        //
        
        InitializeComponent();
        
        ConnectionString = oraConnection.ConnectionString;
          
        FConnection = oraConnection;

        this.edUsername.Text = oraConnection.UserId;
        this.edPassword.Text = oraConnection.Password;
        this.edServer.Text = oraConnection.Server;
        this.edPort.Value = oraConnection.Port;
        this.edSid.Text = oraConnection.Sid;
        // Height is 170 + 30 + 60 = 260, the same as the designer's ClientSize, which fits the
        // Direct layout with the SID/port panel showing.
        int H = 170;

        this.cbDirect.Visible = true;
        H += 30;
        H += 60;
        this.ClientSize = new System.Drawing.Size(ClientSize.Width, H);
        // Set after sizing. The designer leaves the box checked, so a true value raises no
        // CheckedChanged, while false fires cbDirect_CheckedChanged, which shrinks the form to 200
        // and loads the server list.
        this.cbDirect.Checked = oraConnection.Direct;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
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
      this.edPassword = new System.Windows.Forms.TextBox();
      this.edServer = new System.Windows.Forms.ComboBox();
      this.lbServer = new System.Windows.Forms.Label();
      this.lbUsername = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.lbDirect = new System.Windows.Forms.Label();
      this.cbDirect = new System.Windows.Forms.CheckBox();
      this.pDirect = new System.Windows.Forms.Panel();
      this.edPort = new System.Windows.Forms.NumericUpDown();
      this.edSid = new System.Windows.Forms.TextBox();
      this.lbSid = new System.Windows.Forms.Label();
      this.lbPort = new System.Windows.Forms.Label();
      this.edUsername = new System.Windows.Forms.TextBox();
      this.lbPassword = new System.Windows.Forms.Label();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOk = new System.Windows.Forms.Button();
      this.panel1.SuspendLayout();
      this.pDirect.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.edPort)).BeginInit();
      this.SuspendLayout();
      // 
      // edPassword
      // 
      this.edPassword.Location = new System.Drawing.Point(90, 50);
      this.edPassword.Name = "edPassword";
      this.edPassword.PasswordChar = '*';
      this.edPassword.Size = new System.Drawing.Size(130, 20);
      this.edPassword.TabIndex = 1;
      this.edPassword.Text = "";
      // 
      // edServer
      // 
      this.edServer.Location = new System.Drawing.Point(90, 80);
      this.edServer.Name = "edServer";
      this.edServer.Size = new System.Drawing.Size(130, 21);
      this.edServer.TabIndex = 2;
      // 
      // lbServer
      // 
      this.lbServer.Location = new System.Drawing.Point(12, 80);
      this.lbServer.Name = "lbServer";
      this.lbServer.TabIndex = 2;
      this.lbServer.Text = "Server";
      this.lbServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lbUsername
      // 
      this.lbUsername.Location = new System.Drawing.Point(12, 20);
      this.lbUsername.Name = "lbUsername";
      this.lbUsername.TabIndex = 0;
      this.lbUsername.Text = "Username";
      this.lbUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // panel1
      // 
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.lbDirect);
      this.panel1.Controls.Add(this.cbDirect);
      this.panel1.Controls.Add(this.pDirect);
      this.panel1.Controls.Add(this.edUsername);
      this.panel1.Controls.Add(this.edServer);
      this.panel1.Controls.Add(this.edPassword);
      this.panel1.Controls.Add(this.lbServer);
      this.panel1.Controls.Add(this.lbPassword);
      this.panel1.Controls.Add(this.lbUsername);
      this.panel1.Location = new System.Drawing.Point(14, 10);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(240, 206);
      this.panel1.TabIndex = 0;
      // 
      // lbDirect
      // 
      this.lbDirect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lbDirect.Location = new System.Drawing.Point(12, 170);
      this.lbDirect.Name = "lbDirect";
      this.lbDirect.Size = new System.Drawing.Size(66, 23);
      this.lbDirect.TabIndex = 6;
      this.lbDirect.Text = "Direct";
      this.lbDirect.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // cbDirect
      // 
      this.cbDirect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cbDirect.Checked = true;
      this.cbDirect.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cbDirect.Location = new System.Drawing.Point(90, 170);
      this.cbDirect.Name = "cbDirect";
      this.cbDirect.Size = new System.Drawing.Size(23, 24);
      this.cbDirect.TabIndex = 5;
      this.cbDirect.CheckedChanged += new System.EventHandler(this.cbDirect_CheckedChanged);
      // 
      // pDirect
      // 
      this.pDirect.Controls.Add(this.edPort);
      this.pDirect.Controls.Add(this.edSid);
      this.pDirect.Controls.Add(this.lbSid);
      this.pDirect.Controls.Add(this.lbPort);
      this.pDirect.Location = new System.Drawing.Point(0, 110);
      this.pDirect.Name = "pDirect";
      this.pDirect.Size = new System.Drawing.Size(240, 56);
      this.pDirect.TabIndex = 3;
      // 
      // edPort
      // 
      this.edPort.Location = new System.Drawing.Point(90, 30);
      this.edPort.Maximum = new System.Decimal(new int[] {
                                                           65535,
                                                           0,
                                                           0,
                                                           0});
      this.edPort.Name = "edPort";
      this.edPort.Size = new System.Drawing.Size(130, 20);
      this.edPort.TabIndex = 4;
      this.edPort.Value = new System.Decimal(new int[] {
                                                         1521,
                                                         0,
                                                         0,
                                                         0});
      // 
      // edSid
      // 
      this.edSid.Location = new System.Drawing.Point(90, 0);
      this.edSid.Name = "edSid";
      this.edSid.Size = new System.Drawing.Size(130, 20);
      this.edSid.TabIndex = 3;
      this.edSid.Text = "";
      // 
      // lbSid
      // 
      this.lbSid.Location = new System.Drawing.Point(12, 0);
      this.lbSid.Name = "lbSid";
      this.lbSid.Size = new System.Drawing.Size(91, 23);
      this.lbSid.TabIndex = 9;
      this.lbSid.Text = "SID";
      this.lbSid.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lbPort
      // 
      this.lbPort.Location = new System.Drawing.Point(12, 30);
      this.lbPort.Name = "lbPort";
      this.lbPort.Size = new System.Drawing.Size(86, 23);
      this.lbPort.TabIndex = 7;
      this.lbPort.Text = "Port";
      this.lbPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // edUsername
      // 
      this.edUsername.Location = new System.Drawing.Point(90, 20);
      this.edUsername.Name = "edUsername";
      this.edUsername.Size = new System.Drawing.Size(130, 20);
      this.edUsername.TabIndex = 0;
      this.edUsername.Text = "";
      // 
      // lbPassword
      // 
      this.lbPassword.Location = new System.Drawing.Point(12, 50);
      this.lbPassword.Name = "lbPassword";
      this.lbPassword.TabIndex = 1;
      this.lbPassword.Text = "Password";
      this.lbPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(142, 228);
      this.btnCancel.Name = "btCancel";
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Cancel";
      // 
      // btnOk
      // 
      this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btnOk.Location = new System.Drawing.Point(56, 228);
      this.btnOk.Name = "btConnect";
      this.btnOk.TabIndex = 1;
      this.btnOk.Text = "Connect";
      this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
      // 
      // ConnectForm
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(264, 260);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOk);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ConnectForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Connect";
      this.Closed += new System.EventHandler(this.ConnectForm_Closed);
      this.panel1.ResumeLayout(false);
      this.pDirect.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.edPort)).EndInit();
      this.ResumeLayout(false);
      
    }
    #endregion

    private void btnOk_Click(object sender, System.EventArgs e)
    {
        // Closes any open session first so that the Open below runs with the new settings.
        FConnection.Close();

        FConnection.Direct = cbDirect.Checked;
        FConnection.UserId = edUsername.Text;
        FConnection.Password = edPassword.Text;
        FConnection.Server = edServer.Text;
        FConnection.Port = (int)edPort.Value;
        FConnection.Sid = edSid.Text;
        
        try 
        {
            Cursor.Current = SqlCursors.WaitCursor;
            this.FConnection.Open();
            Cursor.Current = Cursors.Default;
            // Assigning DialogResult on a modal form closes it once this handler returns.
            DialogResult = DialogResult.OK;
        } 
        catch (System.InvalidOperationException a) 
        {
            // Errors of this kind only show a message and do not count against ConnectAttempts.
            Cursor.Current = Cursors.Default;
            MessageBox.Show(a.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (OracleException ex)
        {
            Cursor.Current = Cursors.Default;

            ConnectAttempts--;
            // The Cancel result takes effect after the message box below is dismissed, and then
            // ConnectForm_Closed restores the saved string.
            if (ConnectAttempts == 0)
                DialogResult = DialogResult.Cancel;

            switch (ex.Code)
            {
                case 1005: // ORA-01005 Invalid password.  Login denied
                {
                    this.ActiveControl = edPassword;
                    break;
                } 
                case 1017: // ORA-01017 Invalid username/password; logon denied
                {
                    // For a bad username or password, focus stays on the username box if it is
                    // already there and otherwise moves to the password box.
                    if (this.ActiveControl != this.edUsername)
                    {
                        this.ActiveControl = edPassword;
                    }
                    break;
                } 
                // Name-resolution and destination errors move focus to the server field.
                case 12154: // ORA-12154 TNS could not be resolved.
                case 12203: //ORA-12203 TNS.Unable to connect to destination
                                
                    this.ActiveControl = this.edServer;
                    break;
            }
            MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ConnectForm_Closed(object sender, System.EventArgs e)
    {
        if (DialogResult != DialogResult.OK)
            FConnection.ConnectionString = ConnectionString;
    }

    private void cbDirect_CheckedChanged(object sender, EventArgs e)
    {
      // 200 fits the layout without the SID/port panel; Direct mode adds 60 to reach 260.
      int height = 200;   

      pDirect.Visible = cbDirect.Checked;

      if (cbDirect.Checked) 
      {
          lbServer.Text = "Host";
          // In Direct mode the host is typed in, so the drop-down is left empty.
          edServer.Items.Clear();
          height += 60;
      } 
      else 
      {
          lbServer.Text = "Server";
          edServer.Items.Clear();
          try
          {
            // Any failure while listing servers leaves the drop-down empty and raises no error.
            string[] servers = FConnection == null
              ? OracleConnection.GetServerList(string.Empty) : OracleConnection.GetServerList(FConnection.Home);
            for (int i = 0; i < servers.Length; i++)
              edServer.Items.Add(servers[i]);
          }
          catch
          {
              edServer.Items.Clear();
          }
      }

      ClientSize = new System.Drawing.Size(ClientSize.Width, height);
    }
  }
}
