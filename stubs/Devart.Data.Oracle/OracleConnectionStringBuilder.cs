// Stand-in for the provider runtime's OracleConnectionStringBuilder: the connection string keys
// that the project's files read. A property's display name is its keyword, so that a property
// grid shows a key that is set and its property as one row.
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing.Design;

namespace Devart.Data.Oracle
{
  public enum OracleConnectMode { Default, SysDba, SysOper }

  public class OracleConnectionStringBuilder : DbConnectionStringBuilder
  {
    public OracleConnectionStringBuilder() { }

    public OracleConnectionStringBuilder(string connectionString)
    {
      ConnectionString = connectionString;
    }

    /// <summary>A keyword with or without its spaces, as property grids write it, names one key.</summary>
    static string Normalize(string keyword)
    {
      foreach (string key in new[] { "User Id", "Password", "Server", "Direct", "Port", "Sid", "Home", "Connect Mode" })
        if (string.Equals(key.Replace(" ", ""), keyword.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
          return key;
      return keyword;
    }

    public override object this[string keyword]
    {
      get { return base[Normalize(keyword)]; }
      set { base[Normalize(keyword)] = value; }
    }

    public override bool ContainsKey(string keyword) { return base.ContainsKey(Normalize(keyword)); }
    public override bool Remove(string keyword) { return base.Remove(Normalize(keyword)); }
    public override bool TryGetValue(string keyword, out object value) { return base.TryGetValue(Normalize(keyword), out value); }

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

    [DisplayName("User Id")]
    public string UserId { get { return Get("User Id"); } set { Set("User Id", value); } }
    public string Password { get { return Get("Password"); } set { Set("Password", value); } }
    [Editor("Devart.Data.Oracle.Design.OracleConnectionServerEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string Server { get { return Get("Server"); } set { Set("Server", value); } }
    public string Sid { get { return Get("Sid"); } set { Set("Sid", value); } }
    [Editor("Devart.Data.Oracle.Design.OracleConnectionHomeEditor, Devart.Data.Oracle.Design", typeof(UITypeEditor))]
    public string Home { get { return Get("Home"); } set { Set("Home", value); } }

    public bool Direct
    {
      get { return Get("Direct").Equals("true", StringComparison.OrdinalIgnoreCase); }
      set { Set("Direct", value ? (object)true : null); }
    }

    [DisplayName("Connect Mode")]
    public OracleConnectMode ConnectMode
    {
      get { string mode = Get("Connect Mode"); return mode.Length > 0 ? (OracleConnectMode)Enum.Parse(typeof(OracleConnectMode), mode, true) : OracleConnectMode.Default; }
      set { Set("Connect Mode", value == OracleConnectMode.Default ? null : value.ToString()); }
    }

    public int Port
    {
      get { string port = Get("Port"); return port.Length > 0 ? int.Parse(port) : 1521; }
      set { Set("Port", value == 1521 ? null : (object)value); }
    }
  }
}
