/*
 * Converts Oracle object identifiers between the object arrays used by the Visual Studio data
 * tools and dotted strings. StoredProcedure, StoredFunction and PackageObject are handled here as
 * two-element arrays: a schema and a name that may be "PACKAGE.MEMBER". Other types go to the base
 * class, which uses this class's SplitIntoParts, UnformatPart and FormatPart overrides. Quoting
 * happens only when MustQuoteForDdex finds a non-plain character or a reserved word; the
 * reserved-word list is read from the connection once and cached.
 */
using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Data.AdoDotNet;
using EnvDTE;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Design;
using Devart.Common;

namespace Devart.Data.Oracle.Vs.DDEX
{
	internal class OracleDataObjectIdentifierConverter : AdoDotNetObjectIdentifierConverter
	{
		private string[] _reservedWords = null;
		private DataConnection _connection;

		public OracleDataObjectIdentifierConverter(DataConnection connection)
			: base(connection)
		{
			_connection = connection;
		}

		protected override string BuildString(string typeName, string[] identifierParts, bool forDisplay)
		{
			return base.BuildString(typeName, identifierParts, forDisplay);
		}

		/// <summary>
		/// Example: {"SCOTT", "PKG.P"} gives "SCOTT.PKG.P". With WithQuotes set, each part that
		/// MustQuoteForDdex flags is wrapped in double quotes with any embedded quotes doubled.
		/// </summary>
		public override string ConvertToString(string typeName, object[] identifier, DataObjectIdentifierFormat format)
		{
			string result;
			if (typeName == "PackageObject" || typeName == "StoredProcedure" || typeName == "StoredFunction")
			{
				string SchemaName = identifier[0] as string;
				string FullName = identifier[1] as string;

				bool withQuotes = (format & DataObjectIdentifierFormat.WithQuotes) != 0;
				SchemaName = FormatPart(typeName, SchemaName, withQuotes);
				if (FullName == null)
					FullName = "";
				string[] names = IdentifierSplitter.SplitIdentifier(FullName);
				names[0] = FormatPart(typeName, names[0], withQuotes);
				if (names.Length > 1)
					names[1] = FormatPart(typeName, names[1], withQuotes);
				if (names.Length < 2)
					result = SchemaName + "." + names[0];
				else
					result = SchemaName + "." + names[0] + "." + names[1];
			}
			else
				result = base.ConvertToString(typeName, identifier, format);
			return result;
		}

		/// <summary>
		/// Splits on dots that are outside double quotes. A doubled quote inside a quoted part is
		/// stepped over, and the quotes stay in the parts. More parts than GetIdentifierLength
		/// allows throws FormatException. The parts are then right-aligned: a four-part Column
		/// "SCOTT.EMP.ENAME" becomes [null, SCOTT, EMP, ENAME].
		/// </summary>
		protected override string[] SplitIntoParts(string typeName, string identifier)
		{
			if (typeName == null)
				throw new ArgumentNullException("typeName");

			string[] parts = null;

			int partCount = OracleDataObjectIdentifierResolver.GetIdentifierLength(typeName);
			if (partCount == -1)
				throw new NotSupportedException();

			parts = new string[partCount];
			if (identifier != null)
			{
				int parti = 0;
				int first = 0;
				int j = 0;
				char q = '\0';
				for (; j < identifier.Length; j++)
				{
					if ((identifier[j] == '"') && (q == 0))
						q = '"';
					else if ((identifier[j] == '"') && (q == '"'))
					{
						if (j < identifier.Length - 1 && identifier[j + 1] == '"')
							j++;
						else
							q = '\0';
					}
					else if (identifier[j] == '.' && q == 0)
					{
						// Checked before each write, so a fourth dot in a four-part type fails
						// here instead of overrunning the array.
						if (parti == parts.Length)
							throw new FormatException();

						parts[parti] = identifier.Substring(first, j - first);
						parti++;
						first = j + 1;
					}
				}
				if (identifier.Length > 0)
				{
					if (parti == parts.Length)
						throw new FormatException();
					parts[parti] = identifier.Substring(first);
				}
			}

			int emptyPartsCount = 0;
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (parts[i] != null)
					break;
				++emptyPartsCount;
			}

			string[] tmparr = parts;
			parts = new string[tmparr.Length];
			// Shifts the filled parts right by the count of trailing nulls, so the missing leading
			// parts end up null.
			Array.Copy(tmparr, 0, parts, emptyPartsCount, parts.Length - emptyPartsCount);

			return parts;
		}

		/// <summary>
		/// One name takes the schema from the connection string: UserId upper-cased, or SYS when
		/// connecting as SysDba. Three names put package and member back into one string, so
		/// "SCOTT.PKG.P" gives ["SCOTT", "PKG.P"].
		/// </summary>
		public override object[] ConvertToArray(string typeName, string identifier)
		{
			object[] result;
			if (typeName == "PackageObject" || typeName == "StoredProcedure" || typeName == "StoredFunction")
			{
				result = new object[2];
				string[] names = IdentifierSplitter.SplitIdentifier(identifier);
				if (names.Length < 2)
				{
					OracleConnectionStringBuilder builder = new OracleConnectionStringBuilder(_connection.DisplayConnectionString);
					string schema = builder.UserId.ToUpper();
					if (builder.ConnectMode == OracleConnectMode.SysDba)
						schema = "SYS";
					result[0] = schema;
					result[1] = DBNull.Value;
					if (names.Length > 0)
						result[1] = names[0];
					else
						result[1] = DBNull.Value;
				}
				else
				{
					result[0] = names[0];
					if (names.Length == 2)
						result[1] = names[1];
					else
						result[1] = names[1] + "." + names[2];
				}
			}
			else
				result = base.ConvertToArray(typeName, identifier);
			return result;
		}

		/// <summary>
		/// Trims the part. A part that starts with a quote must also end with one or
		/// FormatException is thrown; the outer quotes are removed and "" becomes ". For example
		/// "a""b" gives a"b.
		/// </summary>
		protected override object UnformatPart(string typeName, string identifierPart)
		{
			if (identifierPart == null)
				return null;
			string trimmed = identifierPart.Trim();
			if (trimmed.StartsWith("\""))
			{
				if (!trimmed.EndsWith("\""))
					throw new FormatException();
				return trimmed.Substring(1, trimmed.Length - 2).Replace("\"\"", "\"");
			}
			return trimmed;
		}

		protected override string FormatPart(string typeName, object identifierPart, bool withQuotes)
		{
			if (identifierPart == null)
				return string.Empty;
			if (withQuotes && MustQuoteForDdex(identifierPart.ToString()))
				return "\"" + identifierPart.ToString().Replace("\"", "\"\"") + "\"";
			return identifierPart.ToString();
		}

		/// <summary>
		/// Plain means a first character from A to Z followed only by digits, A to Z, _, # or $.
		/// Lowercase letters therefore force quoting. An empty string never needs quotes. Reserved
		/// words are compared case-insensitively.
		/// </summary>
		private bool MustQuoteForDdex(string s)
		{
			if (s.Length == 0)
				return false;

			if (s[0] < 'A' || s[0] > 'Z')
				return true;

			for (int i = 1; i < s.Length; ++i)
			{
				char c = s[i];
				if ((c < '0' || c > '9') && (c < 'A' || c > 'Z') && c != '_' && c != '#' && c != '$')
					return true;
			}

			if (_reservedWords == null)
				_reservedWords = _connection.SourceInformation["ReservedWords"].ToString().Split(',');
			foreach (string rw in _reservedWords)
			{
				if (s.Equals(rw, StringComparison.InvariantCultureIgnoreCase))
					return true;
			}

			return false;
		}
	}
}
