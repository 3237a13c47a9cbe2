/*
 * Role provider built on the Oracle provider factory. It creates the common Oracle helper and
 * overrides the parameter and field hooks with the same type mapping. Unlike the other providers,
 * it skips setting a value when the value is null.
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
using System.Web.Hosting;
using System.Web.Security;

using Devart.Common.Web.Providers;
using Devart.Data.Oracle;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
    /// OracleRoleProvider implementation.
    /// </summary>
    public sealed class OracleRoleProvider : DbRoleProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OracleRoleProvider"/> class. 
        /// </summary>
        public OracleRoleProvider()
            : base("OracleRoleProvider", "dotConnect for Oracle Role provider", OracleProviderFactory.Instance)
        {
        }

        /// <summary>
        /// Each call returns a new helper bound to this provider and its current ApplicationName.
        /// </summary>
        internal override DbAspNetCompatibilityHelper CreateHelper()
        {
            return new OracleAspNetCompatibilityHelper(this, OracleProviderFactory.Instance, ApplicationName);
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
            OracleParameter oracleParam = (OracleParameter)parameter;
            // DateTime maps to TimeStamp, Binary to Clob and Guid to Raw. Other types keep their
            // generic DbType.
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
            // A null value leaves Value untouched, so a null Guid never reaches the unboxing cast.
            // DBNull.Value is not null, so with a Guid type it still reaches the cast and throws
            // InvalidCastException.
            if (value != null)
            {
                switch (dbType)
                {
                    case DbType.Guid:
                        oracleParam.Value = ((Guid)value).ToByteArray();
                        break;
                    default:
                        oracleParam.Value = value;
                        break;
                }
            }
        }

        protected override object ReadField(IDataReader reader, int i, DbType dbType)
        {
            switch (dbType)
            {
                // A null column value reaches new Guid as null and throws, just like a byte array
                // of the wrong length.
                case DbType.Guid:
                    Byte[] val = reader.GetValue(i) as Byte[];
                    return new Guid(val);

            }
            return reader.GetValue(i);
        }
    }
}
