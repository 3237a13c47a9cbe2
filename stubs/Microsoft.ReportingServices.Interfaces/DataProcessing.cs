// Stand-in for the Reporting Services data processing interfaces: the members that the report
// server calls on a data extension, and no more.
using System;

namespace Microsoft.ReportingServices.Interfaces
{
  public interface IExtension
  {
    string LocalizedName { get; }
  }
}

namespace Microsoft.ReportingServices.DataProcessing
{
  public enum CommandType { Text = 1, StoredProcedure = 4, TableDirect = 512 }

  [Flags]
  public enum CommandBehavior { SingleResult = 1, SchemaOnly = 2 }

  public interface IDbConnection : IDisposable, Microsoft.ReportingServices.Interfaces.IExtension
  {
    string ConnectionString { get; set; }
    void Open();
    void Close();
    IDbCommand CreateCommand();
  }

  public interface IDbCommand : IDisposable
  {
    string CommandText { get; set; }
    CommandType CommandType { get; set; }
    IDataParameterCollection Parameters { get; }
    IDataParameter CreateParameter();
    IDataReader ExecuteReader(CommandBehavior behavior);
  }

  public interface IDataParameter
  {
    string ParameterName { get; set; }
    object Value { get; set; }
  }

  public interface IDataParameterCollection
  {
    int Add(IDataParameter parameter);
  }

  public interface IDataReader : IDisposable
  {
    int FieldCount { get; }
    string GetName(int fieldIndex);
    Type GetFieldType(int fieldIndex);
    object GetValue(int fieldIndex);
    bool Read();
  }
}

namespace Microsoft.ReportingServices.DataExtensions
{
  /// <summary>A data extension whose credentials the report server sets.</summary>
  public interface IDbConnectionExtension : Microsoft.ReportingServices.DataProcessing.IDbConnection
  {
    string Impersonate { set; }
    string UserName { set; }
    string Password { set; }
    bool IntegratedSecurity { get; set; }
  }
}

namespace Microsoft.ReportingServices.Diagnostics
{
  /// <summary>Names the type and the resource member that give an extension's localized name.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExtensionLocalizedNameAttribute : Attribute
  {
    public ExtensionLocalizedNameAttribute(Type type, string resourceName)
    {
      Type = type;
      ResourceName = resourceName;
    }

    public Type Type { get; private set; }
    public string ResourceName { get; private set; }
  }
}
