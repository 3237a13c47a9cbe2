/*
 * Shows a modal chooser that adds an Oracle package component to a designer. It offers three
 * options: an existing typed package class from the project, a new typed package built by a
 * wizard, or the untyped base package. On load it walks the project's code model recursively and
 * lists the classes whose first base is OraclePackage. RunWizard shows the dialog and, after OK,
 * either creates the component through the designer host (building the solution first if the
 * chosen type can't be resolved) or launches the package wizard, and returns the new component or
 * null. Two quick clicks on the new-typed or untyped option confirm the dialog like OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Devart.Data.Oracle.Wizards;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
	internal class OraclePackageChooserForm : Form
	{
    private System.Windows.Forms.Label lbChooseTyped;
    private System.Windows.Forms.RadioButton rbExistingTyped;
    private System.Windows.Forms.Label lbName;
    private System.Windows.Forms.ComboBox cbPackageName;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.RadioButton rbNewTyped;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.RadioButton rbUntyped;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Button btOK;
    private System.Windows.Forms.Button btCancel;
    /// <summary>
    /// Shared by both click handlers: a second click counts as a double-click only when it lands on
    /// the same control as the last one.
    /// </summary>
    private object lastClickSender = null;
    private DateTime lastClickTime = DateTime.MinValue;
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Designer host, used in Load to reach the project's code model.
    /// </summary>
    private System.ComponentModel.Design.IDesignerHost dh;

    public OraclePackageChooserForm(System.ComponentModel.Design.IDesignerHost dh)
    {
      InitializeComponent();
      this.dh = dh;
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    // displays form and if user clicked OK, 
    // then creates and returns new component instance.
    public static IComponent RunWizard(System.ComponentModel.Design.IDesignerHost dh)
    {
      using OraclePackageChooserForm form = new OraclePackageChooserForm(dh);

      if (form.ShowDialog() == DialogResult.OK)
      {
        // Project item of the designed file; its DTE object is used below to build the solution
        // and to open the output window.
        EnvDTE.ProjectItem pi = (EnvDTE.ProjectItem)dh.GetService(typeof(EnvDTE.ProjectItem));

        if (form.rbUntyped.Checked)
          return dh.CreateComponent(typeof(Devart.Data.Oracle.OraclePackage));

        if (form.rbExistingTyped.Checked)
        {
          // While the list is empty this option is disabled and OK is off, so Load has already
          // selected index 0 here.
          string itemName = (string)form.cbPackageName.Items[form.cbPackageName.SelectedIndex];
          // Resolves the listed full name to a Type through the designer host; null means the type
          // is not available yet.
          Type itemType = dh.GetType(itemName);
          if (itemType == null)
          {
            // Perhaps the parent project needs to be compiled first.
            if (MessageBox.Show("Entire solution is about to be built. Do you wish to continue?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
              ((EnvDTE._Solution)((EnvDTE._DTE)pi.DTE).Solution).SolutionBuild.Build(true);
              // The build action failed
              if (((EnvDTE._Solution)((EnvDTE._DTE)pi.DTE).Solution).SolutionBuild.LastBuildInfo > 0)
              {
                // LastBuildInfo counts the projects that failed, so any value above zero stops
                // here and opens the output window with the build errors.
                MessageBox.Show("Cannot create component instance. Failed to build solution.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ((EnvDTE._DTE)pi.DTE).Windows.Item(EnvDTE.Constants.vsWindowKindOutput).Activate();
                return null;
              }
              // Try to get name of recently built item
              itemType = dh.GetType(itemName);
              // The build succeeded but the class name still does not resolve to a type.
              if (itemType == null)
              {
                MessageBox.Show("Cannot create component instance. Type " + itemName + " is not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
              }
            }
            else
            {
              return null;
            }
          }

          // A class can't be placed onto its own designer, so the type that is being designed is
          // refused.
          if (itemType.FullName == dh.RootComponentClassName)
          {
            MessageBox.Show("Unable to create component with the same name as a parent component's name.", 
              "dotConnect for Oracle Package Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return null;
          }

          return dh.CreateComponent(itemType);
        }

        // Reached only for the new-typed option.
        Devart.Common.Design.IIdeProjectItem component = IdeFactory.CreateProjectItem(dh);

        if (component == null)
        {
          MessageBox.Show("Unable to start wizard. No project selected.", 
            "dotConnect for Oracle Package Wizard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return null;
        }
        // Must run Package Wizard
        OraclePackWizardLauncherService.ActivatePackageWizard(dh, component.Project, "");
        // The wizard is only launched here; this method adds no component for this choice.
        return null;
      }

      return null;
    }

    // Adds names of OraclePackage subclasses to the combo box.
    private void ShowClassNames(EnvDTE.CodeElements elements)
    {
      // EnvDTE collections are 1-based, so the index runs from 1 to Count.
      for (int index = 1; index <= elements.Count; index++)
      {
        // The empty catch skips any element that fails to read, so the rest of the collection is
        // still scanned.
        try
        {
          EnvDTE.CodeElement ce = elements.Item(index);
          if (ce.Kind == EnvDTE.vsCMElement.vsCMElementClass)
          {
            EnvDTE.CodeClass c = (EnvDTE.CodeClass)ce;

            // Only the first base is compared, by its full name, so a class that derives from a
            // subclass of OraclePackage is not listed.
            if (c.Bases.Count > 0)
              if (c.Bases.Item(1).FullName == "Devart.Data.Oracle.OraclePackage")
                cbPackageName.Items.Add(c.FullName);
          }

          if (ce.Kind == EnvDTE.vsCMElement.vsCMElementNamespace)
          {
            EnvDTE.CodeNamespace cn = (EnvDTE.CodeNamespace)ce;
            // Namespaces are walked recursively, so classes at any namespace depth are found.
            ShowClassNames(cn.Members);
          }
        }
        catch
        {
        }
      }
    }  
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lbChooseTyped = new System.Windows.Forms.Label();
      this.rbExistingTyped = new System.Windows.Forms.RadioButton();
      this.lbName = new System.Windows.Forms.Label();
      this.cbPackageName = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.rbNewTyped = new System.Windows.Forms.RadioButton();
      this.label4 = new System.Windows.Forms.Label();
      this.rbUntyped = new System.Windows.Forms.RadioButton();
      this.label5 = new System.Windows.Forms.Label();
      this.btOK = new System.Windows.Forms.Button();
      this.btCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lbChooseTyped
      // 
      this.lbChooseTyped.AutoSize = true;
      this.lbChooseTyped.Location = new System.Drawing.Point(8, 8);
      this.lbChooseTyped.Name = "label1";
      this.lbChooseTyped.Size = new System.Drawing.Size(382, 13);
      this.lbChooseTyped.TabIndex = 0;
      this.lbChooseTyped.Text = "Choose a typed or untyped Oracle package component to add to the designer";
      // 
      // rbExistingTyped
      // 
      this.rbExistingTyped.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.rbExistingTyped.Location = new System.Drawing.Point(16, 32);
      this.rbExistingTyped.Name = "rbExistingTyped";
      this.rbExistingTyped.Size = new System.Drawing.Size(168, 24);
      this.rbExistingTyped.TabIndex = 1;
      this.rbExistingTyped.Text = "&Existing typed package";
      this.rbExistingTyped.CheckedChanged += new System.EventHandler(this.rbExistingTyped_CheckedChanged);
      // 
      // lbName
      // 
      this.lbName.AutoSize = true;
      this.lbName.Enabled = false;
      this.lbName.Location = new System.Drawing.Point(32, 60);
      this.lbName.Name = "lbName";
      this.lbName.Size = new System.Drawing.Size(38, 13);
      this.lbName.TabIndex = 2;
      this.lbName.Text = "N&ame:";
      // 
      // cbPackageName
      // 
      this.cbPackageName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbPackageName.Enabled = false;
      this.cbPackageName.Location = new System.Drawing.Point(80, 56);
      this.cbPackageName.Name = "cbPackageName";
      this.cbPackageName.Size = new System.Drawing.Size(272, 21);
      this.cbPackageName.TabIndex = 3;
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(32, 84);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(392, 32);
      this.label3.TabIndex = 4;
      this.label3.Text = "Creates an instance of typed Oracle package class that already exists in your pro" +
        "ject.";
      // 
      // rbNewTyped
      // 
      this.rbNewTyped.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.rbNewTyped.Location = new System.Drawing.Point(16, 120);
      this.rbNewTyped.Name = "rbNewTyped";
      this.rbNewTyped.Size = new System.Drawing.Size(144, 24);
      this.rbNewTyped.TabIndex = 5;
      this.rbNewTyped.Text = "&New typed package";
      this.rbNewTyped.Click += new System.EventHandler(this.rbNewTyped_Click);
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(32, 152);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(408, 32);
      this.label4.TabIndex = 6;
      this.label4.Text = "Launches typed Oracle package generation wizard to generate class and create it\'s " +
        "instance.";
      // 
      // rbUntyped
      // 
      this.rbUntyped.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.rbUntyped.Location = new System.Drawing.Point(16, 208);
      this.rbUntyped.Name = "rbUntyped";
      this.rbUntyped.Size = new System.Drawing.Size(136, 24);
      this.rbUntyped.TabIndex = 7;
      this.rbUntyped.Text = "&Untyped package";
      this.rbUntyped.Click += new System.EventHandler(this.rbUntyped_Click);
      // 
      // label5
      // 
      this.label5.Location = new System.Drawing.Point(32, 240);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(392, 32);
      this.label5.TabIndex = 8;
      this.label5.Text = "Creates an instance of an untyped Oracle package class of type Devart.Data.Oracle" +
        ".OraclePackage.";
      // 
      // btOK
      // 
      this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btOK.Location = new System.Drawing.Point(280, 288);
      this.btOK.Name = "btOK";
      this.btOK.Size = new System.Drawing.Size(75, 25);
      this.btOK.TabIndex = 9;
      this.btOK.Text = "OK";
      this.btOK.Click += new System.EventHandler(this.btOK_Click);
      // 
      // btCancel
      // 
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.Location = new System.Drawing.Point(360, 288);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(75, 25);
      this.btCancel.TabIndex = 10;
      this.btCancel.Text = "Cancel";
      // 
      // OraclePackageChooserForm
      // 
      this.AcceptButton = this.btOK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(450, 327);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.rbNewTyped);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.btOK);
      this.Controls.Add(this.lbName);
      this.Controls.Add(this.lbChooseTyped);
      this.Controls.Add(this.cbPackageName);
      this.Controls.Add(this.rbUntyped);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.rbExistingTyped);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "OraclePackageTollboxItemForm";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Add Oracle package";
      this.Load += new System.EventHandler(this.OraclePackageChooserForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private void OraclePackageChooserForm_Load(object sender, System.EventArgs e)
    {
      EnvDTE.ProjectItem pi = (EnvDTE.ProjectItem)dh.GetService(typeof(EnvDTE.ProjectItem));
      // Fills the list before the default option is chosen.
      ShowClassNames(pi.ContainingProject.CodeModel.CodeElements);
      if (cbPackageName.Items.Count > 0)
      {
        cbPackageName.SelectedIndex = 0;
        // Checking this raises CheckedChanged, which enables the name label and the list.
        rbExistingTyped.Checked = true;
      }
      else
      {
        // A DropDownList can't show free text, so the style switches to DropDown to display the
        // placeholder.
        cbPackageName.DropDownStyle = ComboBoxStyle.DropDown;
        cbPackageName.Text = "No typed packages in project";
        rbExistingTyped.Enabled = false;
        rbUntyped.Checked = true;
      }
    }

    private void rbExistingTyped_CheckedChanged(object sender, System.EventArgs e)
    {
      lbName.Enabled = rbExistingTyped.Checked;
      cbPackageName.Enabled = rbExistingTyped.Checked;
      // OK is disabled only when the existing-typed option is checked and the list is empty; for
      // example, Checked true with Count 0 gives false.
      btOK.Enabled = !rbExistingTyped.Checked || cbPackageName.Items.Count != 0;
    }

    private void btOK_Click(object sender, System.EventArgs e)
    {
    }

    private void rbNewTyped_DoubleClick(object sender, System.EventArgs e)
    {
      DialogResult = DialogResult.OK;
      Close();
    }

    private void rbUntyped_DoubleClick(object sender, System.EventArgs e)
    {
      DialogResult = DialogResult.OK;
      Close();
    }
    // Emulates DoubleClick, but works for non-button controls
    private void rbUntyped_Click(object sender, EventArgs e)
    {
      DateTime clickTime = DateTime.Now;
      // Example with a double-click time of 500 ms: clicks on this option at 0 and 300 ms pass the
      // check and close the dialog with OK. A click on the other option between them changes the
      // stored sender, so no double-click fires.
      if (sender == lastClickSender)
      {
        if ((clickTime - lastClickTime).TotalMilliseconds <= SystemInformation.DoubleClickTime)
          rbUntyped_DoubleClick(sender, e);
      }
      // Stored on every click, matched or not, so the next click is measured from this one.
      lastClickTime = clickTime;
      lastClickSender = sender;
    }
    // Emulates DoubleClick, but works for non-button controls
    private void rbNewTyped_Click(object sender, EventArgs e)
    {
      // Mirrors rbUntyped_Click and shares its stored sender and time.
      DateTime clickTime = DateTime.Now;
      if (sender == lastClickSender)
      {
        if ((clickTime - lastClickTime).TotalMilliseconds <= SystemInformation.DoubleClickTime)
          rbNewTyped_DoubleClick(sender, e);
      }
      lastClickTime = clickTime;
      lastClickSender = sender;
    }
  }
}
