/*
 * Serves Oracle metadata to the Visual Studio data tools. EnumerateObjects reads a collection name
 * from parameters[0] and locks and opens the shared OracleConnection. It then builds a table by
 * hand, runs SQL over SYS.ALL_ARGUMENTS, ALL_OBJECTS, ALL_INDEXES and ALL_CONSTRAINTS, or falls
 * back to the connection's GetSchema. The SQL helpers put restriction values into quoted literals
 * through EscapeLiteral and fill a DataTable through an OracleDataAdapter. Overloaded packaged
 * routines are named "NAME:N": GetProcedures adds that suffix and GetOverload turns it back into a
 * number. GetProcedureColumns learns a procedure's result-set shape by running the procedure once
 * the user agrees.
 */
using System;
using System.Data;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using EnvDTE;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Devart.Common;
using DataException = System.Data.DataException;
using Devart.Common.Design;
using Devart.Common.Vs.DDEX;

namespace Devart.Data.Oracle.Vs.DDEX
{
  internal class OracleDataObjectEnumerator : DataObjectEnumerator
  {
    /// <summary>
    /// Bit flags for index kinds. GetStoredIndexSql uses the combined value as an index into its
    /// typeConditions array, so the numbers must match the per-index sum its SQL computes.
    /// </summary>
    private enum IndexType
    {
      NonUnique = 1,
      Unique = 2,
      PrimaryKey = 4
    }

    /// <summary>
    /// Bit flags; GetStoredProcedureSql treats neither flag and both flags alike, adding no
    /// procedure/function filter.
    /// </summary>
    private enum ProcType
    {
      Procedure = 1,
      Function = 2
    }

    /// <summary>
    /// Caption used for every message box and for the parameter editor dialog in this class.
    /// </summary>
    private const string MessageTitle = "dotConnect for Oracle";

		public override DataReader EnumerateObjects(string typeName, object[] items, object[] restrictionsObj, string sort, object[] parameters)
		{
			if (typeName == null)
				throw new ArgumentNullException("typeName");

			// parameters[0] carries the collection name that selects the branch below; a null,
			// missing-text or empty value is rejected.
			if (parameters == null || parameters[0] == null || parameters[0].ToString().Length == 0)
				throw new ArgumentNullException("parameters");

      // Runs only when the call comes from inside the DataSourceWizard Finish method, found by
      // searching the current stack trace text, and a DTE object is available. It then adds a
      // reference to the assembly holding DbCommandBase to the first active project.
      if ((System.Environment.StackTrace.IndexOf("Microsoft.VSDesigner.Data.DataSourceWizard.DataSourceWizard.Finish()")) != -1 && OracleDataProviderPackage.ApplicationObject != null)
      {
        object[] projects = (OracleDataProviderPackage.ApplicationObject as _DTE).ActiveSolutionProjects as object[];
        if (projects.Length > 0)
        {
          VsIdeProject vsIdeProject = new VsIdeProject(projects[0] as EnvDTE.Project);
          vsIdeProject.AddReference(typeof(Devart.Common.DbCommandBase).Assembly.FullName);
        }
      }

			// The provider object stays locked until the finally block, so every return below,
			// including the early ones, releases it.
			OracleConnection conn = (OracleConnection)Connection.GetLockedProviderObject();
			try
			{
				DataTable table = null;
        if (conn.State != ConnectionState.Open)
          Connection.ConnectionSupport.Open(true);
          
        string collectionName = parameters[0].ToString();
				string[] restrictions = null;
				// Each restriction is copied with "as string", so any element that is not a string
				// becomes null here.
				if (restrictionsObj != null)
				{
					restrictions = new string[restrictionsObj.Length];
					for (int i = 0; i < restrictionsObj.Length; i++)
						restrictions[i] = restrictionsObj[i] as string;
				}

				// The "root" collection is a single hand-built row describing the current
				// connection. User and Schema both hold the upper-cased UserId, and null
				// connection values become DBNull.
				if (collectionName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "root")
				{
          table = new DataTable("");
					table.Columns.Add("Server", typeof(string));
					table.Columns.Add("Sid", typeof(string));
          table.Columns.Add("User", typeof(string));
					table.Columns.Add("Schema", typeof(string));

          ArrayList values = new ArrayList();
          values.Add(conn.Server == null ? DBNull.Value : (object)conn.Server);
          values.Add(conn.Sid == null ? DBNull.Value : (object)conn.Sid);
          values.Add(conn.UserId == null ? DBNull.Value : (object)conn.UserId.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
          values.Add(conn.UserId == null ? DBNull.Value : (object)conn.UserId.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
					table.Rows.Add(values.ToArray());
          return new AdoDotNetDataTableReader(table);
				}
				// Collection names are compared after an invariant lower-casing, so "Procedures"
				// and "PROCEDURES" both reach GetProcedures.
				if (collectionName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "procedures")
					table = GetProcedures(conn, collectionName, ProcType.Procedure, restrictions);
				else if (collectionName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "functions")
					table = GetProcedures(conn, collectionName, ProcType.Function, restrictions);
				else if (collectionName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "packageprocedures")
				{
					// With only schema and package given, "%" is added as the name so
					// GetProcedures takes its three-restriction path and LIKE '%' matches every
					// member of the package.
					if (restrictions.Length == 2)
						restrictions = new string[] { restrictions[0], restrictions[1], "%" };
					table = GetProcedures(conn, collectionName, ProcType.Procedure | ProcType.Function, restrictions);
				}
				else if (collectionName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "packageobjects")
				{
					// This branch needs at least two restrictions. A null member name becomes
					// "%.%", a wildcard for package and member. A dotted value that splits into
					// one identifier gets ".%" appended so the member part matches any name.
					if (restrictions[1] == null)
						restrictions[1] = "%.%";
					else
					{
						if (HasMultipleIdentifies(restrictions[1]))
						{
							string[] identifiers = IdentifierSplitter.SplitIdentifier(restrictions[1]);
							if (identifiers.Length == 1)
								restrictions[1] = restrictions[1] + ".%";
						}
					}

					table = GetProcedures(conn, collectionName, ProcType.Procedure | ProcType.Function, restrictions);
				}
				else if (collectionName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "indexes")
					table = GetIndexes(conn, collectionName, IndexType.NonUnique | IndexType.Unique, restrictions[0], restrictions[1], restrictions[2]);
				else if (collectionName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "primarykeys")
					table = GetIndexes(conn, collectionName, IndexType.PrimaryKey, restrictions[0], restrictions[1], restrictions[2]);
				else if (collectionName.ToLower() == "procedurecolumns")
					table = GetProcedureColumns(conn, restrictions, true);
				else if (collectionName.ToLower() == "arguments")
					table = GetProcedureParameters(conn, restrictions);
				else if (collectionName == "ViewColumns" && restrictions[restrictions.Length - 1] == null)
					return null;
				else
					table = conn.GetSchema(collectionName, restrictions);

				return new AdoDotNetDataTableReader(table);
			}
			finally
			{
				Connection.UnlockProviderObject();
			}
		}

		/// <summary>
		/// Builds a query over SYS.ALL_ARGUMENTS. For each null restriction it puts the column name
		/// itself in place of a literal, so a test like OWNER= OWNER keeps that column unfiltered.
		/// Other values are unquoted with OracleUtils.UnQuote and escaped into '...' literals.
		/// </summary>
		private DataTable GetProcedureParameters(OracleConnection conn, string[] restrictions)
		{
			string owner = restrictions[0];
			if (owner == null)
				owner = "OWNER";
			else
				owner = "'" + EscapeLiteral(OracleUtils.UnQuote(owner)) + "'";

			string requestedName = restrictions[1];
			string procedureName = requestedName;
			string packageName = null;
			// A dotted name splits into package and member. For example "PKG.PROC:2" gives package
			// PKG and procedure "PROC:2", and GetOverload below trims that to PROC with overload
			// 2.
			if (procedureName != null && HasMultipleIdentifies(procedureName))
			{
				string[] identifiers = IdentifierSplitter.SplitIdentifier(procedureName);
				if (identifiers.Length > 1)
				{
					packageName = identifiers[0];
					procedureName = identifiers[1];
				}
			}
			if (packageName != null)
				packageName = "'" + EscapeLiteral(OracleUtils.UnQuote(packageName)) + "'";

			// GetOverload runs before quoting so the ":N" suffix is not part of the literal.
			// Overload 0 makes the query use OVERLOAD IS NULL, while 2 makes it use OVERLOAD = 2.
			int overload = procedureName == null ? 0 : GetOverload(ref procedureName);

			string argName = restrictions.Length > 2 ? restrictions[2] : null;

			if (procedureName == null)
				procedureName = "OBJECT_NAME";
			else
				procedureName = "'" + EscapeLiteral(OracleUtils.UnQuote(procedureName)) + "'";
			if (argName == null)
				argName = "ARGUMENT_NAME";
			else
				argName = "'" + EscapeLiteral(OracleUtils.UnQuote(argName)) + "'";

			// DATA_LEVEL = 0 keeps only top-level arguments and leaves out attribute rows of
			// composite types. Placeholder {1} appears only in the package condition appended
			// below.
			string sql = "SELECT OWNER AS \"Schema\", PACKAGE_NAME AS \"Package\", OBJECT_NAME AS \"Procedure\", OVERLOAD AS \"Overload\", ARGUMENT_NAME AS \"Name\", POSITION AS \"Position\", SEQUENCE AS \"Sequence\", DATA_TYPE AS \"DataType\", IN_OUT AS \"Direction\", DATA_LENGTH AS \"Length\", DATA_PRECISION AS \"Precision\", DATA_SCALE AS \"Scale\", DEFAULT_VALUE AS \"DefaultValue\", DEFAULT_LENGTH AS \"DefaultLength\" FROM SYS.ALL_ARGUMENTS WHERE OWNER= {0} AND OBJECT_NAME = {2} AND ARGUMENT_NAME LIKE {3} AND DATA_LEVEL = 0 AND {4} ";
			if (packageName == "%")
				sql += "AND PACKAGE_NAME IS NOT NULL ";
			else if (packageName == null)
				sql += "AND PACKAGE_NAME IS NULL ";
			else
				sql += "AND PACKAGE_NAME = {1} ";

			OracleDataAdapter adapter = new OracleDataAdapter(string.Format(sql, owner, packageName, procedureName, argName, overload > 0 ? "OVERLOAD = " + overload.ToString() : "OVERLOAD IS NULL"), conn);
			DataTable table = new DataTable("Arguments");
      adapter.Fill(table);
			
			// Each row's Procedure is replaced with the name exactly as requested, package prefix
			// and overload suffix included, so results match the caller's key.
			for (int i = 0; i < table.Rows.Count; i++)
			{
				table.Rows[i]["Procedure"] = requestedName;
			}

			return table;
		}

		/// <summary>
		/// Reads a trailing ":digits" overload suffix. Digits are read from the end with place
		/// value q. For "PROC:12" it reads 2, then 12, finds ':', cuts the name to "PROC" and
		/// returns 12. "PROC12", "PROC:", "PROC:0" and a name of only digits all return 0 and leave
		/// the name unchanged.
		/// </summary>
		internal static int GetOverload(ref string procedureName)
		{
			int overload = 0, q = 1;
			bool exist = false;
			for (int i = procedureName.Length - 1; i >= 0; i--)
			{
				if (!(procedureName[i] >= '0' && procedureName[i] <= '9'))
				{
					// A non-digit reached while the value read so far is 0 ends the scan. This
					// covers no digits at all and an all-zero suffix such as ":0".
					if (overload <= 0)
						break;
					if (procedureName[i] == ':')
					{
						procedureName = procedureName.Substring(0, i);
						exist = true;
						break;
					}
					else
					{
						overload = 0;
						break;
					}
				}
				// Adds the digit at its place value: q is 1, 10, 100 and so on, moving leftward.
				overload += Utils.ParseIntWith0(procedureName[i].ToString()) * q;
				q *= 10;
			}
			if (exist)
				return overload;
			return 0;
		}

		/// <summary>
		/// Finds a procedure's result-set columns by running it. It builds a qualified command name
		/// from the restrictions, derives its parameters, lets the user agree or fill in values,
		/// executes it and copies the reader's schema table into an 11-column result. Any failure
		/// shows an error box and returns an empty table instead of throwing.
		/// </summary>
		internal static DataTable GetProcedureColumns(OracleConnection connection, string[] restrictions, bool prompt)
		{
			DataTable table = new DataTable("ProcedureColumns");
			table.Columns.Add("User", typeof(string));
			table.Columns.Add("Package", typeof(string));
			table.Columns.Add("StoredProcedure", typeof(string));
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Position", typeof(int));
			table.Columns.Add("Length", typeof(int));
			table.Columns.Add("Precision", typeof(int));
			table.Columns.Add("Scale", typeof(int));
			table.Columns.Add("DataType", typeof(string));
			table.Columns.Add("Nullable", typeof(bool));
			table.Columns.Add("DefaultValue", typeof(bool));
			try
			{
        string intPrefix = null,
            intName = null,
            procName = null,
            realProcName = null;
        int overload = 0, cursorPos = 0;
        // Nulls in the caller's array are replaced with "" in place, so the caller sees this
        // change.
        for (int i = 0; i < restrictions.Length; i++)
          if (restrictions[i] == null)
            restrictions[i] = "";

        // Restrictions are read by count. One gives a procedure in the UserId schema. Two give
        // schema plus a name that may be "PKG.PROC". Three give schema, package and procedure.
        // Four add a zero-based cursor index. Zero throws, and the catch below reports that.
        switch (restrictions.Length)
        {
          case 0: throw new System.NotSupportedException("Not enougn restrictions for requested metadata collection.");
          case 1:
            {
              intPrefix = connection.UserId;
              realProcName = procName = restrictions[0];
              overload = GetOverload(ref procName);
              procName = QuoteIfNeed(procName);
              restrictions = new string[] { intPrefix, procName };
              break;
            }
          case 2:
            {
              intPrefix = QuoteIfNeed(restrictions[0]);
              realProcName = restrictions[1];
              if (realProcName == null)
                realProcName = "";
              string[] names = IdentifierSplitter.SplitIdentifier(realProcName);
              if (HasMultipleIdentifies(realProcName) && names.Length > 1)
              {
                intName = names[0];
                procName = names[1];
              }
              else
              {
                procName = realProcName;
                intName = "";
              }
              overload = GetOverload(ref procName);
              intName = QuoteIfNeed(intName);
              procName = QuoteIfNeed(procName);
              break;
            }
          case 3:
            {
              intPrefix = QuoteIfNeed(restrictions[0]);
              intName = restrictions[1];
              realProcName = procName = restrictions[2];
              overload = GetOverload(ref procName);
              intName = QuoteIfNeed(intName);
              procName = QuoteIfNeed(procName);
              break;
            }
          case 4:
            {
              intPrefix = QuoteIfNeed(restrictions[0]);
              intName = QuoteIfNeed(restrictions[1]);
              realProcName = procName = restrictions[2];
              overload = GetOverload(ref procName);
              procName = QuoteIfNeed(procName);
              cursorPos = Utils.ParseIntWith0(restrictions[3]);
              break;
            }
        }

        // Parts are joined with dots, empty parts are skipped and ":N" is added for an overload.
        // For example SCOTT, PKG, P and overload 2 give "SCOTT.PKG.P:2", while an empty package
        // gives "SCOTT.P".
        string prefix = intPrefix;
        if (prefix != null && prefix != "" && intName != null && intName != "")
          prefix += ".";
        prefix += intName;
        if (prefix != null && prefix != "" && procName != null && procName != "")
          prefix += ".";
        prefix += procName;
        if (overload > 0)
          prefix += ":" + overload.ToString();

        using OracleCommand cmd = new OracleCommand(prefix, connection);
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        OracleCommandBuilder.DeriveParameters(cmd);

        // With no parameters the user is only warned, and only when prompt is true. Otherwise
        // CommandEditorDialog shows the derived parameters for editing. Declining or cancelling
        // returns the still-empty table.
        if (cmd.Parameters.Count == 0)
        {
          if (prompt && MessageBox.Show("In order to obtain metadata of procedure result set it is necessary to execute the procedure, which may cause database damage.\r\n  Procedure name: " + intPrefix + "." + procName + "\r\n  Do you wish to continue?", MessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            return table;
        }
        else
        {
          CommandHolder holder = new CommandHolder();
          holder.Command = cmd;
          CommandEditorDialog parDlg = new CommandEditorDialog(holder);
          parDlg.Text = MessageTitle;
          if (parDlg.ShowDialog() == DialogResult.Cancel)
            return table;
        }

				DataTable schemaTable = null;
				OracleDataReader reader = cmd.ExecuteReader();
				try
				{
					// Calls NextResult cursorPos times to reach the requested cursor; 0 stays on
					// the first result set.
					for (int i = 0; i < cursorPos; i++)
						reader.NextResult();

					schemaTable = reader.GetSchemaTable();
				}
				finally
				{
					if (reader != null)
						reader.Dispose();
				}
				if (schemaTable != null)
				{
					foreach (DataRow row in schemaTable.Rows)
					{
						// Column order here must match the columns added at the top. DefaultValue
						// is typed bool but is always left DBNull.
						object[] objArr = new object[11];
						objArr[0] = intPrefix;
						objArr[1] = intName;
						objArr[2] = realProcName;
						objArr[3] = row["ColumnName"];
						objArr[4] = row["ColumnOrdinal"];
						objArr[5] = row["ColumnSize"];
						objArr[6] = row["NumericPrecision"];
						objArr[7] = row["NumericScale"];
						objArr[8] = row["DataType"];
						objArr[9] = row["AllowDBNull"];
						objArr[10] = DBNull.Value;
						table.Rows.Add(objArr);
					}
				}
			}
			catch (Exception ex)
			{
        MessageBox.Show(ex.Message, MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Rows added before the failure are cleared, so the caller never gets a partial
				// list.
				table.Rows.Clear();
			}
			return table;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a SQL '...' literal; null passes
		/// through as null.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Returns "" for a null schema. Otherwise it returns an equality test, with " AND" in
		/// front when addAND is true. For example ("SCOTT", "I.OWNER", true) gives " AND I.OWNER=
		/// 'SCOTT' ".
		/// </summary>
		private static string GetShemaWhereClouse(string schemaName, string fieldName, bool addAND)
		{
			if (schemaName == null)
				return "";

			string clause = " " + fieldName + "= '" + EscapeLiteral(schemaName) + "' ";
			if (addAND)
				clause = " AND" + clause;
			return clause;
		}

		/// <summary>
		/// The SQL merges ALL_INDEXES, scored 1 for non-unique and 2 for unique, with primary key
		/// constraints, scored 4, and sums the scores per name. A unique index sharing its name
		/// with the primary key sums to 6. typeConditions[flags] then filters that sum: 1 gives "IN
		/// (1,5)", 3 gives "IN(1, 2)" and 4 gives "&gt; 3".
		/// </summary>
		private static string GetStoredIndexSql(IndexType indexType, string schemaName, string tableName, string indexName)
		{
			string sql = "select U.* From ( select * From ( select   SCHEMA_NAME \"Schema\", TABLE_NAME \"Table\", TABLE_OWNER \"TableSchema\",   INDEX_NAME \"Name\",   Sum(INDEX_TYPE) \"IndexType\", SORT_ORDER \"Order\"from ( SELECT   OWNER SCHEMA_NAME, I.TABLE_NAME, I.TABLE_OWNER,   I.INDEX_NAME,   DECODE(I.UNIQUENESS, 'UNIQUE', 2, 1   ) INDEX_TYPE,   'A' SORT_ORDER   FROM ALL_INDEXES I   WHERE {0} 1=1  UNION SELECT   I.OWNER SCHEMA_NAME, I.TABLE_NAME, I.OWNER TABLE_OWNER,   I.CONSTRAINT_NAME INDEX_NAME,   4 INDEX_TYPE,   'A' SORT_ORDER  FROM SYS.ALL_CONSTRAINTS I WHERE {0}     (I.CONSTRAINT_TYPE = 'P') ) group by   SCHEMA_NAME, TABLE_NAME, TABLE_OWNER,   INDEX_NAME,   SORT_ORDER ) {1} ) U ";

			string[] typeConditions = new string[] { "", "IN (1,5)", "IN (2,6)", " IN(1, 2)", "> 3", "<> 2", "<> 1" };

			string filter = "";
			string typeFilter = "";

			// Table name is matched with LIKE, so it may carry wildcards; schema and index name
			// below use equality.
			if (tableName != null && tableName.Length > 0)
				filter = "I.TABLE_NAME LIKE '" + EscapeLiteral(tableName) + "'";

			switch (indexType)
			{
				case 0:
				// Zero and all three flags together need no type filter, which also keeps index 7
				// out of typeConditions.
				case IndexType.NonUnique | IndexType.Unique | IndexType.PrimaryKey:
					break;

				default:
					typeFilter = " where \"IndexType\" " + typeConditions[(int)indexType] + " ";
					break;
			}


			filter += OracleDataObjectEnumerator.GetShemaWhereClouse(schemaName, "I.OWNER", filter != "");
			if (indexName != null)
				filter += OracleDataObjectEnumerator.GetShemaWhereClouse(indexName, "I.INDEX_NAME", filter != "");

			// {0} sits right before "1=1" and before the constraint-type test in the SQL, so a
			// non-empty filter must end in AND.
			if (filter != "")
				filter += " AND ";
			return String.Format(sql, filter, typeFilter);
		}

		/// <summary>
		/// Fills three slots: an optional standalone-procedure UNION prefix, a WHERE on owner and
		/// name, and a HAVING on argument position and package. Example: Function, schema SCOTT, no
		/// package, name "F%" gives WHERE OWNER='SCOTT' AND object_name LIKE 'F%' HAVING
		/// MIN(POSITION)=0 AND PACKAGE_NAME IS NULL.
		/// </summary>
		private static string GetStoredProcedureSql(ProcType procType, string schemaName, string packageName, string procedureName)
		{
			const string sql = "{0} SELECT OWNER \"Schema\", PACKAGE_NAME \"Package\", OBJECT_NAME \"Name\", OVERLOAD \"Overload\"  FROM sys.all_arguments {1} GROUP BY OWNER, OBJECT_NAME, PACKAGE_NAME, OVERLOAD {2} ";
			string standaloneSql = "";
			if ((procType & (ProcType.Procedure | ProcType.Function)) == 0 || (procType & ProcType.Procedure) > 0)
			{
				if (packageName == null)
				{
					// Procedures with no rows in all_arguments are picked up from all_objects
					// through the NOT EXISTS test. This happens only when procedures are asked for
					// and no package is given.
					standaloneSql = "SELECT O.OWNER \"Schema\", '' \"Package\", O.OBJECT_NAME \"Name\", NULL \"Overload\"  FROM  sys.all_objects o   WHERE o.OBJECT_TYPE='PROCEDURE' AND ";
					if (procedureName != null && procedureName.Length > 0)
						standaloneSql += " o.object_name LIKE '" + EscapeLiteral(procedureName) + "' AND ";
					if (schemaName != null)
						standaloneSql += " o.OWNER='" + EscapeLiteral(schemaName) + "' AND ";

					standaloneSql +=
						@"  NOT EXISTS (     SELECT a.OBJECT_ID FROM sys.all_arguments a WHERE a.OWNER=o.OWNER AND a.OBJECT_NAME=o.OBJECT_NAME AND a.OBJECT_ID=o.OBJECT_ID   )   UNION ";
				}
			}

			string whereClause = "";
			if (schemaName != null)
				whereClause = " OWNER='" + EscapeLiteral(schemaName) + "' ";

			if (procedureName != null && procedureName.Length > 0)
			{
				if (whereClause != "")
					whereClause += " AND ";
				whereClause += " object_name LIKE '" + EscapeLiteral(procedureName) + "' ";
			}
			if (whereClause != "")
				whereClause = " WHERE " + whereClause;


			string havingClause;
			// Position 0 in ALL_ARGUMENTS holds a function's return value, so MIN(POSITION)=0
			// selects functions and =1 selects procedures that have arguments.
			if ((procType & (ProcType.Procedure | ProcType.Function)) == 0 ||
				(procType & (ProcType.Procedure | ProcType.Function)) == (ProcType.Procedure | ProcType.Function))
			{
				havingClause = "";
			}
			else if ((procType & ProcType.Procedure) != 0)
			{
				havingClause = " MIN(POSITION)=1  ";
			}
			else
			{
				havingClause = " MIN(POSITION)=0  ";
			}

			if (havingClause != "")
				havingClause += " AND ";

			// The package condition is always added, so the HAVING clause is never empty. "%"
			// means any package, null means standalone, and any other value is matched with LIKE.
			if (packageName == "%")
				havingClause += " PACKAGE_NAME IS NOT NULL ";
			else if (packageName == null)
				havingClause += " PACKAGE_NAME IS NULL ";
			else
				havingClause += " PACKAGE_NAME LIKE '" + EscapeLiteral(packageName) + "' ";

			if (havingClause != "")
				havingClause = " HAVING " + havingClause;

			return string.Format(sql, standaloneSql, whereClause, havingClause);
		}

		/// <summary>
		/// Reads restrictions by count. One is the schema only. Two give schema and name, except
		/// that for "packageobjects" the second is "PKG.NAME" or a package name alone. Three or
		/// more give schema, package and name.
		/// </summary>
		private static DataTable GetProcedures(OracleConnection connection, string tableName, ProcType procType, string[] restrictions)
		{
			string schemaName = restrictions[0];
			string packageName;
			string sName;
			if (restrictions.Length == 1)
			{
				packageName = null;
				sName = null;
			}
			else if (restrictions.Length == 2)
			{
				packageName = null;
				sName = restrictions[1];
				if (tableName.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "packageobjects")
				{
					if (sName != null && HasMultipleIdentifies(sName))
					{
						string[] names = IdentifierSplitter.SplitIdentifier(sName);
						if (names.Length > 1)
						{
							packageName = names[0];
							sName = names[1];
						}
					}
					else
					{
						packageName = restrictions[1];
						sName = null;
					}
				}
			}
			else
			{
				packageName = restrictions[1];
				sName = restrictions[2];
			}

			OracleDataAdapter adapter = new OracleDataAdapter(OracleDataObjectEnumerator.GetStoredProcedureSql(procType, schemaName, packageName, sName), connection);
			DataTable table = new DataTable(tableName);
			adapter.Fill(table);

			table.Columns.Add("FullName");

			for (int i = 0, j = table.Rows.Count; i < j; i++)
			{
				DataRow row = table.Rows[i];
				if (row["Package"] != DBNull.Value)
				{
					// A packaged row with an overload gets ":N" added to its name, for example P
					// with overload "2" becomes "P:2". GetOverload can later read it back.
					string overload = row["Overload"] as string;
					if (overload != null)
					{
						string name = row["Name"] as string;
						row["Name"] = name + ":" + overload;
						if (i > 0 && (table.Rows[i - 1]["Overload"] as string) == "1" && (table.Rows[i - 1]["Name"] as string) == name
							&& (table.Rows[i - 1]["Package"] as string) == (row["Package"] as string)
							&& (table.Rows[i - 1]["Schema"] as string) == (row["Schema"] as string))
							table.Rows[i - 1]["Name"] = table.Rows[i - 1]["Name"] + ":1";
					}
				}
				// FullName is set only for packaged rows, e.g. "PKG.P:2"; other rows leave it
				// DBNull.
				if (row["Package"] != DBNull.Value)
					row["FullName"] = row["Package"] + "." + row["Name"];
			}
			return table;
		}

		/// <summary>
		/// True only when the name has a dot and the text before the first dot needs no quoting by
		/// OracleUtils.NeedQuote. A dot inside a part that needs quoting is not read as a
		/// separator.
		/// </summary>
		private static bool HasMultipleIdentifies(string procedureName)
		{
      if (procedureName.IndexOf('.') < 0)
        return false;
      string[] names = procedureName.Split('.');
      return !OracleUtils.NeedQuote(names[0]);
		}

		private static DataTable GetIndexes(OracleConnection connection, string dataSetName, IndexType indexType, string schemaName, string tableName, string indexName)
		{
			OracleDataAdapter adapter = new OracleDataAdapter(OracleDataObjectEnumerator.GetStoredIndexSql(indexType, schemaName, tableName, indexName), connection);
			DataTable table = new DataTable(dataSetName);
			adapter.Fill(table);
			return table;
		}

		/// <summary>
		/// Maps a type name, compared case-insensitively, to a default value. Character types give
		/// string.Empty, numeric types give 0, date and time types give DateTime.MinValue, and
		/// anything else gives null.
		/// </summary>
		private static object GetDefaultValue(string OracleTypeName)
		{
			object result = null;
			switch (OracleTypeName.ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
				case "varchar":
				case "varcharacter":
				case "char":
				case "test":
				case "char varying":
				case "character":
				case "character varying":
				case "longtext":
				case "mediumtext":
				case "national char":
				case "nchar":
				case "text":
				case "tinytext":
				case "set":
				case "enum":
					result = string.Empty;
					break;
				case "year":
				case "int":
				case "integer":
				case "mediumint":
				case "numeric":
				case "smallint":
				case "tinyint":
				case "long":
				case "bigint":
				case "bit":
				case "decimal":
				case "dec":
				case "real":
				case "double":
				case "double precision":
				case "fixed":
					result = 0;
					break;
				case "date":
				case "timestamp":
				case "time":
					result = DateTime.MinValue;
					break;
				default:
					result = null;
					break;
			}
			return result;
		}

		/// <summary>
		/// Wraps the name in double quotes only when OracleUtils.NeedQuote says so; the text inside
		/// is not changed.
		/// </summary>
		internal static string QuoteIfNeed(string name)
		{
			if (OracleUtils.NeedQuote(name))
				return "\"" + name + "\"";
			return name;
		}
	}
}
