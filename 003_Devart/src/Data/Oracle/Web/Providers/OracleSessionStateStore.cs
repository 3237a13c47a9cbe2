/*
 * Session state store over the Oracle provider factory. It overrides only parameter typing and
 * creates no helper. It has no Guid case, so a Guid falls through to the generic DbType and its
 * value is passed unconverted.
 */
using System;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.SessionState;

using Devart.Common;
using Devart.Common.Web.Providers;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
    /// OracleSessionStateStore implementation.
    /// </summary>
    public sealed class OracleSessionStateStore : DbSessionStateStore
    {
	    /// <summary>
	    /// Initializes a new instance of the <see cref="OracleSessionStateStore"/> class. 
	    /// </summary>
        public OracleSessionStateStore()
            : base("OracleSessionStateStore", "dotConnect for Oracle Session State Store provider", OracleProviderFactory.Instance)
	    {
	    }

        protected override void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
			OracleParameter oracleParam = (OracleParameter)parameter;
			// DateTime maps to TimeStamp and Binary to Clob. Every other type, Guid included,
			// keeps its generic DbType.
			switch (dbType)
			{
				case DbType.DateTime:
					oracleParam.OracleDbType = OracleDbType.TimeStamp;
					break;
				case DbType.Binary:
					oracleParam.OracleDbType = OracleDbType.Clob;
					break;
				default:
					oracleParam.DbType = dbType;
					break;
			}
            // The value is assigned as is, including null or DBNull.
            oracleParam.Value = value;
        }
	}
}
