namespace Devart.Common.Web
{
	/// <summary>
	/// Specifies how query data is paged on the database server.
	/// </summary>
	public enum DataPagingMode
	{
		Disabled = 0,
		/// <summary>
		/// The data source rewrites the select command to page, sort and count on the server.
		/// </summary>
		Auto = 1,
		/// <summary>
		/// Capabilities are advertised, but the query text is not rewritten.
		/// </summary>
		Manual = 2,
	}
}
