// Stand-ins for the provider runtime's components that the design-time editors serve: package,
// loader, queue table (with its options), queue and monitor. They carry the [Editor] and [Designer]
// attributes that join them to the design assembly.
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;

namespace Devart.Data.Oracle
{
  [ToolboxItem("Devart.Data.Oracle.Design.OraclePackageToolboxItem, Devart.Data.Oracle.Design")]
  public class OraclePackage : Component
  {
    public OracleConnection Connection { get; set; }

    [Editor("Devart.Data.Oracle.Design.OraclePackageNameEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string PackageName { get; set; }

    [Browsable(false)]
    public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

    /// <summary>Calls a procedure of the package with the given parameters (PL/SQL, which the stand-in does not run).</summary>
    public void ExecuteProcedure(string name, OracleParameterCollection parameters)
    {
      OracleCommand command = new OracleCommand(PackageName + "." + name, Connection) { CommandType = System.Data.CommandType.StoredProcedure };
      foreach (OracleParameter parameter in parameters)
        command.Parameters.Add(parameter);
      command.ExecuteNonQuery();
    }

    public void ExecuteProcedure(string name)
    {
      ExecuteProcedure(name, new OracleParameterCollection());
    }
  }

  public class OracleLoader : Component
  {
    public OracleConnection Connection { get; set; }

    [Editor("Devart.Data.Oracle.Design.OracleLoaderTableNameEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string TableName { get; set; }
  }

  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class OracleQueueTableOptions
  {
    [Editor("Devart.Data.Oracle.Design.OracleQueuePayloadTypeEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string PayloadTypeName { get; set; }
  }

  public class OracleQueueTable : Component
  {
    public OracleQueueTable() { }

    public OracleQueueTable(string name, OracleConnection connection)
    {
      Name = name;
      Connection = connection;
    }

    public OracleConnection Connection { get; set; }

    [Editor("Devart.Data.Oracle.Design.OracleQueueTableNameEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string Name { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public OracleQueueTableOptions Options { get; } = new OracleQueueTableOptions();

    /// <summary>The queues of this table ([owner.]name), from all_queues.</summary>
    public string[] GetQueueNames()
    {
      string[] parts = Name.Split('.');
      OracleCommand command = new OracleCommand("SELECT name FROM all_queues WHERE queue_table = :name AND owner = " +
        (parts.Length > 1 ? ":owner" : "USER") + " ORDER BY name", Connection);
      command.Parameters.Add("name", OracleUtils.UnQuote(parts[parts.Length - 1]));
      if (parts.Length > 1)
        command.Parameters.Add("owner", OracleUtils.UnQuote(parts[0]));
      List<string> names = new List<string>();
      using (DbDataReader reader = command.ExecuteReader())
        while (reader.Read())
          names.Add(reader.GetString(0));
      return names.ToArray();
    }
  }

  public class OracleQueue : Component
  {
    public OracleConnection Connection { get; set; }

    [Editor("Devart.Data.Oracle.Design.OracleQueueTableNameEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string QueueTableName { get; set; }

    [Editor("Devart.Data.Oracle.Design.OracleQueueNameEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string QueueName { get; set; }

    /// <summary>The collection type that carries several payloads in one array enqueue or dequeue.</summary>
    [Editor("Devart.Data.Oracle.Design.OracleQueuePayloadArrayTypeEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string PayloadArrayTypeName { get; set; }
  }

  [Designer("Devart.Data.Oracle.Design.OracleMonitorDesigner, Devart.Data.Oracle.Design")]
  public class OracleMonitor : Component
  {
    public bool IsActive { get; set; }
  }

  /// <summary>A DataTable whose adapter is an OracleDataAdapter, as typed DataSets use it.</summary>
  public class OracleDataTable : System.Data.DataTable
  {
    public OracleDataTable() { }

    public OracleDataTable(string tableName) : base(tableName) { }
  }
}

namespace Devart.Data.Oracle
{
  /// <summary>A DataSet whose tables are filled through the provider, as typed DataSets use it.</summary>
  public class OracleDataSet : System.Data.DataSet { }
}
