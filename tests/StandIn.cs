// Test helper: makes stand-in "servers" (SQLite files) in one folder that ORACLE_STANDIN_DIR names.
using System;
using System.IO;
using Mono.Data.Sqlite;

static class StandIn
{
  static readonly string Folder = Path.Combine(Path.GetTempPath(), "oracle-standin-tests-" + Guid.NewGuid().ToString("N"));

  static StandIn()
  {
    Directory.CreateDirectory(Folder);
    Environment.SetEnvironmentVariable("ORACLE_STANDIN_DIR", Folder);
  }

  /// <summary>Creates server NAME with the stand-in's tables, the account scott/tiger and the given SQL.</summary>
  public static string Create(string name, string sql = "")
  {
    string root = AppDomain.CurrentDomain.BaseDirectory;
    while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
      root = Path.GetDirectoryName(root);
    string file = Path.Combine(Folder, name + ".db");
    File.Delete(file);
    using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
    {
      connection.Open();
      using (SqliteCommand command = connection.CreateCommand())
      {
        command.CommandText = File.ReadAllText(Path.Combine(root, "stubs/Devart.Data.Oracle/standin.sql")) +
          "INSERT INTO all_users (username, password) VALUES ('SCOTT', 'tiger');" + sql;
        command.ExecuteNonQuery();
      }
    }
    return "Server=" + name + ";User Id=scott;Password=tiger";
  }
}
