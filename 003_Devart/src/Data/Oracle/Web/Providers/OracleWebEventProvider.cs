/*
 * Web event provider that supplies Oracle connections and types the event details parameter as
 * Clob. It pairs that type with an unbounded details length limit.
 */
using System;
using System.Configuration.Provider;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Management;

using Devart.Common.Web.Providers;
using Devart.Data.Oracle;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
    /// OracleWebEventProvider implementation.
    /// </summary>
    public class OracleWebEventProvider : DbWebEventProvider
	{
        /// <summary>
        /// Creates a new OracleConnection.
        /// </summary>
        /// <returns>DbConnection.</returns>
        protected override DbConnection CreateConnection()
        {
            return new OracleConnection();
        }

        /// <summary>
        /// This requires a parameter named Details that is an OracleParameter, or the cast fails.
        /// </summary>
        protected override void InitializeParams(System.Data.Common.DbCommand command)
        {
            ((OracleParameter)command.Parameters["Details"]).OracleDbType = OracleDbType.Clob;
        }

        protected override int MaxDetailsLength 
        { 
            get 
            {
                // 2147483647, the largest int, is the limit reported for details text, matching
                // the Clob type set for that parameter.
                return Int32.MaxValue; 
            } 
        }
    }
}
