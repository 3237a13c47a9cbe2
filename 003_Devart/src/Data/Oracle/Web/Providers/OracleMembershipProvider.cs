/*
 * Membership provider that runs the shared provider logic over the Oracle provider factory. It
 * builds the common Oracle helper and also overrides the same parameter and field hooks with
 * identical mappings. GUIDs travel as Raw bytes, DateTime as TimeStamp and Binary as Clob.
 */
using System;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Web;
using System.Web.Configuration;
using System.Web.Management;
using System.Web.Security;

using Devart.Common.Web.Providers;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
    /// OracleMembershipProvider implementation.
    /// </summary>
    public sealed class OracleMembershipProvider : DbMembershipProvider
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="OracleMembershipProvider"/> class. 
        /// </summary>
        public OracleMembershipProvider() : 
            base("OracleMembershipProvider", "dotConnect for Oracle membership provider", OracleProviderFactory.Instance)
	    {
	    }

        /// <summary>
        /// Each call returns a new helper bound to this provider and its current ApplicationName.
        /// </summary>
        internal override DbAspNetCompatibilityHelper CreateHelper()
        {
            return new OracleAspNetCompatibilityHelper(this, OracleProviderFactory.Instance, ApplicationName);
        }

        protected override object ReadField(IDataReader reader, int i, DbType dbType)
        {
            switch (dbType)
            {
                // Rebuilds a Guid from the Raw column bytes. A DBNull or a wrong-length value
                // makes the constructor throw.
                case DbType.Guid:
                    Byte[] val = reader.GetValue(i) as Byte[];
                    return new Guid(val);

            }
            return reader.GetValue(i);
        }

        /// <summary>
        /// The parameter must be an OracleParameter, or the cast throws InvalidCastException.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
            OracleParameter oracleParam = (OracleParameter)parameter;
            switch (dbType)
            {
                case DbType.DateTime:
                    oracleParam.OracleDbType = OracleDbType.TimeStamp;
                    break;
                case DbType.Binary:
                    oracleParam.OracleDbType = OracleDbType.Clob;
                    break;
                case DbType.Guid:
                    oracleParam.OracleDbType = OracleDbType.Raw;
                    break;
                default:
                    oracleParam.DbType = dbType;
                    break;
            }
            switch (dbType)
			{
				case DbType.Guid:
					// For example, Guid.Empty is sent as sixteen zero bytes. A null value throws
					// on unboxing.
					oracleParam.Value = ((Guid)value).ToByteArray();
					break;
				default:
					oracleParam.Value = value;
					break;
			}
        }
    }
}
