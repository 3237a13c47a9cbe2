namespace Devart.Common.Web
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Represents a SqlDataSource control that can page query data on the database server.
	/// </summary>
	public class DbSqlDataSource : SqlDataSource
	{
		/// <summary>
		/// Initializes a new instance of the DbSqlDataSource class.
		/// </summary>
		public DbSqlDataSource()
		{
			// Uses an Original_ prefix for old-value parameter names; update and delete commands
			// must name their original-value parameters to match.
			OldValuesParameterFormatString = "Original_{0}";
		}

		/// <summary>
		/// Initializes a new instance of the DbSqlDataSource class using the supplied connection string and select command.
		/// </summary>
		/// <param name="connectionString">The connection string used to access the data.</param>
		/// <param name="selectCommand">The SQL statement used to retrieve data.</param>
		public DbSqlDataSource(string connectionString, string selectCommand) : base(connectionString, selectCommand)
		{
			OldValuesParameterFormatString = "Original_{0}";
		}

		/// <summary>
		/// Initializes a new instance of the DbSqlDataSource class using the provider invariant-name, connection string, and select command provided.
		/// </summary>
		/// <param name="providerName">The provider's invariant name.</param>
		/// <param name="connectionString">The connection string used to access the data.</param>
		/// <param name="selectCommand">The SQL statement used to retrieve data.</param>
		public DbSqlDataSource(string providerName, string connectionString, string selectCommand) : base(providerName, connectionString, selectCommand)
		{
			OldValuesParameterFormatString = "Original_{0}";
		}

		/// <summary>
		/// Gets or sets how query data is paged on the database server.
		/// </summary>
		[Browsable(true)]
		[Category("Data")]
		[Bindable(false)]
		[DefaultValue(DataPagingMode.Disabled)]
		[PersistenceMode(PersistenceMode.Attribute)]
		[Description("Determines how query data is paged on the database server.")]
		public DataPagingMode DataPagingMode
		{
			// Stored on the default view rather than on the control, so the view's Paging field is
			// the single source of truth and the cast assumes the view derives from
			// DbSqlDataSourceView.
			get { return ((DbSqlDataSourceView)GetView(string.Empty)).Paging; }
			set { ((DbSqlDataSourceView)GetView(string.Empty)).Paging = value; }
		}
	}
}
