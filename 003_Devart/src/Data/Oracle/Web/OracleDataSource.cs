namespace Devart.Data.Oracle.Web
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Data;
	using System.Data.Common;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using Devart.Common;
	using Devart.Common.Web;

	/// <summary>
	/// Represents an ADO.NET data source control that makes it possible to bind Web controls to the records in an Oracle table or to a view of an Oracle table.
	/// </summary>
	[ToolboxBitmap(typeof(OracleDataSource))]
	[Designer("Devart.Data.Oracle.Design.OracleDataSourceDesigner, Devart.Data.Oracle.Design")]
	[Description("Connect to Oracle database")]
	public class OracleDataSource : DbSqlDataSource
	{
		/// <summary>
		/// Holds the start row for server-side paging between OnSelecting and the reader call; -1
		/// means no paging is pending, so the command falls back to a plain reader.
		/// </summary>
		private int startRecord = -1;
		/// <summary>
		/// Maximum row count for the pending page; it is only read when startRecord is not -1.
		/// </summary>
		private int maximumRows = -1;

		#region Constructors

		/// <summary>
		/// OracleDataSource initializes a new instance of the OracleDataSource class.
		/// </summary>
		public OracleDataSource() : base()
		{
			// Sets the default provider so a control declared without ProviderName resolves to
			// this provider; it matches the DefaultValue on the ProviderName property.
			this.ProviderName = "Devart.Data.Oracle";
		}

		/// <summary>
		/// OracleDataSource initializes a new instance of the OracleDataSource class using the supplied connection string and select command, and the default Oracle provider invariant name.
		/// </summary>
		/// <param name="connectionString">The connection string used to access the data. </param>
		/// <param name="selectCommand">The SQL statement used to retrieve data. </param>
		public OracleDataSource(string connectionString, string selectCommand) : base(connectionString, selectCommand)
		{
			this.ProviderName = "Devart.Data.Oracle";
		}

        /// <summary>
        /// OracleDataSource initializes a new instance of the OracleDataSource class using the provider invariant-name, connection string, and select command provided.
        /// </summary>
        /// <param name="providerName">The provider's invariant name, as registered in the machine configuration file.</param>
        /// <param name="connectionString">The connection string used to access the data.</param>
        /// <param name="selectCommand">The SQL statement used to retrieve data.</param>
		public OracleDataSource(string providerName, string connectionString, string selectCommand) : base(providerName, connectionString, selectCommand)
		{
		}

		#endregion // Constructors

		#region Overrides

        /// <summary>
        /// Gets or sets the invariant name of the ADO.NET provider to be used by the OracleDataSource control.
        /// </summary>
		[Browsable(true)]
		[Category("Data")]
		[Bindable(false)]
		[DefaultValue("Devart.Data.Oracle")]
		[PersistenceMode(PersistenceMode.Attribute)]
		public override string ProviderName 
		{ 
			get { return base.ProviderName; } 
			set { base.ProviderName = value; }
		}

		/// <summary>
		/// Supplies a factory whose commands can see this control's paging fields, which is how the
		/// page window reaches the reader without changing the base SqlDataSource pipeline.
		/// </summary>
		protected override DbProviderFactory GetDbProviderFactory()
		{
			return new OpenCommandProviderFactory(this);
		}

		/// <summary>
		/// Gets or sets the SQL cache dependency used by the OracleDataSource control.
		/// </summary>
		[DefaultValue("")]
		[Editor("Devart.Data.Oracle.Design.OracleDataSourceSqlCacheDependencyEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public override string SqlCacheDependency
		{
			get { return base.SqlCacheDependency; }
			set { base.SqlCacheDependency = value; }
		}
		
		/// <summary>
		/// Gets or sets the SQL statement that the SqlDataSource control uses to retrieve data from the associated Oracle data source specified in the ConnectionString or ConnectionStrings property.
		/// </summary>
		[DefaultValue("")]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandTextEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new string SelectCommand 
		{
			get { return base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		/// <summary>
		/// Gets or sets the SQL statement that the SqlDataSource control uses to modify data in the associated Oracle data source.
		/// </summary>
		[DefaultValue("")]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandTextEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new string UpdateCommand 
		{
			get { return base.UpdateCommand;}
			set { base.UpdateCommand = value; }		
		}

		/// <summary>
		/// Gets or sets the SQL statement that the SqlDataSource control uses to add data to the underlying Oracle data source.
		/// </summary>
		[DefaultValue("")]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandTextEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new string InsertCommand 
		{
			get { return base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		/// <summary>
		/// Gets or sets the SQL statement that the SqlDataSource control uses to remove rows from the underlying Oracle data source.
		/// </summary>
		[DefaultValue("")]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandTextEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new string DeleteCommand 
		{ 
			get { return base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}
 
		/// <summary>
		/// Gets the collection of System.Web.UI.WebControls.Parameter objects that is used with the Oracle SELECT command.
		/// </summary>
		[MergableProperty(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandParametersEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new ParameterCollection  SelectParameters
		{
			get { return base.SelectParameters; }
		}
		
		/// <summary>
		/// Determines whether the OracleDataSource control will serialize the System.Web.UI.WebControls.SqlDataSource.SelectParameters property at run time.
		/// </summary>
		/// <returns>
		/// true if the collection contains parameters; otherwise, false.
		/// </returns>
		private bool ShouldSerializeSelectParameters()
		{
			return SelectParameters.Count > 0;
		}

		/// <summary>
		/// Gets the collection of System.Web.UI.WebControls.Parameter objects to pass to an UPDATE Oracle command.
		/// </summary>
		[MergableProperty(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandParametersEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new ParameterCollection  UpdateParameters
		{
			get { return base.UpdateParameters; }
		}

		/// <summary>
		/// Determines whether the OracleDataSource control will serialize the System.Web.UI.WebControls.SqlDataSource.UpdateParameters property at run time.
		/// </summary>
		/// <returns>
		/// true if the collection contains parameters; otherwise, false.
		/// </returns>
		private bool ShouldSerializeUpdateParameters()
		{
			return UpdateParameters.Count > 0;
		}

		/// <summary>
		/// Gets the collection of System.Web.UI.WebControls.Parameter objects to pass to an INSERT Oracle command.
		/// </summary>
		[MergableProperty(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandParametersEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new ParameterCollection  InsertParameters 
		{
			get { return base.InsertParameters; }
		}

		/// <summary>
		/// Determines whether the OracleDataSource control will serialize the System.Web.UI.WebControls.SqlDataSource.InsertParameters property at run time.
		/// </summary>
		/// <returns>
		/// true if the collection contains parameters; otherwise, false.
		/// </returns>
		private bool ShouldSerializeInsertParameters()
		{
			return InsertParameters.Count > 0;
		}
		
		/// <summary>
		/// Gets the collection of System.Web.UI.WebControls.Parameter objects to pass to a DELETE Oracle command.
		/// </summary>
		[MergableProperty(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Editor("Devart.Common.Design.DbSqlDataSourceCommandParametersEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new ParameterCollection  DeleteParameters 
		{
			get { return base.DeleteParameters;}
		}
		
		/// <summary>
		/// Determines whether the OracleDataSource control will serialize the System.Web.UI.WebControls.SqlDataSource.DeleteParameters property at run time.
		/// </summary>
		/// <returns>
		/// true if the collection contains parameters; otherwise, false.
		/// </returns>
		private bool ShouldSerializeDeleteParameters()
		{
			return DeleteParameters.Count > 0;
		}

		#endregion // Overrides

		#region Public Properties

		/// <summary>
		/// A connection string that an OracleDataSource control uses to connect to a data source.
		/// </summary>
		[DefaultValue("")]
		[Editor("Devart.Common.Design.DbSqlDataSourceConnectionStringEditor, Devart.Data.Oracle.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public override string ConnectionString 
		{ 
			get { return base.ConnectionString; }
			set { base.ConnectionString = value; }
		}

		#endregion

		#region Protected Properties

		/// <summary>
		/// Returns the paging-aware view so that OnSelecting can rewrite the select text and record
		/// the page window before the command runs.
		/// </summary>
		protected override SqlDataSourceView CreateDataSourceView(string viewName)	
		{
			return new OpenCommandDataSourceView(this, viewName, Context);
		}

		#endregion // Protected Properties
		
		#region Internal Classes
	
		/// <summary>
		/// this class implements OpenCommandProviderFactory for OracleDataSource
		/// </summary>
		private class OpenCommandProviderFactory : OracleProviderFactory
		{
			private readonly OracleDataSource dataSource;

			/// <summary>
			/// Keeps the owning control so that every command it creates reads the current
			/// startRecord and maximumRows.
			/// </summary>
			public OpenCommandProviderFactory(OracleDataSource dataSource)
			{
				this.dataSource = dataSource;
			}

			/// <summary>
			/// Every command created through this factory is a paging command, including commands
			/// for update, insert and delete; only reader execution is affected.
			/// </summary>
			public override DbCommand CreateCommand()
			{
				return new OpenReaderCommand(dataSource);
			}

			public override DbParameter CreateParameter()
			{
				return base.CreateParameter();
			}
		}

		/// <summary>
		/// this class implements OpenReaderCommand for OracleDataSource
		/// </summary>
		private class OpenReaderCommand : OracleCommand
		{
			private readonly OracleDataSource dataSource;
			/// <summary>
			/// Guards against re-entry: if the base paging call executes a reader on this same
			/// command, that inner call runs unpaged instead of recursing.
			/// </summary>
			private bool inOpenReader;
			public OpenReaderCommand(OracleDataSource dataSource)
			{
				this.dataSource = dataSource;
			}
			/// <summary>
			/// Picks a paged or plain reader from the owner's fields at execution time, so the
			/// fields must be set before execution and cleared afterwards.
			/// </summary>
			protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
			{
				if (inOpenReader)
					return base.ExecuteDbDataReader(behavior);

				inOpenReader = true;
				try
				{
					// For example, startRecord 20 with maximumRows 10 asks the server for rows 20
					// to 29 of the sorted query.
					if (dataSource.startRecord != -1)
						return base.ExecutePageReader(behavior, dataSource.startRecord, dataSource.maximumRows);
					else
						return base.ExecuteReader(behavior);
				}
				finally
				{
					// Reset in finally so that a failed execution does not leave the command stuck
					// in unpaged mode.
					inOpenReader = false;
				}
			}			
		}


		/// <summary>
		/// this class implements the data source view with server-side paging for OracleDataSource
		/// </summary>
		private class OpenCommandDataSourceView : DbSqlDataSourceView
		{
			private readonly OracleDataSource dataSource;

			public OpenCommandDataSourceView(OracleDataSource dataSource, string name, HttpContext context): 
				base(dataSource, name, context)
			{
				this.dataSource = dataSource;
			}

			/// <summary>
			/// Runs before the select executes. It stores the page window, prepares the count query
			/// from the unsorted text, and then replaces any ORDER BY with the requested sort.
			/// </summary>
			protected override void OnSelecting(SqlDataSourceSelectingEventArgs args)
			{			
				// Manual and Disabled modes leave the command untouched, so in Manual mode paging
				// is up to the query itself.
				if (Paging == DataPagingMode.Auto)
				{	
					if (SelectCommandType == SqlDataSourceCommandType.Text)
					{
						// These fields live on the shared control and stay set until OnSelected
						// clears them.
						dataSource.startRecord = args.Arguments.StartRowIndex;
						dataSource.maximumRows = args.Arguments.MaximumRows;

						// prepare the command that counts all records of the query
						SetRecordCountCommand(new OracleCommand("select count(*) from (" + args.Command.CommandText + ")", (OracleConnection)args.Command.Connection));
						
						// Parse SelectCommand Text.
						OracleSelectStatement selectStatement = OracleSelectStatement.Parse(args.Command.CommandText, Devart.Common.ParserBehavior.SupportAll);

						// An empty sort expression keeps the query's own ORDER BY; otherwise the
						// existing ordering is dropped and replaced, not appended to.
						if (!string.IsNullOrEmpty(args.Arguments.SortExpression))
						{
							selectStatement.OrderBy.Clear();
							selectStatement.OrderBy.Add(args.Arguments.SortExpression, false);
						}
						args.Command.CommandText = selectStatement.ToString();
					}
					else
						throw new NotSupportedException("Automatic server-side paging and sorting supported only for SqlDataSourceCommandType.Text.");
				}
				base.OnSelecting(args);
			}

			/// <summary>
			/// Clears the page window after each select, so later reader executions through this
			/// control are not paged.
			/// </summary>
			protected override void OnSelected(SqlDataSourceStatusEventArgs args)
			{
				dataSource.startRecord = dataSource.maximumRows = -1;
				
				base.OnSelected(args);
			}
		}

		#endregion Internal Classes		
	}
}
