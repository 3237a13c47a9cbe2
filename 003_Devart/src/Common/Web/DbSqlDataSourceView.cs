/*
 * When Paging is Auto, each select also reports the total row count, which a separate count
 * command supplies. A derived view must hand that command to SetRecordCountCommand before
 * ExecuteSelect runs. GetRecordCount uses it once and then clears it, so every Auto select needs a
 * fresh command. Any mode other than Disabled makes the view claim it can page, sort and return a
 * total count.
 */
namespace Devart.Common.Web
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.Common;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Data source view that retrieves the total row count when paging on the database server.
	/// </summary>
	public class DbSqlDataSourceView : SqlDataSourceView
	{
		/// <summary>
		/// DbSqlDataSource.DataPagingMode reads and writes this field through the default view.
		/// </summary>
		public DataPagingMode Paging;
		private DbCommand recordCountCommand;

		protected DbSqlDataSourceView(DbSqlDataSource owner, string name, HttpContext context)
			: base(owner, name, context)
		{
		}

		protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
		{
			// The page query runs first and its result is returned unchanged, so the count query
			// is a second round trip.
			IEnumerable result = base.ExecuteSelect(arguments);
			if (Paging == DataPagingMode.Auto)
				arguments.TotalRowCount = GetRecordCount();
			return result;
		}

		private int GetRecordCount()
		{
			if (recordCountCommand == null)
				throw new InvalidOperationException("Record count command was not prepared.");

			// The connection is opened only if it was closed, and only that case closes it again.
			bool closeConnection = recordCountCommand.Connection.State == ConnectionState.Closed;
			if (closeConnection)
				recordCountCommand.Connection.Open();
			try
			{
				using (IDataReader reader = recordCountCommand.ExecuteReader())
				{
					// The count is the first column of the first row as an Int32. An empty result
					// set throws.
					if (reader.Read())
						return reader.GetInt32(0);
					throw new InvalidOperationException("Record count command does not return a result set.");
				}
			}
			finally
			{
				if (closeConnection)
					recordCountCommand.Connection.Close();
				// Cleared in finally, even on failure, so a stale command is never reused.
				recordCountCommand = null;
			}
		}

		protected void SetRecordCountCommand(DbCommand commmand)
		{
			recordCountCommand = commmand;
		}

		public override bool CanRetrieveTotalRowCount
		{
			get { return Paging != DataPagingMode.Disabled || base.CanRetrieveTotalRowCount; }
		}

		public override bool CanPage
		{
			get { return Paging != DataPagingMode.Disabled || base.CanPage; }
		}

		public override bool CanSort
		{
			get { return Paging != DataPagingMode.Disabled || base.CanSort; }
		}
	}
}
