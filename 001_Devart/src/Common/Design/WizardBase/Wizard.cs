using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Common.Design.WizardBase
{
  /// <summary>
  /// Runs pages one after another in a wizard form. Next asks the current page to deactivate and
  /// the next one to activate (a page that refuses to activate is passed over); Next on the last
  /// page finishes the wizard through OnFinish.
  /// </summary>
  public class Wizard
  {
    protected readonly ArrayList pages = new ArrayList();
    private WizardForm form;
    private int current = -1;

    public Button ButtonNext { get { return form.btNext; } }
    public Button ButtonCancel { get { return form.btCancel; } }
    public WizardPage CurrentPage { get { return current < 0 ? null : (WizardPage)pages[current]; } }

    protected virtual WizardForm CreateForm()
    {
      return new WizardForm();
    }

    /// <summary>Opens the form on the first page that activates and shows it modally.</summary>
    public DialogResult ShowWizard()
    {
      Open();
      return form.ShowDialog();
    }

    /// <summary>Makes the form and activates the first page, without showing the form.</summary>
    public WizardForm Open()
    {
      form = CreateForm();
      form.btNext.Click += delegate { Next(); };
      form.btBack.Click += delegate { Back(); };
      foreach (WizardPage page in pages)
      {
        page.Visible = false;
        page.Dock = DockStyle.Fill;
        form.pnPages.Controls.Add(page);
      }
      GoTo(0, true);
      return form;
    }

    public void ShowErrorMessage(string message)
    {
      MessageBox.Show(form, message, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>Runs when Next is pressed on the last page; false keeps the wizard open.</summary>
    protected virtual bool OnFinish()
    {
      return true;
    }

    public void Next()
    {
      if (CurrentPage != null && !CurrentPage.Deactivate(true))
        return;
      if (current == pages.Count - 1 || pages.Count == 0)
      {
        if (OnFinish())
        {
          form.DialogResult = DialogResult.OK;
          form.Close();
        }
        return;
      }
      GoTo(current + 1, true);
    }

    public void Back()
    {
      if (current <= 0 || !CurrentPage.Deactivate(false))
        return;
      GoTo(current - 1, false);
    }

    private void GoTo(int index, bool forward)
    {
      for (int i = index; i >= 0 && i < pages.Count; i += forward ? 1 : -1)
      {
        WizardPage page = (WizardPage)pages[i];
        form.btNext.Text = i == pages.Count - 1 ? "Finish" : "Next >";
        form.btNext.Enabled = true;
        form.btBack.Enabled = i > 0;
        if (!page.Activate(forward))
          continue;
        if (CurrentPage != null)
          CurrentPage.Visible = false;
        current = i;
        page.Visible = true;
        return;
      }
    }
  }

  /// <summary>A wizard that works on a designer: the host, the project and the document being designed.</summary>
  public class DesignWizard : Wizard
  {
    public IDesignerHost DesignerHost { get; set; }
    public IIdeProject Project { get; set; }
    public string DocumentName { get; set; }

    public DialogResult ShowWizard(IDesignerHost designerHost, IIdeProject project, string documentName)
    {
      DesignerHost = designerHost;
      Project = project;
      DocumentName = documentName;
      return ShowWizard();
    }
  }

  /// <summary>The window of a wizard: the page area and the Back, Next and Cancel buttons.</summary>
  public class WizardForm : Form
  {
    protected internal Button btBack = new Button();
    protected internal Button btNext = new Button();
    protected internal Button btCancel = new Button();
    protected internal Panel pnPages = new Panel();

    public WizardForm()
    {
      ClientSize = new Size(490, 359);
      btBack.Text = "< Back";
      btBack.SetBounds(244, 330, 75, 23);
      btNext.Text = "Next >";
      btNext.SetBounds(323, 330, 75, 23);
      btCancel.Text = "Cancel";
      btCancel.SetBounds(408, 330, 75, 23);
      btCancel.DialogResult = DialogResult.Cancel;
      pnPages.SetBounds(0, 0, 490, 322);
      CancelButton = btCancel;
      MaximizeBox = MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Controls.AddRange(new Control[] { pnPages, btBack, btNext, btCancel });
    }
  }

  /// <summary>A page of a wizard; the wizard calls OnActivate when the page is entered and OnDeactivate when it is left.</summary>
  public class WizardPage : UserControl
  {
    protected WizardPage(Wizard wizard)
    {
      Wizard = wizard;
      Size = new Size(490, 322);
    }

    public Wizard Wizard { get; private set; }

    /// <summary>False keeps the wizard from entering the page.</summary>
    protected virtual bool OnActivate(bool forward)
    {
      return true;
    }

    /// <summary>False keeps the wizard on the page.</summary>
    protected virtual bool OnDeactivate(bool forward)
    {
      return true;
    }

    internal bool Activate(bool forward)
    {
      return OnActivate(forward);
    }

    internal bool Deactivate(bool forward)
    {
      return OnDeactivate(forward);
    }
  }

  /// <summary>A page with a white header (title and subtitle) over the page area.</summary>
  public class InteriorPage : WizardPage
  {
    protected Panel pnHeader = new Panel();
    protected Panel pnPage = new Panel();
    protected Label lbHeaderTitle = new Label();
    protected Label lbHeaderSubtitle = new Label();

    public InteriorPage(Wizard wizard) : base(wizard)
    {
      pnHeader.SetBounds(0, 0, 490, 58);
      pnHeader.BackColor = Color.White;
      lbHeaderTitle.SetBounds(16, 8, 380, 16);
      lbHeaderTitle.Font = new Font(Font, FontStyle.Bold);
      lbHeaderSubtitle.SetBounds(32, 26, 360, 30);
      pnHeader.Controls.AddRange(new Control[] { lbHeaderTitle, lbHeaderSubtitle });
      pnPage.SetBounds(0, 60, 490, 262);
      Controls.AddRange(new Control[] { pnPage, pnHeader });
    }
  }

  /// <summary>The first or last page of a wizard: the page area alone.</summary>
  public class StartEndPage : WizardPage
  {
    protected Panel pnPage = new Panel();

    public StartEndPage(Wizard wizard) : base(wizard)
    {
      pnPage.Dock = DockStyle.Fill;
      Controls.Add(pnPage);
    }
  }
}
