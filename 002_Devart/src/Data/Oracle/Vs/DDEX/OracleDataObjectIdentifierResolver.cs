/*
 * Tells the Visual Studio data tools how many parts an Oracle object identifier has for each
 * object type. GetIdentifierLength returns -1 for unknown types, and the identifier converter
 * turns that into NotSupportedException. IObjectWithSite lets the host replace the stored
 * DataConnection through SetSite, while GetSite is not supported and throws.
 */
using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;

namespace Devart.Data.Oracle.Vs.DDEX
{
  internal class OracleDataObjectIdentifierResolver : DataObjectIdentifierResolver, IObjectWithSite
  {
    private DataConnection connection;

    public OracleDataObjectIdentifierResolver(DataConnection connection)
    {
      this.connection = connection;
    }

    void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
    {
      ppvSite = IntPtr.Zero;
      throw new NotSupportedException();
    }

    void IObjectWithSite.SetSite(Object pUnkSite)
    {
      // The site object is cast directly to DataConnection, so any other site type throws
      // InvalidCastException.
      connection = (DataConnection)pUnkSite;
    }

    internal static int GetIdentifierLength(string typeName)
    {
      switch (typeName)
      {
        case "":
          return 0;
        case "User":
          return 1;
        case "Table":
        case "View":
        case "StoredProcedure":
        case "StoredFunction":
        case "Function":
        case "Trigger":
        case "Package":
        case "PackageBody":
        case "Synonym":
        case "Sequence":
          return 2;
        case "Column":
        case "Index":
        case "PrimaryKey":
        case "UniqueKey":
        case "ForeignKey":
        case "ViewColumn":
        case "StoredProcedureParameter":
        case "StoredProcedureColumn":
        case "FunctionParameter":
        case "FunctionColumn":
        case "PackageObject":
          return 4;
        case "IndexColumn":
        case "ForeignKeyColumn":
          return 5;
        default:
          return -1;
      }
    }
  }
}
