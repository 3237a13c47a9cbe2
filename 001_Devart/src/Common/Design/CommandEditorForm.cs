using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Devart.Data.Oracle.Design;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits a copy of a command, which OK copies back: the text tab holds its connection, type and
  /// text, the parameters tab its parameters. Preview runs the copy and shows its result sets.
  /// </summary>
  public class CommandEditorForm : ComponentEditorForm
  {
    private readonly TabControl tabs = new TabControl();
    private readonly TabPage tpText = new TabPage("Command Text");
    private readonly TabPage tpParameters = new TabPage("Parameters");
    private readonly Button btPreview = new Button();
    internal readonly OracleCommandTextFrame textFrame = new OracleCommandTextFrame();
    internal readonly OracleParametersFrame parametersFrame = new OracleParametersFrame();
    private DbCommand edited;

    public CommandEditorForm()
    {
      Text = "Command Editor";
      ClientSize = new Size(504, 345);
      btOK.Visible = btCancel.Visible = true;
      btOK.Location = new Point(336, 313);
      btCancel.Location = new Point(416, 313);
      tabs.SetBounds(4, 4, 496, 302);
      tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // The pages take the tab control's size before the frames fill them, so that the frames'
      // anchored controls keep their places.
      tabs.TabPages.AddRange(new TabPage[] { tpText, tpParameters });
      textFrame.Dock = DockStyle.Fill;
      parametersFrame.Dock = DockStyle.Fill;
      tpText.Controls.Add(textFrame);
      tpParameters.Controls.Add(parametersFrame);
      btPreview.Text = "Preview...";
      btPreview.SetBounds(8, 313, 90, 23);
      btPreview.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      btPreview.Click += delegate { Preview(); };
      Controls.AddRange(new Control[] { tabs, btPreview });
    }

    public void SelectTextTab()
    {
      tabs.SelectedTab = tpText;
    }

    public void SelectParametersTab()
    {
      tabs.SelectedTab = tpParameters;
    }

    protected override void Init()
    {
      DbCommand command = (DbCommand)Component;
      edited = (DbCommand)Activator.CreateInstance(command.GetType());
      Copy(command, edited);
      textFrame.SetCommand(edited, command.Site);
      parametersFrame.SetCommand(edited);
    }

    private static void Copy(DbCommand from, DbCommand to)
    {
      to.Connection = from.Connection;
      to.CommandType = from.CommandType;
      to.CommandText = from.CommandText;
      to.Parameters.Clear();
      foreach (ICloneable parameter in from.Parameters)
        to.Parameters.Add(parameter.Clone());
    }

    protected override bool AcceptChanges()
    {
      textFrame.ApplyCommand();
      Copy(edited, (DbCommand)Component);
      Modified = true;
      return base.AcceptChanges();
    }

    /// <summary>Runs the edited text with the edited parameters and shows the rows.</summary>
    public void Preview()
    {
      textFrame.ApplyCommand();
      try
      {
        if (edited.Connection == null)
          throw new InvalidOperationException("The command has no connection.");
        DbDataAdapter adapter = DbProviderFactories.GetFactory(edited.Connection).CreateDataAdapter();
        adapter.SelectCommand = edited;
        using (DataPreviewForm preview = new DataPreviewForm(adapter, Text, Component))
          preview.ShowPreview();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }

  /// <summary>Holds a command that is not on a designer, so that the command editor can edit it.</summary>
  public class CommandHolder : Component
  {
    public DbCommand Command { get; set; }
  }

  /// <summary>The command editor opened on the parameters of a command outside a designer.</summary>
  public class CommandEditorDialog : CommandEditorForm
  {
    public CommandEditorDialog(CommandHolder holder)
    {
      Component = holder.Command;
      SelectParametersTab();
    }
  }
}
