/*
 * Profile provider built on the Oracle provider factory. It creates the common Oracle helper and
 * overrides the parameter and field hooks itself. Its mapping matches the helper in every case
 * except Binary.
 */
using System;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Profile;

using Devart.Common.Web.Providers;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
    /// OracleProfileProvider implementation.
    /// </summary>
    public sealed class OracleProfileProvider : DbProfileProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OracleProfileProvider"/> class. 
        /// </summary>
        public OracleProfileProvider() : 
            base("OracleProfileProvider", "dotConnect for Oracle profile provider", OracleProviderFactory.Instance)
        {
        }

        /// <summary>
        /// Each call builds a new helper carrying the current ApplicationName.
        /// </summary>
        internal override DbAspNetCompatibilityHelper CreateHelper()
        {
            return new OracleAspNetCompatibilityHelper(this, OracleProviderFactory.Instance, ApplicationName);
        }

        protected override object ReadField(IDataReader reader, int i, DbType dbType)
        {
            switch (dbType)
            {
                // The column's bytes become a Guid. A null cell or one that is not 16 bytes long
                // throws.
                case DbType.Guid:
                    Byte[] val = reader.GetValue(i) as Byte[];
                    return new Guid(val);

            }
            return reader.GetValue(i);
        }

        /// <summary>
        /// The parameter must be an OracleParameter, or the cast throws.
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
                    // Unlike the helper and the membership and role providers, Binary here maps to
                    // Oracle Blob, not Clob.
                    oracleParam.OracleDbType = OracleDbType.Blob;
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
					// A Guid is sent as its 16-byte array to match the Raw type. A null value
					// throws on unboxing.
					oracleParam.Value = ((Guid)value).ToByteArray();
					break;
				default:
					oracleParam.Value = value;
					break;
			}
        }
    }
}
