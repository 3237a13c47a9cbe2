// Stand-in for the IDE's data designer API (Microsoft.VisualStudio.Data and .AdoDotNet): the
// base classes a data provider extends and the objects the IDE hands to it, with the members
// that the provider's code calls or overrides, and the base behaviour they fall back on.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Data
{
  [Flags]
  public enum DataObjectIdentifierFormat { None = 0, WithQuotes = 1, ForDisplay = 2 }

  /// <summary>Reads the rows of an enumerated collection.</summary>
  public abstract class DataReader : IDisposable
  {
    public abstract bool Read();
    public abstract int ItemCount { get; }
    public abstract string GetName(int index);
    public abstract object GetItem(int index);
    public virtual void Close() { }
    public void Dispose() { Close(); }
  }

  /// <summary>Lists the objects of a collection of the data source.</summary>
  public abstract class DataObjectEnumerator
  {
    public DataConnection Connection { get; set; }
    public abstract DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters);
  }

  /// <summary>Tells how many parts an object type's identifier has.</summary>
  public abstract class DataObjectIdentifierResolver { }

  /// <summary>Converts object identifiers between strings and arrays.</summary>
  public abstract class DataObjectIdentifierConverter
  {
    public abstract string ConvertToString(string typeName, object[] identifier, DataObjectIdentifierFormat format);
    public abstract object[] ConvertToArray(string typeName, string identifier);
  }

  /// <summary>Facts about the data source; ReservedWords (comma-separated) comes from the open provider connection's GetSchema.</summary>
  public class DataSourceInformation
  {
    readonly Dictionary<string, object> values = new Dictionary<string, object>();
    readonly DataConnection connection;

    public DataSourceInformation(DataConnection connection)
    {
      this.connection = connection;
    }

    public object this[string name]
    {
      get
      {
        object value;
        DbConnection provider = connection.ConnectionSupport.ProviderObject as DbConnection;
        if (!values.TryGetValue(name, out value) && name == "ReservedWords" && provider != null && provider.State == ConnectionState.Open)
        {
          List<string> words = new List<string>();
          foreach (DataRow row in provider.GetSchema("ReservedWords").Rows)
            words.Add(row[0].ToString());
          values[name] = value = string.Join(",", words);
        }
        return value;
      }
      set { values[name] = value; }
    }
  }

  /// <summary>Opens, closes and serves the provider's connection; the provider extends it.</summary>
  public class DataConnectionSupport
  {
    public virtual string ConnectionString { get; set; }
    public virtual object ProviderObject { get { return null; } }
    public virtual bool Open(bool doPromptCheck) { return true; }
    public virtual void Close() { }

    /// <summary>The enumerator, converter and resolver the provider supplies for a connection.</summary>
    public virtual object GetService(Type serviceType, DataConnection connection) { return null; }
  }

  /// <summary>The properties of a connection, as the IDE's connection dialog edits them.</summary>
  public class DataConnectionProperties
  {
    public virtual string ToFullString() { return null; }
    public virtual bool IsComplete { get { return false; } }
  }

  /// <summary>The provider's page of the IDE's connection dialog.</summary>
  public class DataConnectionUIControl : UserControl
  {
    public DataConnectionProperties ConnectionProperties { get; private set; }

    public virtual void Initialize(DataConnectionProperties connectionProperties)
    {
      ConnectionProperties = connectionProperties;
    }

    public virtual void LoadProperties() { }
  }

  /// <summary>A connection of the IDE's data tools, over the provider's connection support.</summary>
  public class DataConnection
  {
    readonly object sync = new object();

    public DataConnection(DataConnectionSupport connectionSupport, string displayConnectionString)
    {
      ConnectionSupport = connectionSupport;
      DisplayConnectionString = displayConnectionString;
      connectionSupport.ConnectionString = displayConnectionString;
      SourceInformation = new DataSourceInformation(this);
    }

    public DataConnectionSupport ConnectionSupport { get; private set; }
    public string DisplayConnectionString { get; private set; }
    public DataSourceInformation SourceInformation { get; private set; }

    /// <summary>The provider's connection object, held until UnlockProviderObject.</summary>
    public object GetLockedProviderObject()
    {
      System.Threading.Monitor.Enter(sync);
      return ConnectionSupport.ProviderObject;
    }

    public void UnlockProviderObject()
    {
      System.Threading.Monitor.Exit(sync);
    }

    public T GetService<T>() where T : class
    {
      return ConnectionSupport.GetService(typeof(T), this) as T;
    }
  }
}

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
  /// <summary>Creates the provider's data designer objects; the provider overrides it for its own.</summary>
  public class AdoDotNetProviderObjectFactory
  {
    public virtual object CreateObject(Type objType)
    {
      if (objType == typeof(DataConnectionProperties))
        return new DataConnectionProperties();
      if (objType == typeof(DataConnectionSupport))
        return new DataConnectionSupport();
      return null;
    }
  }

  /// <summary>
  /// Identifier conversion for ADO.NET providers: a string splits at the dots into parts,
  /// each part is unformatted, and the parts are written back formatted and joined by dots.
  /// </summary>
  public class AdoDotNetObjectIdentifierConverter : DataObjectIdentifierConverter
  {
    public AdoDotNetObjectIdentifierConverter(DataConnection connection) { }

    protected virtual string BuildString(string typeName, string[] identifierParts, bool forDisplay)
    {
      return string.Join(".", Array.FindAll(identifierParts, p => !string.IsNullOrEmpty(p)));
    }

    public override string ConvertToString(string typeName, object[] identifier, DataObjectIdentifierFormat format)
    {
      string[] parts = new string[identifier.Length];
      for (int i = 0; i < identifier.Length; i++)
        parts[i] = identifier[i] == null || identifier[i] is DBNull ? null : FormatPart(typeName, identifier[i], (format & DataObjectIdentifierFormat.WithQuotes) != 0);
      return BuildString(typeName, parts, (format & DataObjectIdentifierFormat.ForDisplay) != 0);
    }

    public override object[] ConvertToArray(string typeName, string identifier)
    {
      string[] parts = SplitIntoParts(typeName, identifier);
      object[] result = new object[parts.Length];
      for (int i = 0; i < parts.Length; i++)
        result[i] = UnformatPart(typeName, parts[i]);
      return result;
    }

    protected virtual string[] SplitIntoParts(string typeName, string identifier)
    {
      return identifier == null ? new string[0] : identifier.Split('.');
    }

    protected virtual object UnformatPart(string typeName, string identifierPart)
    {
      return identifierPart;
    }

    protected virtual string FormatPart(string typeName, object identifierPart, bool withQuotes)
    {
      return Convert.ToString(identifierPart);
    }
  }

  /// <summary>Reads the rows of a DataTable as an enumerated collection.</summary>
  public class AdoDotNetDataTableReader : DataReader
  {
    readonly DataTable table;
    int row = -1;

    public AdoDotNetDataTableReader(DataTable table)
    {
      this.table = table;
    }

    public override bool Read() { return ++row < table.Rows.Count; }
    public override int ItemCount { get { return table.Columns.Count; } }
    public override string GetName(int index) { return table.Columns[index].ColumnName; }
    public override object GetItem(int index) { return table.Rows[row][index]; }
  }
}
