// Part of the stand-in for the Oracle server: maps the Oracle SQL that the project's own code
// sends onto SQLite (sys. prefix, USER, DUAL, DECODE, NVL, SYS_CONTEXT, XMLTYPE, the user_* views)
// and SQLite's errors onto ORA- codes.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Devart.Data.Oracle
{
  static class OracleDialect
  {
    const string CurrentUserSql = "(SELECT username FROM temp.sys_session)";

    static readonly Regex CurrentSchema = new Regex(@"\bSYS_CONTEXT\s*\(\s*'USERENV'\s*,\s*'CURRENT_SCHEMA'\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex SysPrefix = new Regex(@"\bsys\.", RegexOptions.IgnoreCase);
    static readonly Regex User = new Regex(@"(?<![\w.:])USER\b(?!\s*\.)", RegexOptions.IgnoreCase);
    static readonly Regex TransactionEnd = new Regex(@"^\s*(COMMIT|ROLLBACK)\s*;?\s*$", RegexOptions.IgnoreCase);
    static readonly Regex PlSql = new Regex(@"^\s*(BEGIN|DECLARE)\b", RegexOptions.IgnoreCase);

    public static void RegisterFunctions()
    {
      SqliteFunction.RegisterFunction(typeof(DecodeFunction));
      SqliteFunction.RegisterFunction(typeof(NvlFunction));
      SqliteFunction.RegisterFunction(typeof(XmlTypeFunction));
    }

    /// <summary>
    /// Makes the session's objects: the current user, DUAL, and a user_X view over the owner's rows
    /// of each all_X dictionary table.
    /// </summary>
    public static void PrepareSession(SqliteConnection connection, string user)
    {
      Execute(connection, "CREATE TEMP TABLE sys_session (username TEXT)");
      Execute(connection, "INSERT INTO temp.sys_session VALUES (:u)", user);
      Execute(connection, "CREATE TEMP VIEW dual AS SELECT 'X' AS dummy");
      List<string> tables = new List<string>();
      using (SqliteCommand command = connection.CreateCommand())
      {
        command.CommandText = "SELECT m.name FROM sqlite_master m WHERE m.type = 'table' AND m.name LIKE 'all\\_%' ESCAPE '\\' " +
          "AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) WHERE lower(name) = 'owner')";
        using (SqliteDataReader reader = command.ExecuteReader())
          while (reader.Read())
            tables.Add(reader.GetString(0));
      }
      // Each user_X view keeps every column of all_X, OWNER included, whereas Oracle's own user_
      // dictionary views leave the OWNER column out.
      foreach (string table in tables)
        Execute(connection, string.Format("CREATE TEMP VIEW user_{0} AS SELECT * FROM main.\"{1}\" WHERE owner = {2}",
          table.Substring(4), table, CurrentUserSql));
    }

    static void Execute(SqliteConnection connection, string sql, params object[] values)
    {
      using (SqliteCommand command = connection.CreateCommand())
      {
        command.CommandText = sql;
        foreach (object value in values)
          command.Parameters.Add(new SqliteParameter("u", value));
        command.ExecuteNonQuery();
      }
    }

    /// <summary>PL/SQL is not run by the stand-in.</summary>
    public static bool IsPlSql(string sql)
    {
      return PlSql.IsMatch(sql);
    }

    public static bool IsTransactionEnd(string sql)
    {
      return TransactionEnd.IsMatch(sql);
    }

    /// <summary>Rewrites the Oracle-only parts of a statement; quoted text is left alone.</summary>
    public static string Rewrite(string sql)
    {
      // CURRENT_SCHEMA is always taken here as the login user, while in Oracle ALTER SESSION SET
      // CURRENT_SCHEMA can make the two differ.
      sql = CurrentSchema.Replace(sql, "USER");
      StringBuilder result = new StringBuilder();
      int i = 0;
      while (i < sql.Length)
      {
        int quote = sql.IndexOfAny(new[] { '\'', '"' }, i);
        string plain = quote < 0 ? sql.Substring(i) : sql.Substring(i, quote - i);
        plain = SysPrefix.Replace(plain, "");
        plain = User.Replace(plain, CurrentUserSql);
        result.Append(plain);
        if (quote < 0)
          break;
        int end = sql.IndexOf(sql[quote], quote + 1);
        while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == sql[quote])
          end = sql.IndexOf(sql[quote], end + 2);
        end = end < 0 ? sql.Length : end + 1;
        result.Append(sql, quote, end - quote);
        i = end;
      }
      return result.ToString();
    }

    public static OracleException Translate(SqliteException ex)
    {
      string message = ex.Message;
      int code = 0;
      if (message.Contains("no such table"))
        code = 942;
      else if (message.Contains("no such column"))
        code = 904;
      else if (message.Contains("UNIQUE constraint failed") || message.Contains("PRIMARY KEY"))
        code = 1;
      else if (message.Contains("NOT NULL constraint failed"))
        code = 1400;
      else if (message.Contains("Insufficient parameters"))
        code = 1008;
      else if (message.Contains("syntax error"))
        code = 900;
      // The number follows Oracle's (942 for a missing table or view, 904 for an invalid
      // identifier, 1 for a unique constraint, 1400 for a null in a NOT NULL column), but the text
      // after it is SQLite's message, not Oracle's. Any other message keeps code 0.
      return new OracleException(code, string.Format("ORA-{0:00000}: {1}", code, message.Replace("\r\n", " ").Replace("\n", " ")), ex);
    }

    /// <summary>DECODE(expr, search1, result1, ..., [default]); NULL matches NULL, as in Oracle.</summary>
    [SqliteFunction(Name = "DECODE", Arguments = -1, FuncType = FunctionType.Scalar)]
    class DecodeFunction : SqliteFunction
    {
      public override object Invoke(object[] args)
      {
        int i = 1;
        for (; i + 1 < args.Length; i += 2)
          if (Same(args[0], args[i]))
            return args[i + 1];
        return i < args.Length ? args[i] : null;
      }

      static bool Same(object a, object b)
      {
        bool aNull = a == null || a is DBNull, bNull = b == null || b is DBNull;
        if (aNull || bNull)
          return aNull && bNull;
        if (a is string || b is string)
          return Convert.ToString(a) == Convert.ToString(b);
        return Convert.ToDouble(a) == Convert.ToDouble(b);
      }
    }

    [SqliteFunction(Name = "NVL", Arguments = 2, FuncType = FunctionType.Scalar)]
    class NvlFunction : SqliteFunction
    {
      public override object Invoke(object[] args)
      {
        return args[0] == null || args[0] is DBNull ? args[1] : args[0];
      }
    }

    /// <summary>XMLTYPE(text): the document is kept as its text.</summary>
    [SqliteFunction(Name = "XMLTYPE", Arguments = 1, FuncType = FunctionType.Scalar)]
    class XmlTypeFunction : SqliteFunction
    {
      public override object Invoke(object[] args)
      {
        return args[0];
      }
    }
  }
}
