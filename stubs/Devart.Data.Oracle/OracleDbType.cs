// Stand-in for the provider runtime's OracleDbType: the Oracle types that the project's files name.
namespace Devart.Data.Oracle
{
  public enum OracleDbType
  {
    Array, BFile, Blob, Boolean, Char, Clob, Cursor, Date, Double, Float, Integer, IntervalDS, IntervalYM,
    Long, LongRaw, NChar, NClob, Number, NVarChar, Object, Raw, Ref, RefCursor, RowId, Table, TimeStamp,
    TimeStampLTZ, TimeStampTZ, VarChar
  }
}
