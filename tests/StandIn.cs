// Test helper: makes stand-in "servers" (SQLite files) in one folder that ORACLE_STANDIN_DIR names.
using System;
using System.IO;
using Mono.Data.Sqlite;

static class StandIn
{
  static readonly string Folder = Path.Combine(Path.GetTempPath(), "oracle-standin-tests-" + Guid.NewGuid().ToString("N"));

  public static string Root
  {
    get
    {
      string root = AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
        root = Path.GetDirectoryName(root);
      return root;
    }
  }

  static StandIn()
  {
    Directory.CreateDirectory(Folder);
    Environment.SetEnvironmentVariable("ORACLE_STANDIN_DIR", Folder);
  }

  /// <summary>Creates server NAME (in a home's folder, when one is named) with the stand-in's tables, the account scott/tiger and the given SQL.</summary>
  public static string Create(string name, string sql = "", string home = "")
  {
    Directory.CreateDirectory(Path.Combine(Folder, home));
    string file = Path.Combine(Folder, home, name + ".db");
    File.Delete(file);
    using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
    {
      connection.Open();
      using (SqliteCommand command = connection.CreateCommand())
      {
        command.CommandText = File.ReadAllText(Path.Combine(Root, "stubs/Devart.Data.Oracle/standin.sql")) +
          (sql.Contains("INTO all_users") ? "" : "INSERT INTO all_users (username, password) VALUES ('SCOTT', 'tiger');") + sql;
        command.ExecuteNonQuery();
      }
    }
    return "Server=" + name + ";User Id=scott;Password=tiger";
  }
}
