// Stand-in for the provider runtime's OracleDataReader: reads the rows of the SQLite statement
// that an OracleCommand ran.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Devart.Data.Oracle
{
  public class OracleDataReader : DbDataReader
  {
    readonly SqliteDataReader reader;
    readonly SqliteCommand command;
    readonly OracleConnection closeConnection;

    internal OracleDataReader(SqliteDataReader reader, SqliteCommand command, OracleConnection closeConnection)
    {
      this.reader = reader;
      this.command = command;
      this.closeConnection = closeConnection;
    }

    public override void Close()
    {
      if (reader.IsClosed)
        return;
      reader.Close();
      command.Dispose();
      if (closeConnection != null)
        closeConnection.Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Close();
      base.Dispose(disposing);
    }

    public override bool Read()
    {
      try
      {
        return reader.Read();
      }
      catch (SqliteException ex)
      {
        throw OracleDialect.Translate(ex);
      }
    }

    public override bool NextResult() { return reader.NextResult(); }
    public override int Depth { get { return 0; } }
    public override bool IsClosed { get { return reader.IsClosed; } }
    public override int RecordsAffected { get { return reader.RecordsAffected; } }
    public override bool HasRows { get { return reader.HasRows; } }
    public override int FieldCount { get { return reader.FieldCount; } }
    public override object this[int ordinal] { get { return GetValue(ordinal); } }
    public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
    public override string GetName(int ordinal) { return reader.GetName(ordinal); }
    public override int GetOrdinal(string name) { return reader.GetOrdinal(name); }
    public override string GetDataTypeName(int ordinal) { return reader.GetDataTypeName(ordinal); }
    public override Type GetFieldType(int ordinal) { return reader.GetFieldType(ordinal); }
    public override object GetValue(int ordinal) { return reader.GetValue(ordinal); }
    public override int GetValues(object[] values) { return reader.GetValues(values); }
    public override bool IsDBNull(int ordinal) { return reader.IsDBNull(ordinal); }
    public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
    public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
    public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
    public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
    public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
    public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
    public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
    public override Guid GetGuid(int ordinal) { object value = GetValue(ordinal); return value is byte[] ? new Guid((byte[])value) : new Guid(Convert.ToString(value)); }
    public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
    public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
    public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
    public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
    public override DataTable GetSchemaTable() { return reader.GetSchemaTable(); }
    public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
  }
}
