/*
 * Turns the generic DbType values used by the shared provider code into Oracle parameter types,
 * and stores GUIDs as byte arrays. ApplyParameterInfo prepares values going into a command and
 * ReadField rebuilds them coming out, so both sides must agree. A Guid is written into a Raw
 * parameter as the 16 bytes from Guid.ToByteArray and is read back with new Guid(byte[]).
 */
using System;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;

using Devart.Common.Web.Providers;

namespace Devart.Data.Oracle.Web.Providers
{
    /// <summary>
    /// Oracle-specific parameter and field handling shared by the providers.
    /// </summary>
    internal class OracleAspNetCompatibilityHelper : DbAspNetCompatibilityHelper
    {
        public OracleAspNetCompatibilityHelper(ProviderBase provider, DbProviderFactory factory, string applicationName)
            : base(provider, factory, applicationName)
        {
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
            OracleParameter oracleParam = (OracleParameter)parameter;
            // DateTime maps to TimeStamp, Binary to Clob and Guid to Raw. Every other type keeps
            // its generic DbType.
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
                    // A null value throws here, since unboxing null to Guid fails.
                    oracleParam.Value = ((Guid)value).ToByteArray();
                    break;
                default:
                    oracleParam.Value = value;
                    break;
            }
        }

        protected override object ReadField(IDataReader reader, int i, DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Guid:
                    // The as cast yields null for a DBNull or non-byte value, and new Guid then
                    // throws. An array that is not 16 bytes long also throws.
                    Byte[] val = reader.GetValue(i) as Byte[];
                    return new Guid(val);
            }
            return reader.GetValue(i);
        }
    }
}
