using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Web.Hosting;

namespace Devart.Common.Web.Providers
{
    /// <summary>
    /// Looks up and creates the rows that the providers share in the ASP.NET tables (the
    /// application and its users), and holds what the providers have in common: their
    /// configuration, commands and paging.
    /// </summary>
    internal class DbAspNetCompatibilityHelper
    {
        private readonly string applicationName;

        public DbAspNetCompatibilityHelper(ProviderBase provider, DbProviderFactory factory, string applicationName)
        {
            this.applicationName = applicationName;
        }

        protected virtual void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
            parameter.DbType = dbType;
            parameter.Value = value;
        }

        protected virtual object ReadField(IDataReader reader, int i, DbType dbType)
        {
            return reader.GetValue(i);
        }

        /// <summary>
        /// Makes a command; parameters come as name, DbType and value in turn, and each is typed by
        /// the apply method of the provider that runs it. A null value is sent as DBNull.
        /// </summary>
        public static DbCommand CreateCommand(DbConnection connection, string sql, Action<DbParameter, DbType, object> apply, params object[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i += 3)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = (string)parameters[i];
                apply(parameter, (DbType)parameters[i + 1], parameters[i + 2] ?? DBNull.Value);
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public static DbConnection OpenConnection(DbConnection connection, string connectionString)
        {
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Gives the provider's configuration its default description when it has none.
        /// </summary>
        public static void SetDefaultDescription(NameValueCollection config, string description)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", description);
            }
        }

        /// <summary>
        /// The connection string that the provider's connectionStringName attribute names.
        /// </summary>
        public static string GetConnectionString(NameValueCollection config)
        {
            string name = config["connectionStringName"];
            if (string.IsNullOrEmpty(name))
                throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null || string.IsNullOrEmpty(settings.ConnectionString))
                throw new ProviderException("The connection name '" + name + "' was not found in the applications configuration or the connection string is empty.");
            return settings.ConnectionString;
        }

        /// <summary>
        /// The applicationName attribute, else the application's virtual path.
        /// </summary>
        public static string GetApplicationName(NameValueCollection config)
        {
            string name = config["applicationName"];
            if (string.IsNullOrEmpty(name))
                name = HostingEnvironment.ApplicationVirtualPath;
            return string.IsNullOrEmpty(name) ? "/" : name;
        }

        public static string GetConfigValue(NameValueCollection config, string name, string defaultValue)
        {
            string value = config[name];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// Page pageIndex (from 0) of pageSize items.
        /// </summary>
        public static List<T> GetPage<T>(List<T> items, int pageIndex, int pageSize, out int totalRecords)
        {
            if (pageIndex < 0 || pageSize < 1)
                throw new ArgumentException("The page index must not be negative and the page size must be positive.");
            totalRecords = items.Count;
            long start = (long)pageIndex * pageSize;
            return start >= items.Count ? new List<T>() : items.GetRange((int)start, (int)Math.Min(pageSize, items.Count - start));
        }

        /// <summary>
        /// Makes a command whose parameters this helper types.
        /// </summary>
        public DbCommand CreateCommand(DbConnection connection, string sql, params object[] parameters)
        {
            return CreateCommand(connection, sql, ApplyParameterInfo, parameters);
        }

        public object Read(IDataReader reader, int i, DbType dbType)
        {
            return ReadField(reader, i, dbType);
        }

        private object ReadGuid(DbCommand command)
        {
            using (IDataReader reader = command.ExecuteReader())
                return reader.Read() ? ReadField(reader, 0, DbType.Guid) : null;
        }

        /// <summary>
        /// The ApplicationId of the provider's application; when create is set, a missing one is added.
        /// </summary>
        public object GetApplicationId(DbConnection connection, bool create)
        {
            object id = ReadGuid(CreateCommand(connection, "SELECT ApplicationId FROM aspnet_Applications WHERE LoweredApplicationName = :name",
                "name", DbType.String, applicationName.ToLowerInvariant()));
            if (id == null && create)
            {
                id = Guid.NewGuid();
                CreateCommand(connection, "INSERT INTO aspnet_Applications (ApplicationId, ApplicationName, LoweredApplicationName) VALUES (:id, :name, :lowered)",
                    "id", DbType.Guid, id, "name", DbType.String, applicationName, "lowered", DbType.String, applicationName.ToLowerInvariant()).ExecuteNonQuery();
            }
            return id;
        }

        /// <summary>
        /// The UserId of a user of the application; when create is set, a missing one is added.
        /// </summary>
        public object GetUserId(DbConnection connection, string userName, bool create, bool isAnonymous = false)
        {
            object applicationId = GetApplicationId(connection, create);
            if (applicationId == null)
                return null;
            object id = ReadGuid(CreateCommand(connection, "SELECT UserId FROM aspnet_Users WHERE ApplicationId = :app AND LoweredUserName = :name",
                "app", DbType.Guid, applicationId, "name", DbType.String, userName.ToLowerInvariant()));
            if (id == null && create)
            {
                id = Guid.NewGuid();
                CreateCommand(connection, "INSERT INTO aspnet_Users (UserId, ApplicationId, UserName, LoweredUserName, IsAnonymous, LastActivityDate) VALUES (:id, :app, :name, :lowered, :anonymous, :activity)",
                    "id", DbType.Guid, id, "app", DbType.Guid, applicationId, "name", DbType.String, userName, "lowered", DbType.String, userName.ToLowerInvariant(),
                    "anonymous", DbType.Int32, isAnonymous ? 1 : 0, "activity", DbType.DateTime, DateTime.Now).ExecuteNonQuery();
            }
            return id;
        }
    }
}
