/*
 * Adapts an ADO.NET connection, its commands, parameters and readers to the Reporting Services
 * data processing interfaces by forwarding each call to the wrapped object. The connection wrapper
 * hands out command wrappers, which create parameter wrappers and return reader wrappers, so each
 * object Reporting Services sees holds its matching ADO.NET object. Credentials are written into
 * the connection string, impersonation is ignored and integrated security is only stored.
 */
using System;
using Microsoft.ReportingServices.DataExtensions;
using RS = Microsoft.ReportingServices.DataProcessing;

namespace Devart.Common
{
	/// <summary>
	/// Presents an ADO.NET connection to Reporting Services as a data extension connection; its
	/// commands and readers are wrapped the same way.
	/// </summary>
	public abstract class ConnectionWrapper : IDbConnectionExtension
	{
		/// <summary>
		/// Owned by the wrapper: Dispose disposes it.
		/// </summary>
		private readonly System.Data.IDbConnection connection;
		private bool integratedSecurity;

		protected ConnectionWrapper(System.Data.IDbConnection connection)
		{
			this.connection = connection;
		}

		public System.Data.IDbConnection UnderlyingConnection
		{
			get { return connection; }
		}

		public abstract string LocalizedName { get; }

		public string ConnectionString
		{
			get { return connection.ConnectionString; }
			set { connection.ConnectionString = value; }
		}

		/// <summary>
		/// The value is dropped.
		/// </summary>
		public string Impersonate { set { } }

		public bool IntegratedSecurity
		{
			// Only stored and returned; it does not change the connection string.
			get { return integratedSecurity; }
			set { integratedSecurity = value; }
		}

		/// <summary>Credentials go into the connection string, so set them after ConnectionString.</summary>
		public string UserName
		{
			set { SetConnectionStringValue("User ID", value); }
		}

		public string Password
		{
			set { SetConnectionStringValue("Password", value); }
		}

		/// <summary>
		/// Rewrites the connection string with one key replaced or added and the other pairs kept,
		/// e.g. setting User ID on "Data Source=x" gives a string holding both Data Source and User
		/// ID.
		/// </summary>
		private void SetConnectionStringValue(string key, string value)
		{
			System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
			builder.ConnectionString = connection.ConnectionString;
			builder[key] = value;
			connection.ConnectionString = builder.ConnectionString;
		}

		public void Open()
		{
			connection.Open();
		}

		public void Close()
		{
			connection.Close();
		}

		public RS.IDbCommand CreateCommand()
		{
			return new CommandWrapper(connection.CreateCommand());
		}

		public void Dispose()
		{
			connection.Dispose();
		}
	}

	internal class CommandWrapper : RS.IDbCommand, RS.IDataParameterCollection
	{
		private readonly System.Data.IDbCommand command;

		public CommandWrapper(System.Data.IDbCommand command)
		{
			this.command = command;
		}

		public string CommandText
		{
			get { return command.CommandText; }
			set { command.CommandText = value; }
		}

		// The two enumerations share their values.
		public RS.CommandType CommandType
		{
			get { return (RS.CommandType)command.CommandType; }
			set { command.CommandType = (System.Data.CommandType)value; }
		}

		public RS.IDataParameterCollection Parameters
		{
			// The command is its own parameter collection, so Add goes straight to the ADO.NET
			// parameters.
			get { return this; }
		}

		int RS.IDataParameterCollection.Add(RS.IDataParameter parameter)
		{
			// Expects a parameter made by CreateParameter; any other implementation fails the cast
			// with InvalidCastException.
			return command.Parameters.Add(((ParameterWrapper)parameter).Parameter);
		}

		public RS.IDataParameter CreateParameter()
		{
			return new ParameterWrapper(command.CreateParameter());
		}

		public RS.IDataReader ExecuteReader(RS.CommandBehavior behavior)
		{
			// The reader is wrapped so Reporting Services sees only its interface; disposing the
			// wrapper disposes the reader.
			return new DataReaderWrapper(command.ExecuteReader((System.Data.CommandBehavior)behavior));
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}

	internal class ParameterWrapper : RS.IDataParameter
	{
		/// <summary>
		/// Public so the command wrapper can unwrap it when the parameter is added.
		/// </summary>
		public readonly System.Data.IDataParameter Parameter;

		public ParameterWrapper(System.Data.IDataParameter parameter)
		{
			Parameter = parameter;
		}

		public string ParameterName
		{
			get { return Parameter.ParameterName; }
			set { Parameter.ParameterName = value; }
		}

		public object Value
		{
			get { return Parameter.Value; }
			set { Parameter.Value = value; }
		}
	}

	internal class DataReaderWrapper : RS.IDataReader
	{
		private readonly System.Data.IDataReader reader;

		public DataReaderWrapper(System.Data.IDataReader reader)
		{
			this.reader = reader;
		}

		public int FieldCount
		{
			get { return reader.FieldCount; }
		}

		public string GetName(int fieldIndex)
		{
			return reader.GetName(fieldIndex);
		}

		public Type GetFieldType(int fieldIndex)
		{
			return reader.GetFieldType(fieldIndex);
		}

		public object GetValue(int fieldIndex)
		{
			return reader.GetValue(fieldIndex);
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
