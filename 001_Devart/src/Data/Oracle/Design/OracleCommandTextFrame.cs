/*
 * Supplies the Oracle-specific lists of stored procedures and tables for the command text
 * designer, along with the editor control and the connection helper it uses. GetStoredProcedures
 * and GetTables each pick one of two data dictionary queries by their flag. Each then opens the
 * connection if it is closed, clears the target list and fills it row by row with names built by
 * AddSPNamePart. With the flag set the all_* views are read across owners; with it cleared only
 * the user_* views of the connected schema are read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Devart.Common.Design;

namespace Devart.Data.Oracle.Design
{
  internal class OracleCommandTextFrame : CommandTextFrame
  {
    private IContainer components = null;

    public OracleCommandTextFrame()
    {
      InitializeComponent();
    }

    #region Component Designer generated code

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();

      base.Dispose (disposing);
    }

    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
    }

    #endregion

    protected override void GetStoredProcedures(IDbConnection conn, IList values, bool getTinyName)
    {
      string commandText;

      // With the flag set the query covers every schema visible through all_arguments and
      // all_objects. With it cleared it reads only user_arguments and user_objects and reports the
      // session user as the owner.
      if(getTinyName)
      {
        commandText = 
          @"SELECT DISTINCT(o.owner) as USERNAME,
  CASE WHEN o.object_type = 'PACKAGE' OR o.object_type = 'TYPE' THEN o.object_name
  END as PACKAGENAME,
  a.object_name as PROCNAME,
  CASE WHEN a.overload IS NOT NULL THEN ':' || a.overload END as OVERLOAD
FROM all_arguments a, all_objects o
WHERE a.object_id = o.object_id
  AND o.object_type IN ('PROCEDURE', 'FUNCTION', 'PACKAGE', 'TYPE')
  AND status != 'INVALID'
UNION
SELECT O.OWNER USERNAME, NULL PACKAGENAME, O.OBJECT_NAME PROCNAME, NULL OVERLOAD
  FROM  sys.all_objects o 
  WHERE o.OBJECT_TYPE='PROCEDURE' AND 
  NOT EXISTS ( 
    SELECT a.OBJECT_ID FROM sys.all_arguments a WHERE a.OWNER=o.OWNER AND a.OBJECT_NAME=o.OBJECT_NAME AND a.OBJECT_ID=o.OBJECT_ID
  )
ORDER BY USERNAME, PACKAGENAME, PROCNAME";
      }
      else
      {
        commandText = 
          @"SELECT DISTINCT(user) as USERNAME,
  CASE WHEN o.object_type = 'PACKAGE' OR o.object_type = 'TYPE' THEN o.object_name
  END as PACKAGENAME,
  a.object_name as PROCNAME,
  CASE WHEN a.overload IS NOT NULL THEN ':' || a.overload END as OVERLOAD
FROM user_arguments a, user_objects o
WHERE a.object_id = o.object_id
  AND o.object_type IN ('PROCEDURE', 'FUNCTION', 'PACKAGE', 'TYPE')
  AND status != 'INVALID'
UNION
SELECT DISTINCT(user) as USERNAME,
'' PACKAGENAME, O.OBJECT_NAME PROCNAME, NULL OVERLOAD
FROM  sys.user_objects o 
WHERE o.OBJECT_TYPE='PROCEDURE' AND 
status != 'INVALID' AND
NOT EXISTS ( 
  SELECT a.OBJECT_ID FROM sys.user_arguments a WHERE 
  a.OBJECT_NAME=o.OBJECT_NAME AND a.OBJECT_ID=o.OBJECT_ID
) 
ORDER BY USERNAME, PACKAGENAME, PROCNAME";
      }

      // With no connection the list is left as it was, not even cleared.
      if (conn != null)
      {
        // The connection is opened here if needed and is not closed afterwards, so it stays open
        // for later designer queries.
        if (conn.State != ConnectionState.Open)
          conn.Open();

        values.Clear();

        using (OracleCommand cmd = (OracleCommand)conn.CreateCommand())
        {
          cmd.CommandText = commandText;
          using OracleDataReader dr = cmd.ExecuteReader();

          while (dr.Read())
          {
            StringBuilder name = new StringBuilder();

            // Columns are owner, package, procedure and overload. Owner and package get a trailing
            // dot, and an empty package is skipped with its dot, so no double dot appears. For
            // example, owner SCOTT, no package, procedure GET_EMP and overload ':1' give
            // 'scott.get_emp:1' when no part is flagged as tricky.
            name = AddSPNamePart(name, dr.GetString(0), true);
            name = AddSPNamePart(name, dr.GetString(1), true);
            name = AddSPNamePart(name, dr.GetString(2), false);
            // The overload column already carries its ':' prefix from the query, so it is appended
            // as is without quoting or lowercasing.
            name.Append(dr.GetString(3));

            values.Add(name.ToString());
          }
          dr.Close();
        }
      }
    }

    /// <summary>
    /// Appends one name part to the builder and returns that same builder so calls can be chained.
    /// A null or empty part is skipped entirely, dot included. A part that
    /// HasOracleTrickyCharacters flags is wrapped in double quotes with its case kept, and any
    /// other part is lowercased.
    /// </summary>
    private static StringBuilder AddSPNamePart(StringBuilder name, string namePart, bool appendDot)
    {
      if (namePart == null || namePart == "")
        return name;

      if (OracleIdentifierRules.HasOracleTrickyCharacters(namePart))
      {
        name.Append("\"");
        name.Append(namePart);
        name.Append("\"");
      }
      else
        name.Append(namePart.ToLower());

      if (appendDot)
        name.Append(".");

      return name;
    }

    /// <summary>
    /// Uses the database tools text editor when a designer is present and supports it for this
    /// provider. Otherwise it falls back to a plain RichTextBox with word wrap turned off.
    /// </summary>
    public override Control GetControl()
    {
      string DbToolsProviderGuid = OracleDbToolsProviderHelper.Instance.DbToolsProviderGuid;
      if (designer != null && DatabaseTools.IfTextEditorSupported(designer, DbToolsProviderGuid))
        return DatabaseTools.GetControl(command == null ? null : command.Connection, designer, DbToolsProviderGuid);

      RichTextBox rt = new RichTextBox();
      rt.WordWrap = false;
      return rt;
    }
    
    protected override void GetTables(IDbConnection conn, IList values, bool getTinyName)
    {
      string commandText;

      if (getTinyName)
      {
        // DECODE blanks the owner of objects in the current schema. Since Oracle treats '' as
        // NULL, NULLS FIRST sorts those rows ahead of other schemas, then by name.
        commandText = "SELECT DECODE(Owner, SYS_CONTEXT ('USERENV', 'CURRENT_SCHEMA'), '', Owner) UserName, t1.Name FROM ( " +
          "SELECT o.Owner, o.Object_Name Name FROM sys.all_objects o, sys.all_all_tables t " +
          "WHERE o.object_name = t.table_name AND o.owner = t.owner AND t.nested = 'NO' AND t.iot_name IS NULL " +
          "AND Object_Type IN ('TABLE', 'VIEW') UNION " +
          "SELECT Owner, Object_Name Name FROM all_Objects " +
          "WHERE Object_Type IN ('VIEW') ) t1 ORDER BY 1 NULLS FIRST, 2";
      }
      else
      {
        // Here the owner is always blank, so every entry comes out as a bare table or view name
        // sorted by name.
        commandText = "select * from ( " +
          "SELECT '' UserName, o.Object_Name Name  " +
          "FROM sys.user_objects o, sys.user_all_tables t " +
          "WHERE o.object_name = t.table_name AND t.nested = 'NO' AND t.iot_name IS NULL " +
          "AND Object_Type in ('TABLE', 'VIEW') UNION " +
          "SELECT '' UserName, Object_Name Name FROM User_Objects " +
          "WHERE Object_Type in ('VIEW') ) t1 ORDER BY 2";
      }

      // Unlike GetStoredProcedures, a null connection does not stop the query from running here.
      if(conn != null && conn.State != ConnectionState.Open)
        conn.Open();

      using OracleCommand cmd = new OracleCommand(commandText);

      ((IDbCommand)cmd).Connection = conn;

      using OracleDataReader dr = cmd.ExecuteReader();

      values.Clear();

      while(dr.Read())
      {
        StringBuilder tableName = new StringBuilder();

        string dbName = dr.GetString(0);
        // A blank owner yields just the table name, and any other owner yields owner.table, with
        // each part quoted or lowercased by AddSPNamePart.
        if (dbName == "")
          tableName = AddSPNamePart(tableName, dr.GetString(1), false);
        else
        {
          tableName = AddSPNamePart(tableName, dr.GetString(0), true);
          tableName = AddSPNamePart(tableName, dr.GetString(1), false);
        }
        values.Add(tableName);
      }
      dr.Close();
    }

    /// <summary>
    /// Builds a new helper on every read, passing the designer and no project.
    /// </summary>
    protected override ConnectionHelperService ConnectionHelperService
    {
      get
      {         
        return new OracleConnectionHelperService(this.designer, (IIdeProject)null);
      }
    }
  }
}
