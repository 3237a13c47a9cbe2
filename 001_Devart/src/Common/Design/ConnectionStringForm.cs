using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Common.Design
{
  /// <summary>
  /// Edits a connection component's connection string as the properties of its provider's
  /// connection string builder. Test Connection opens a connection with the edited settings and
  /// shows the outcome; OK writes the settings into the component.
  /// </summary>
  internal class ConnectionStringForm : ComponentEditorForm
  {
    private readonly PropertyGrid propertyGrid = new PropertyGrid();
    private readonly Button btTest = new Button();
    internal readonly Label lbStatus = new Label();
    private DbConnectionStringBuilder builder;

    public ConnectionStringForm(IServiceProvider provider)
    {
      Text = "Connection String Editor";
      ClientSize = new Size(420, 340);
      btOK.Visible = btCancel.Visible = true;
      btOK.Location = new Point(252, 308);
      btCancel.Location = new Point(332, 308);
      propertyGrid.SetBounds(8, 8, 404, 260);
      propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      propertyGrid.ToolbarVisible = false;
      propertyGrid.PropertyValueChanged += delegate { Modified = true; lbStatus.Text = ""; };
      btTest.Text = "Test Connection";
      btTest.SetBounds(8, 308, 110, 23);
      btTest.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      btTest.Click += delegate { TestConnection(); };
      lbStatus.SetBounds(8, 274, 404, 30);
      lbStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      Controls.AddRange(new Control[] { propertyGrid, lbStatus, btTest });
    }

    public DesignConnection DesignConnection { get; set; }

    /// <summary>The object types chosen in the connection helper wizard, keyed by their qualified names.</summary>
    public System.Collections.SortedList SelectedTooles { get; private set; }

    public void SetSelectedTooles(System.Collections.SortedList selected)
    {
      SelectedTooles = selected;
    }

    protected override void Init()
    {
      DbConnection connection = (DbConnection)Component;
      builder = DbProviderFactories.GetFactory(connection).CreateConnectionStringBuilder();
      builder.ConnectionString = connection.ConnectionString;
      propertyGrid.SelectedObject = builder;
      if (DesignConnection != null && !string.IsNullOrEmpty(DesignConnection.Name))
        Text = "Connection String Editor - " + DesignConnection.Name;
    }

    /// <summary>Opens a connection with the edited settings; the provider's error is shown when it fails.</summary>
    public bool TestConnection()
    {
      Cursor.Current = SqlCursors.WaitCursor;
      try
      {
        using (DbConnection connection = DbProviderFactories.GetFactory((DbConnection)Component).CreateConnection())
        {
          connection.ConnectionString = builder.ConnectionString;
          connection.Open();
        }
        lbStatus.Text = "Connection succeeded.";
        return true;
      }
      catch (Exception ex)
      {
        lbStatus.Text = ex.Message;
        return false;
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    protected override bool AcceptChanges()
    {
      ((DbConnection)Component).ConnectionString = builder.ConnectionString;
      Modified = true;
      return base.AcceptChanges();
    }
  }
}
