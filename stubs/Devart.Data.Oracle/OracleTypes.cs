// Stand-ins for the provider runtime's object type description (OracleType) and for the value
// types of cursor, object, array, table and REF parameters, which generated wrappers name.
using System;
using System.Data.Common;

namespace Devart.Data.Oracle
{
  public class OracleType
  {
    OracleType(OracleDbType dbType)
    {
      DbType = dbType;
    }

    /// <summary>Object for an object type, Table or Array for a collection type.</summary>
    public OracleDbType DbType { get; private set; }

    /// <summary>Describes [owner.]name from all_types and all_coll_types.</summary>
    public static OracleType GetObjectType(string typeName, OracleConnection connection)
    {
      string[] parts = typeName.Split('.');
      OracleCommand command = new OracleCommand("SELECT t.typecode, c.coll_type FROM all_types t LEFT JOIN all_coll_types c " +
        "ON c.owner = t.owner AND c.type_name = t.type_name WHERE t.type_name = :name AND t.owner = " + (parts.Length > 1 ? ":owner" : "USER"), connection);
      command.Parameters.Add("name", OracleUtils.UnQuote(parts[parts.Length - 1]));
      if (parts.Length > 1)
        command.Parameters.Add("owner", OracleUtils.UnQuote(parts[0]));
      using (DbDataReader reader = command.ExecuteReader())
      {
        if (!reader.Read())
          throw new OracleException(4043, "ORA-04043: object " + typeName + " does not exist");
        if (reader.GetString(0) == "OBJECT")
          return new OracleType(OracleDbType.Object);
        return new OracleType(reader.GetString(1) == "TABLE" ? OracleDbType.Table : OracleDbType.Array);
      }
    }
  }

  /// <summary>The value of a cursor parameter.</summary>
  public class OracleCursor { }

  /// <summary>The value of an object type parameter.</summary>
  public class NativeOracleObject { }

  /// <summary>The value of a VARRAY parameter.</summary>
  public class NativeOracleArray { }

  /// <summary>The value of a nested table parameter.</summary>
  public class OracleArrayDataReader { }

  /// <summary>The value of a REF parameter.</summary>
  public class OracleRef { }
}
