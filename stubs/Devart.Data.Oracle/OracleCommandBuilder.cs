// Stand-in for the provider runtime's OracleCommandBuilder: builds update commands from a select,
// and derives a command's parameters from the dictionary (all_arguments) or from its text.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Devart.Data.Oracle
{
  [System.ComponentModel.Designer("Devart.Data.Oracle.Design.OracleCommandBuilderDesigner, Devart.Data.Oracle.Design")]
  public class OracleCommandBuilder : DbCommandBuilder
  {
    static readonly Regex Placeholder = new Regex(@"'[^']*'|""[^""]*""|(?<!:):([A-Za-z_]\w*)");

    public OracleCommandBuilder()
    {
      QuotePrefix = "\"";
      QuoteSuffix = "\"";
    }

    public OracleCommandBuilder(OracleDataAdapter adapter) : this()
    {
      DataAdapter = adapter;
    }

    public new OracleDataAdapter DataAdapter { get { return (OracleDataAdapter)base.DataAdapter; } set { base.DataAdapter = value; } }

    /// <summary>
    /// Empty in this stub, so no type, size or other column detail from the schema row is applied
    /// to generated parameters, as a real builder does.
    /// </summary>
    protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
    protected override string GetParameterName(int parameterOrdinal) { return "p" + parameterOrdinal; }
    protected override string GetParameterName(string parameterName) { return parameterName; }
    protected override string GetParameterPlaceholder(int parameterOrdinal) { return ":p" + parameterOrdinal; }

    protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
    {
      OracleDataAdapter oracleAdapter = (OracleDataAdapter)adapter;
      if (oracleAdapter == DataAdapter)
        oracleAdapter.RowUpdating -= OnRowUpdating;
      else
        oracleAdapter.RowUpdating += OnRowUpdating;
    }

    void OnRowUpdating(object sender, RowUpdatingEventArgs e)
    {
      RowUpdatingHandler(e);
    }

    /// <summary>
    /// Fills the command's parameters: for a stored procedure ([owner.][package.]name) from
    /// all_arguments, position 0 being a function's result; for text, from its :placeholders.
    /// </summary>
    public static void DeriveParameters(OracleCommand command)
    {
      command.Parameters.Clear();
      if (command.CommandType != CommandType.StoredProcedure)
      {
        List<string> names = new List<string>();
        foreach (Match match in Placeholder.Matches(command.CommandText))
          if (match.Groups[1].Success && !names.Exists(n => string.Equals(n, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
            names.Add(match.Groups[1].Value);
        foreach (string name in names)
          command.Parameters.Add(new OracleParameter(name, OracleDbType.VarChar));
        return;
      }
      // name:n names the n-th overload of a packaged procedure.
      string text = command.CommandText;
      int colon = text.LastIndexOf(':');
      string overload = colon > 0 ? text.Substring(colon + 1) : null;
      string[] parts = (colon > 0 ? text.Substring(0, colon) : text).Split('.');
      string name1 = parts.Length > 1 ? parts[parts.Length - 2] : null;
      const string sql = "SELECT argument_name, position, data_type, in_out, data_length FROM all_arguments " +
        "WHERE object_name = upper(:name) AND data_level = 0 AND (:overload IS NULL OR overload = :overload) AND (" +
        "(:parts = 1 AND owner = USER AND package_name IS NULL) OR " +
        "(:parts = 2 AND ((owner = USER AND package_name = upper(:p1)) OR (owner = upper(:p1) AND package_name IS NULL))) OR " +
        "(:parts = 3 AND owner = upper(:p0) AND package_name = upper(:p1))) ORDER BY sequence";
      OracleCommand select = new OracleCommand(sql, command.Connection);
      select.Parameters.Add("name", parts[parts.Length - 1]);
      select.Parameters.Add("parts", parts.Length);
      select.Parameters.Add("overload", (object)overload ?? DBNull.Value);
      select.Parameters.Add("p0", parts[0]);
      select.Parameters.Add("p1", (object)name1 ?? DBNull.Value);
      using (DbDataReader reader = select.ExecuteReader())
      {
        while (reader.Read())
        {
          if (reader.IsDBNull(0) && reader.GetInt32(1) != 0)
            continue; // a procedure without arguments has one row with no name
          OracleParameter parameter = new OracleParameter(reader.GetInt32(1) == 0 ? "RESULT" : reader.GetString(0), TypeOf(reader.GetString(2)));
          string inOut = reader.IsDBNull(3) ? "IN" : reader.GetString(3);
          parameter.Direction = reader.GetInt32(1) == 0 ? ParameterDirection.ReturnValue
            : inOut == "OUT" ? ParameterDirection.Output : inOut == "IN/OUT" ? ParameterDirection.InputOutput : ParameterDirection.Input;
          if (!reader.IsDBNull(4))
            parameter.Size = reader.GetInt32(4);
          command.Parameters.Add(parameter);
        }
      }
    }

    static OracleDbType TypeOf(string dataType)
    {
      switch (dataType)
      {
        case "CHAR": return OracleDbType.Char;
        case "NCHAR": return OracleDbType.NChar;
        case "NVARCHAR2": return OracleDbType.NVarChar;
        case "INTEGER": case "BINARY_INTEGER": case "PLS_INTEGER": return OracleDbType.Integer;
        case "NUMBER": return OracleDbType.Number;
        case "FLOAT": case "BINARY_FLOAT": return OracleDbType.Float;
        case "BINARY_DOUBLE": return OracleDbType.Double;
        case "DATE": return OracleDbType.Date;
        case "TIMESTAMP": return OracleDbType.TimeStamp;
        case "CLOB": return OracleDbType.Clob;
        case "NCLOB": return OracleDbType.NClob;
        case "BLOB": return OracleDbType.Blob;
        case "BFILE": return OracleDbType.BFile;
        case "RAW": return OracleDbType.Raw;
        case "LONG": return OracleDbType.Long;
        case "LONG RAW": return OracleDbType.LongRaw;
        case "ROWID": return OracleDbType.RowId;
        case "REF CURSOR": return OracleDbType.Cursor;
        case "PL/SQL BOOLEAN": return OracleDbType.Boolean;
        case "OBJECT": return OracleDbType.Object;
        case "TABLE": case "PL/SQL TABLE": return OracleDbType.Table;
        case "VARRAY": return OracleDbType.Array;
        case "REF": return OracleDbType.Ref;
        default: return OracleDbType.VarChar;
      }
    }
  }
}
