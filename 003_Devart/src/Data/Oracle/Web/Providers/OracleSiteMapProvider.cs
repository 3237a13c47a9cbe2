/*
 * Site map provider whose only Oracle-specific part is creating OracleConnection objects for the
 * shared site map logic.
 */
using System.Data.Common;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Web;
using System.Web.Caching;
using System.Web.Compilation;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.Util;

using Devart.Common.Web.Providers;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
	/// OracleSiteMapProvider implementation.
	/// </summary>
    public class OracleSiteMapProvider : DbSiteMapProvider
    {
        /// <summary>
        /// Creates a new OracleConnection.
        /// </summary>
        /// <returns>DbConnection.</returns>
        protected override DbConnection CreateConnection()
        {
            // The connection is returned without a connection string.
            return new OracleConnection();
        }        
    }
}
