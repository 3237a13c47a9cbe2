using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

namespace Devart.Common.Design
{
  /// <summary>Where a design-time connection comes from.</summary>
  public enum SourceType
  {
    /// <summary>A connection component on the designer.</summary>
    ConnectionComponent
  }

  /// <summary>
  /// A connection as the design-time editors see it: its connection string, the names it is known
  /// by in the project's settings, where it comes from, and the connection object itself.
  /// </summary>
  public class DesignConnection
  {
    public DesignConnection(string connectionString, string name, string settingName, SourceType sourceType, IDbConnection connection, object project)
    {
      ConnectionString = connectionString;
      Name = name;
      SettingName = settingName;
      SourceType = sourceType;
      Connection = connection;
      Project = project;
    }

    public string ConnectionString { get; private set; }
    public string Name { get; private set; }
    public string SettingName { get; private set; }
    public SourceType SourceType { get; private set; }
    public IDbConnection Connection { get; private set; }
    public object Project { get; private set; }
  }

  /// <summary>The designer of connection components.</summary>
  public class ConnectionDesigner : ComponentDesigner
  {
  }

  /// <summary>The project in the IDE that design-time code adds references and files to.</summary>
  public interface IIdeProject
  {
    void AddReference(string assemblyName);

    string DefaultNamespace { get; }

    EnvDTE.Project Project { get; }
  }

  /// <summary>A project item in the IDE, such as the document being designed.</summary>
  public interface IIdeProjectItem
  {
    IIdeProject Project { get; }
  }

  /// <summary>An IDE project reached through the IDE's automation model.</summary>
  public class VsIdeProject : IIdeProject
  {
    public VsIdeProject(EnvDTE.Project project)
    {
      Project = project;
    }

    public EnvDTE.Project Project { get; private set; }

    public string DefaultNamespace
    {
      get { return (string)Project.Properties.Item("DefaultNamespace").Value; }
    }

    public void AddReference(string assemblyName)
    {
      ((VSLangProj.VSProject)Project.Object).References.Add(assemblyName);
    }
  }

  /// <summary>Finds the IDE's objects behind a designer.</summary>
  public static class IdeFactory
  {
    /// <summary>The project item of the document that the designer shows; null outside a project.</summary>
    public static IIdeProjectItem CreateProjectItem(IDesignerHost host)
    {
      EnvDTE.ProjectItem item = (EnvDTE.ProjectItem)host.GetService(typeof(EnvDTE.ProjectItem));
      return item == null ? null : new VsIdeProjectItem(item);
    }

    private class VsIdeProjectItem : IIdeProjectItem
    {
      private readonly EnvDTE.ProjectItem item;

      public VsIdeProjectItem(EnvDTE.ProjectItem item)
      {
        this.item = item;
      }

      public IIdeProject Project
      {
        get { return new VsIdeProject(item.ContainingProject); }
      }
    }
  }

  /// <summary>
  /// Finds the connections that a command or script can use: the connection components of the
  /// provider's type on the designer.
  /// </summary>
  public abstract class ConnectionHelperService
  {
    protected readonly IServiceProvider provider;
    protected readonly IIdeProject project;

    protected ConnectionHelperService(IServiceProvider provider, IIdeProject project)
    {
      this.provider = provider;
      this.project = project;
    }

    protected abstract Type ConnectionType { get; }

    public DbConnection[] GetConnections()
    {
      ArrayList connections = new ArrayList();
      IDesignerHost host = provider == null ? null : (IDesignerHost)provider.GetService(typeof(IDesignerHost));
      if (host != null)
        foreach (IComponent component in host.Container.Components)
          if (ConnectionType.IsInstanceOfType(component))
            connections.Add(component);
      return (DbConnection[])connections.ToArray(typeof(DbConnection));
    }
  }

  /// <summary>The IDE's SQL text views. They need the IDE's data tools, which are absent outside it, so the callers fall back to plain text boxes.</summary>
  internal static class DatabaseTools
  {
    public static bool IfTextEditorSupported(IServiceProvider provider, string dbToolsProviderGuid)
    {
      return false;
    }

    public static Control GetControl(IDbConnection connection, IServiceProvider provider, string dbToolsProviderGuid)
    {
      throw new NotSupportedException("The IDE's SQL text editor is not available.");
    }

    public static bool IsDbScriptTextComponent(IServiceProvider provider, string dbToolsProviderGuid)
    {
      return false;
    }

    public static Control CreateDbScriptTextView(IDbConnection connection, IServiceProvider provider, string dbToolsProviderGuid)
    {
      throw new NotSupportedException("The IDE's SQL script editor is not available.");
    }
  }

  /// <summary>Lists the tables (or views) of a connection's database through GetSchema.</summary>
  internal static class TableNameLoader
  {
    /// <summary>The names; objects of other schemas than the connection's own are qualified by their schema.</summary>
    public static IList GetDBObjectList(DbConnection connection, bool tables)
    {
      ArrayList names = new ArrayList();
      if (connection == null)
        return names;
      if (connection.State != ConnectionState.Open)
        connection.Open();
      foreach (DataRow row in connection.GetSchema(tables ? "Tables" : "Views").Rows)
      {
        string schema = Convert.ToString(row[0]), name = Convert.ToString(row[1]);
        names.Add(string.Equals(schema, connection.Database, StringComparison.OrdinalIgnoreCase) ? name : schema + "." + name);
      }
      return names;
    }
  }

  internal static class SqlCursors
  {
    public static Cursor WaitCursor { get { return Cursors.WaitCursor; } }
  }
}
