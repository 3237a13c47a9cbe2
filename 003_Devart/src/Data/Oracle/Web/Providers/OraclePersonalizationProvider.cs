/*
 * Personalization provider that plugs Oracle into the shared logic. It creates the connections,
 * types blob parameters and builds the common Oracle helper with this provider's ApplicationName.
 */
using System.Configuration.Provider;
using System.Data.Common;
using System.Web.Hosting;
using System.Web.Management;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

using Devart.Common;
using Devart.Common.Web.Providers;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
	/// OraclePersonalizationProvider implementation.
	/// </summary>
	public class OraclePersonalizationProvider : DbPersonalizationProvider
    {
        /// <summary>
	    /// Creates a new OracleConnection.
	    /// </summary>
	    /// <returns>DbConnection.</returns>
	    protected override DbConnection CreateConnection()
		{
            // The connection is returned without a connection string, so the caller must set one.
            return new OracleConnection();
		}

        /// <summary>
        /// Personalization blobs use Oracle Blob, not the Clob that the helper uses for Binary.
        /// </summary>
        protected override void SetBlobType(DbParameter parameter)
        {
            ((OracleParameter)parameter).OracleDbType = OracleDbType.Blob;
        }

        internal override DbAspNetCompatibilityHelper CreateHelper()
        {
            return new OracleAspNetCompatibilityHelper(this, OracleProviderFactory.Instance, ApplicationName);
        }
    }
}
