/*
 * Provides a base dialog for editing a script component at design time: a toolbar runs the script,
 * loads it from a file or saves it to one, and a text view holds its text. SetComponent keeps the
 * passed component as the original and copies it into WorkingScript, a separate copy that
 * subclasses create through CreateScript. All edits and runs act on that copy, and only
 * AcceptChanges writes it back onto the original. Text moves from the view into WorkingScript when
 * the view loses focus and before each run.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace Devart.Common.Design
{
  internal abstract class ScriptEditorForm : ComponentEditorForm
  {
    private ToolBar toolBar;
    private OpenFileDialog openFileDialog;
    private SaveFileDialog saveFileDialog;
    private System.Windows.Forms.ToolBarButton tbAdd;
    private System.Windows.Forms.ToolBarButton tbLoad;
    private System.Windows.Forms.ToolBarButton tbSave;
    protected System.Windows.Forms.Control ScriptEditor;
    private ImageList imageList;
    private IContainer components;
    /// <summary>
    /// Copy that the dialog edits and runs. It is set from CreateScript in the constructor, so it
    /// stays null unless a subclass overrides CreateScript.
    /// </summary>
    protected DbScript WorkingScript;
    /// <summary>
    /// Component passed to SetComponent; only AcceptChanges writes to it.
    /// </summary>
    private DbScript origScript;
    /// <summary>
    /// Site of the original component, used as the service provider when the text view is built.
    /// </summary>
    private object site;

    protected abstract ConnectionHelperService GetConnectionHelper();

    protected abstract string GetDbToolsProviderGuid();

    public ScriptEditorForm()
    {
      InitializeComponent();
      WorkingScript = CreateScript();
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ScriptEditorForm));
      this.toolBar = new System.Windows.Forms.ToolBar();
      this.tbAdd = new System.Windows.Forms.ToolBarButton();
      this.tbLoad = new System.Windows.Forms.ToolBarButton();
      this.tbSave = new System.Windows.Forms.ToolBarButton();
      this.imageList = new System.Windows.Forms.ImageList(this.components);
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.ScriptEditor = new System.Windows.Forms.RichTextBox();
      this.SuspendLayout();
      // 
      // btCancel
      // 
      this.btCancel.Visible = true;
      // 
      // btOK
      // 
      this.btOK.Visible = true;
      // 
      // toolBar
      // 
      this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
      this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
        this.tbAdd,
        this.tbLoad,
        this.tbSave});
      this.toolBar.Divider = false;
      this.toolBar.DropDownArrows = true;
      this.toolBar.ImageList = this.imageList;
      this.toolBar.Name = "toolBar";
      this.toolBar.ShowToolTips = true;
      this.toolBar.Size = new System.Drawing.Size(504, 23);
      this.toolBar.TabIndex = 0;
      this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(toolBar_ButtonClick);
      // 
      // tbAdd
      // 
      this.tbAdd.ImageIndex = 0;
      this.tbAdd.ToolTipText = "Execute script";
      // 
      // tbLoad
      // 
      this.tbLoad.ImageIndex = 1;
      this.tbLoad.ToolTipText = "Load SQL script from file";
      // 
      // tbSave
      // 
      this.tbSave.ImageIndex = 2;
      this.tbSave.ToolTipText = "Save SQL script to file";
      // 
      // imageList
      // 
      this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
      this.imageList.ImageSize = new System.Drawing.Size(16, 16);
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Magenta;
      // 
      // openFileDialog
      // 
      this.openFileDialog.Filter = "SQL scripts|*.sql|All files|*.*";
      // 
      // saveFileDialog
      // 
      this.saveFileDialog.FileName = "Script1";
      this.saveFileDialog.Filter = "SQL scripts|*.sql|All files|*.*";
      // 
      // edSql
      // 
      this.ScriptEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.ScriptEditor.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
      this.ScriptEditor.Location = new System.Drawing.Point(0, 25);
      this.ScriptEditor.Name = "edSql";
      this.ScriptEditor.Size = new System.Drawing.Size(504, 240);
      this.ScriptEditor.TabIndex = 1;
      this.ScriptEditor.Text = "";
      this.ScriptEditor.Leave += new System.EventHandler(this.edSql_Leave);
      this.ScriptEditor.TextChanged += new System.EventHandler(this.OnModified);
      // 
      // DbScriptEditorForm
      // 
      this.AcceptButton = null;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
      this.ClientSize = new System.Drawing.Size(504, 305);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
        this.btCancel,
        this.btOK,
        this.ScriptEditor,
        this.toolBar});
      this.Name = "DbScriptEditorForm";
      this.Text = "DbScript Editor";
      this.ResumeLayout(false);

    }
    private void edSql_Leave(object sender, EventArgs e)
    {
      WorkingScript.ScriptText = ScriptEditor.Text;
    }

    private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
    {
      if (e.Button == tbAdd)
      {
        // The finally block resets the cursor even when the run fails. Errors are shown in a
        // message box and do not leave the handler.
        Cursor.Current = SqlCursors.WaitCursor;
        try
        {
          try
          {
            // make sure query text is updated in script component
            WorkingScript.ScriptText = ScriptEditor.Text;
            // The designer's connection is opened only when closed, and closed again after the run.
            bool opened = WorkingScript.Connection.State != System.Data.ConnectionState.Open;
            if (opened)
              WorkingScript.Connection.Open();
            WorkingScript.Execute();
            if (opened)
              WorkingScript.Connection.Close();
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
        }
        finally
        {
          Cursor.Current = Cursors.Default;
        }
      }
      else if (e.Button == tbLoad)
      {
        // Reads the whole file into memory and decodes it with the system default ANSI code page;
        // charCount trims the char buffer to what the decoder actually produced.
        if (openFileDialog.ShowDialog() == DialogResult.OK)
        {
          Stream stream = openFileDialog.OpenFile();
          byte[] bytesInStream = new byte[stream.Length];
          stream.Read(bytesInStream, 0, (int)stream.Length);
          stream.Close();

          Decoder decoder = Encoding.Default.GetDecoder();
          char[] chars = new char[bytesInStream.Length];
          int charCount = decoder.GetChars(bytesInStream, 0, bytesInStream.Length, chars, 0);
          StringBuilder sb = new StringBuilder(bytesInStream.Length);
          sb.Append(chars, 0, charCount);
          ScriptEditor.Text = sb.ToString();
        }
      }
      else
      {
        // Encodes with the same default code page that loading uses; passing true flushes the
        // encoder, so the counted size and the written bytes cover the whole text.
        if (saveFileDialog.ShowDialog() == DialogResult.OK)
        {
          String s = ScriptEditor.Text;
          char[] chars = new char[s.Length]; 
          s.CopyTo(0, chars, 0, s.Length); 
          Encoder encoder = Encoding.Default.GetEncoder();
          byte[] bytes = new byte[encoder.GetByteCount(chars, 0, chars.Length, true)]; 
          encoder.GetBytes(chars, 0, chars.Length, bytes, 0, true); 
          Stream stream = saveFileDialog.OpenFile();
          stream.Write(bytes, 0, bytes.Length);
          stream.Close();
        }
      }
    }

    private void OnModified(object sender, EventArgs args)
    {
      // Any text change in the view flags the dialog as modified.
      Modified = true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    protected virtual DbScript CreateScript()
    {
      return null;
    }
    /// <summary>
    /// Copies only the text and the connection; both directions (SetComponent and AcceptChanges) go
    /// through here, so a subclass override changes both.
    /// </summary>
    protected virtual void CopyScript(DbScript source, DbScript dest)
    {
      dest.ScriptText = source.ScriptText;
      dest.Connection = source.Connection;
    }
    protected override void Init()
    {
      base.Init ();
      // Execute is enabled only when the original has a connection; while origScript is null the
      // button keeps its state.
      if (origScript != null)
        tbAdd.Enabled = (origScript.Connection != null);
    }

    protected override bool AcceptChanges()
    {
      // The working copy is written back before the base class commits.
      CopyScript(WorkingScript, origScript);
      return base.AcceptChanges();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void SetComponent(IComponent value) 
    {
      Component = value;
      // Passing the same component again leaves the working copy and the view as they are, so
      // unsaved edits survive.
      if (origScript != value)
      {
        origScript = (DbScript)value;
        site = value.Site;
        CopyScript (origScript, WorkingScript);
        UpdateScriptTextView();
        ScriptEditor.Text = origScript.ScriptText;
      }
    }

    private void UpdateScriptTextView()
    {
      Control oldView = ScriptEditor;
      Controls.Remove(oldView);
      // The view is rebuilt for each new component because its type depends on that component's
      // site and connection.
      ScriptEditor = CreateScriptTextView();
      // restore common properties
      ScriptEditor.Anchor = oldView.Anchor;
      ScriptEditor.Font = (System.Drawing.Font)oldView.Font.Clone();
      ScriptEditor.Location = oldView.Location;
      ScriptEditor.Name = oldView.Name;
      ScriptEditor.Size = oldView.Size;
      ScriptEditor.TabIndex = oldView.TabIndex;
      // The new control needs its own handlers, because those on the old control are disposed with
      // it.
      ScriptEditor.Leave += new EventHandler(edSql_Leave);
      ScriptEditor.TextChanged += new EventHandler(OnModified);

      // move down
      ScriptEditor.Top += 1;
      ScriptEditor.Height -= 1;
      Controls.Add(ScriptEditor);
      // The old view is disposed only after it has been removed and its layout values have been
      // read.
      oldView.Dispose();
    }

    private Control CreateScriptTextView()
    {
      // If the database tools accept this provider for the site, their script view is used, bound
      // to the original's connection (null when there is no original); otherwise a RichTextBox
      // without word wrap is used.
      if (DatabaseTools.IsDbScriptTextComponent((IServiceProvider)site, GetDbToolsProviderGuid()))
        return DatabaseTools.CreateDbScriptTextView(
          (origScript == null)? null: origScript.Connection, (IServiceProvider)site, GetDbToolsProviderGuid());
      RichTextBox textBox = new RichTextBox();
      textBox.WordWrap = false;
      return textBox;
    }
  }
}
