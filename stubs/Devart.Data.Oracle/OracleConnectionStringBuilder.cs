// Stand-in for the provider runtime's OracleConnectionStringBuilder: the connection string keys
// that the project's files read.
using System;
using System.Data.Common;

namespace Devart.Data.Oracle
{
  public class OracleConnectionStringBuilder : DbConnectionStringBuilder
  {
    public OracleConnectionStringBuilder() { }

    public OracleConnectionStringBuilder(string connectionString)
    {
      ConnectionString = connectionString;
    }

    string Get(string key)
    {
      object value;
      return TryGetValue(key, out value) ? Convert.ToString(value) : "";
    }

    void Set(string key, object value)
    {
      if (value == null || value as string == "")
        Remove(key);
      else
        this[key] = value;
    }

    public string UserId { get { return Get("User Id"); } set { Set("User Id", value); } }
    public string Password { get { return Get("Password"); } set { Set("Password", value); } }
    public string Server { get { return Get("Server"); } set { Set("Server", value); } }
    public string Sid { get { return Get("Sid"); } set { Set("Sid", value); } }
    public string Home { get { return Get("Home"); } set { Set("Home", value); } }

    public bool Direct
    {
      get { return Get("Direct").Equals("true", StringComparison.OrdinalIgnoreCase); }
      set { Set("Direct", value ? (object)true : null); }
    }

    public int Port
    {
      get { string port = Get("Port"); return port.Length > 0 ? int.Parse(port) : 1521; }
      set { Set("Port", value == 1521 ? null : (object)value); }
    }
  }
}
