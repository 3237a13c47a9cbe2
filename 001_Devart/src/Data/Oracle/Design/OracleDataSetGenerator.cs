/*
 * Supplies the adapter and table type names that generated data-set code should use. It also
 * rewrites the generated code for cursor parameters so that they are typed through the provider's
 * own type enum rather than the generic DbType.
 */
using System.Data;
using System.CodeDom;
using System.Data.Common;
using System.Runtime.InteropServices;
using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
  [GuidAttribute("A784636A-1C5D-EB37-5CDD-3340E4CF3515")]
  public sealed class OracleDataSetGenerator : DataSetGenerator
  {
    protected override string GetAdapterFullName()
    {
      return "Devart.Data.Oracle.OracleDataAdapter";
    }

    protected override string GetTableFullName()
    {
      return "Devart.Data.Oracle.OracleDataTable";
    }

    protected override void HandleParameter(DbParameter param, CodeStatementCollection resultStatements)
    {
      OracleParameter oraParam = (OracleParameter)param;
      // Parameters of any other type keep their generated statements unchanged.
      if (oraParam.OracleDbType == OracleDbType.Cursor)
      {
        // change parameter DbType = DbType.Cursor to OracleType = OracleType.Cursor 
        foreach (CodeStatement statement in resultStatements)
        {
          CodeAssignStatement assignStatement = statement as CodeAssignStatement;
          if (assignStatement != null)
          {
            CodePropertyReferenceExpression leftPropRef = assignStatement.Left as  CodePropertyReferenceExpression;
            if (leftPropRef != null && leftPropRef.PropertyName == "DbType")
            {
              leftPropRef.PropertyName = "OracleDbType";
              // The right side becomes a static field reference named after the enum value, for
              // example OracleDbType.Cursor.
              assignStatement.Right = new CodeFieldReferenceExpression(
                new CodeTypeReferenceExpression(typeof(OracleDbType)), oraParam.OracleDbType.ToString());
              // Only the first matching DbType assignment is rewritten; the loop stops there.
              break;
            }
          }
        }
      }
    }
  }
}
