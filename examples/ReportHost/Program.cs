// Plays the report server's part for the data extension: loads it by its configured type name,
// sets the data source's connection string and credentials, runs the dataset's query and prints
// the rows it reads.
using System;
using System.Linq;
using Microsoft.ReportingServices.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;

class Program
{
  const string ExtensionType = "Devart.Data.Oracle.ReportingServices.OracleConnectionWrapper, Devart.Data.Oracle.ReportingServices";

  static int Main(string[] args)
  {
    string connectionString = args.Length > 0 ? args[0] : "Server=ORCL";
    string userName = args.Length > 1 ? args[1] : "scott";
    string password = args.Length > 2 ? args[2] : "tiger";
    string query = args.Length > 3 ? args[3] : "SELECT * FROM dept ORDER BY deptno";
    using (IDbConnectionExtension connection = (IDbConnectionExtension)Activator.CreateInstance(Type.GetType(ExtensionType, true)))
    {
      Console.WriteLine("Data extension: " + connection.LocalizedName);
      connection.ConnectionString = connectionString;
      connection.UserName = userName;
      connection.Password = password;
      try
      {
        connection.Open();
        IDbCommand command = connection.CreateCommand();
        command.CommandText = query;
        using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
        {
          Console.WriteLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
          while (reader.Read())
            Console.WriteLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error: " + ex.Message);
        return 1;
      }
    }
    return 0;
  }
}
