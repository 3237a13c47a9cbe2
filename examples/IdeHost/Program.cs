// Plays the IDE's data tools for the provider (002): creates the provider's object factory by its
// registered type name, gets the connection support from it, opens a data connection, lists
// collections through the provider's enumerator, and converts identifiers both ways.
using System;
using Devart.Data.Oracle.Vs.DDEX;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

class Program
{
  /// <summary>
  /// Assembly-qualified name, so Type.GetType can load the factory from its own assembly instead of
  /// searching only the calling assembly and mscorlib.
  /// </summary>
  const string FactoryType = "Devart.Data.Oracle.Vs.DDEX.OracleProviderObjectFactory, Devart.Data.Oracle.Vs";

  static int Main(string[] args)
  {
    // Passing true makes Type.GetType throw when the type cannot be loaded, rather than return
    // null. The cast throws if the object is not an ADO.NET provider object factory. Neither
    // failure is caught, so it ends the program with an exception, not exit code 1.
    AdoDotNetProviderObjectFactory factory = (AdoDotNetProviderObjectFactory)Activator.CreateInstance(Type.GetType(FactoryType, true));
    DataConnectionSupport support = (DataConnectionSupport)factory.CreateObject(typeof(DataConnectionSupport));
    // The first command-line argument, when given, replaces the built-in default connection
    // string.
    DataConnection connection = new DataConnection(support, args.Length > 0 ? args[0] : "Server=IDE;User Id=scott;Password=tiger");
    try
    {
      // Only opening is guarded: any failure here prints its message and returns 1, while errors
      // in the enumeration and conversion below propagate.
      support.Open(true);
    }
    catch (Exception ex)
    {
      Console.WriteLine("Error: " + ex.Message);
      return 1;
    }
    DataObjectEnumerator enumerator = connection.GetService<DataObjectEnumerator>();
    // Each request pairs a collection name with its restriction values; Root takes none, and the
    // Arguments request names a packaged procedure with a :2 suffix.
    object[][] requests = {
      new object[] { "Root", null }, new object[] { "Procedures", new object[] { "SCOTT" } }, new object[] { "Functions", new object[] { "SCOTT" } },
      new object[] { "PackageProcedures", new object[] { "SCOTT", "EMP_PKG" } }, new object[] { "Indexes", new object[] { "SCOTT", null, null } },
      new object[] { "PrimaryKeys", new object[] { "SCOTT", null, null } }, new object[] { "Arguments", new object[] { "SCOTT", "EMP_PKG.HIRE:2" } },
      new object[] { "Tables", new object[] { "SCOTT" } } };
    foreach (object[] request in requests)
    {
      Console.WriteLine("== " + request[0]);
      // The type name is left empty, and the collection name is passed as the only element of the
      // parameters array.
      using (DataReader reader = enumerator.EnumerateObjects("", null, (object[])request[1], null, new object[] { request[0] }))
      {
        string[] names = new string[reader.ItemCount];
        for (int i = 0; i < names.Length; i++)
          names[i] = reader.GetName(i);
        Console.WriteLine(string.Join(" | ", names));
        while (reader.Read())
        {
          string[] values = new string[reader.ItemCount];
          // Convert.ToString turns both null and DBNull.Value into an empty string, so missing
          // values print as empty cells.
          for (int i = 0; i < values.Length; i++)
            values[i] = Convert.ToString(reader.GetItem(i));
          Console.WriteLine(string.Join(" | ", values));
        }
      }
    }
    DataObjectIdentifierConverter converter = connection.GetService<DataObjectIdentifierConverter>();
    Console.WriteLine("== Identifiers");
    foreach (string[] item in new[] { new[] { "Table", "scott.emp" }, new[] { "Table", "SCOTT.\"Mixed Case\"" }, new[] { "StoredProcedure", "emp_pkg.hire" } })
    {
      // Each identifier makes a round trip, from text to parts and from parts back to text both
      // unquoted and quoted, so a loss in either direction shows in the output.
      object[] parts = converter.ConvertToArray(item[0], item[1]);
      Console.WriteLine(item[0] + " " + item[1] + " -> [" + string.Join(", ", Array.ConvertAll(parts, p => Convert.ToString(p))) + "] -> "
        + converter.ConvertToString(item[0], parts, DataObjectIdentifierFormat.None) + " (with quotes: " + converter.ConvertToString(item[0], parts, DataObjectIdentifierFormat.WithQuotes) + ")");
    }
    Console.WriteLine("== Identifier parts");
    // The last name, Unknown, shows what the resolver returns for a type name outside the usual
    // set.
    foreach (string type in new[] { "User", "Table", "Column", "IndexColumn", "Unknown" })
      Console.WriteLine(type + ": " + OracleDataObjectIdentifierResolver.GetIdentifierLength(type));
    return 0;
  }
}
