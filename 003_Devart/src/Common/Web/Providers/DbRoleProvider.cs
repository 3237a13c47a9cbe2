/*
 * Manages roles and user memberships for one application in aspnet_Roles and aspnet_UsersInRoles,
 * joined to aspnet_Users and aspnet_Applications, through the DbProviderFactory a subclass passes
 * in. Initialize must run first to set the connection string and ApplicationName. Role and user
 * names are compared in lowered form against the Lowered columns, so lookups ignore case. Most
 * methods open one connection and resolve a role id with GetRoleId before acting, while the list
 * queries go through ReadStrings, which opens its own. Some methods call other public ones, such
 * as IsUserInRole or GetUsersInRole, which open a further connection each.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Web.Security;

namespace Devart.Common.Web.Providers
{
    /// <summary>
    /// Role provider over the ASP.NET tables aspnet_Roles and aspnet_UsersInRoles, through the
    /// ADO.NET provider factory it is given.
    /// </summary>
    public abstract class DbRoleProvider : RoleProvider
    {
        /// <summary>
        /// Ends with the WHERE clause on the application, so callers add conditions with " AND
        /// ...". Both constants need an :app parameter holding the lowered application name.
        /// </summary>
        private const string RoleTable = "aspnet_Roles r JOIN aspnet_Applications a ON a.ApplicationId = r.ApplicationId WHERE a.LoweredApplicationName = :app";
        /// <summary>
        /// Joins memberships to users, roles and the role's application, so a membership counts for
        /// this application when its role belongs to it.
        /// </summary>
        private const string MemberTables = "aspnet_UsersInRoles ur JOIN aspnet_Users u ON u.UserId = ur.UserId JOIN aspnet_Roles r ON r.RoleId = ur.RoleId " +
            "JOIN aspnet_Applications a ON a.ApplicationId = r.ApplicationId WHERE a.LoweredApplicationName = :app";

        private readonly string defaultName;
        private readonly string defaultDescription;
        private readonly DbProviderFactory factory;
        /// <summary>
        /// Set only by Initialize, and OpenConnection needs it.
        /// </summary>
        private string connectionString;

        protected DbRoleProvider(string name, string description, DbProviderFactory factory)
        {
            defaultName = name;
            defaultDescription = description;
            this.factory = factory;
        }

        internal virtual DbAspNetCompatibilityHelper CreateHelper()
        {
            return new DbAspNetCompatibilityHelper(this, factory, ApplicationName);
        }

        /// <summary>
        /// Every parameter gets its type and value through this hook, so a subclass can override it
        /// to map types for its data provider.
        /// </summary>
        protected virtual void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
            parameter.DbType = dbType;
            parameter.Value = value;
        }

        /// <summary>
        /// Reads the RoleId column as DbType.Guid; a subclass can override it to convert the raw
        /// value.
        /// </summary>
        protected virtual object ReadField(IDataReader reader, int i, DbType dbType)
        {
            return reader.GetValue(i);
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // Called before base.Initialize, so any change it makes to config is seen by the base;
            // a null or empty name falls back to defaultName.
            DbAspNetCompatibilityHelper.SetDefaultDescription(config, defaultDescription);
            base.Initialize(string.IsNullOrEmpty(name) ? defaultName : name, config);
            connectionString = DbAspNetCompatibilityHelper.GetConnectionString(config);
            ApplicationName = DbAspNetCompatibilityHelper.GetApplicationName(config);
        }

        public override string ApplicationName { get; set; }

        private DbConnection OpenConnection()
        {
            return DbAspNetCompatibilityHelper.OpenConnection(factory.CreateConnection(), connectionString);
        }

        private DbCommand Command(DbConnection connection, string sql, params object[] parameters)
        {
            return DbAspNetCompatibilityHelper.CreateCommand(connection, sql, ApplyParameterInfo, parameters);
        }

        /// <summary>
        /// Returns the first column of every row as strings, using its own connection, which is
        /// closed before returning; no rows gives an empty array.
        /// </summary>
        private string[] ReadStrings(string sql, params object[] parameters)
        {
            List<string> result = new List<string>();
            using (DbConnection connection = OpenConnection())
            using (IDataReader reader = Command(connection, sql, parameters).ExecuteReader())
                while (reader.Read())
                    result.Add(reader.GetString(0));
            return result.ToArray();
        }

        /// <summary>
        /// Returns null when the role is not in this application; because names are lowered,
        /// "Admins" and "admins" find the same row.
        /// </summary>
        private object GetRoleId(DbConnection connection, string roleName)
        {
            using (IDataReader reader = Command(connection, "SELECT r.RoleId FROM " + RoleTable + " AND r.LoweredRoleName = :role",
                "app", DbType.String, ApplicationName.ToLowerInvariant(), "role", DbType.String, roleName.ToLowerInvariant()).ExecuteReader())
                return reader.Read() ? ReadField(reader, 0, DbType.Guid) : null;
        }

        /// <summary>
        /// For callers that need the role to exist: a missing role throws ProviderException instead
        /// of returning null.
        /// </summary>
        private object GetExistingRoleId(DbConnection connection, string roleName)
        {
            object roleId = GetRoleId(connection, roleName);
            if (roleId == null)
                throw new ProviderException("The role '" + roleName + "' was not found.");
            return roleId;
        }

        public override void CreateRole(string roleName)
        {
            // Empty names and names containing a comma are refused; the existence check ignores
            // case, so "Admin" fails when "admin" exists.
            if (string.IsNullOrEmpty(roleName) || roleName.Contains(","))
                throw new ArgumentException("A role name must not be empty or hold a comma.", "roleName");
            using (DbConnection connection = OpenConnection())
            {
                if (GetRoleId(connection, roleName) != null)
                    throw new ProviderException("The role '" + roleName + "' already exists.");
                // The application id comes from the helper with true passed in; RoleName keeps the
                // given casing, and LoweredRoleName holds the form used for lookups.
                Command(connection, "INSERT INTO aspnet_Roles (RoleId, ApplicationId, RoleName, LoweredRoleName) VALUES (:id, :app, :name, :lowered)",
                    "id", DbType.Guid, Guid.NewGuid(), "app", DbType.Guid, CreateHelper().GetApplicationId(connection, true),
                    "name", DbType.String, roleName, "lowered", DbType.String, roleName.ToLowerInvariant()).ExecuteNonQuery();
            }
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            using (DbConnection connection = OpenConnection())
            {
                // A missing role returns false rather than throwing.
                object roleId = GetRoleId(connection, roleName);
                if (roleId == null)
                    return false;
                // The member check runs only when throwOnPopulatedRole is true; otherwise members
                // are removed together with the role.
                if (throwOnPopulatedRole && GetUsersInRole(roleName).Length > 0)
                    throw new ProviderException("The role '" + roleName + "' has members.");
                // Memberships are deleted before the role row they reference.
                Command(connection, "DELETE FROM aspnet_UsersInRoles WHERE RoleId = :id", "id", DbType.Guid, roleId).ExecuteNonQuery();
                // Returns true only if the role row itself was removed.
                return Command(connection, "DELETE FROM aspnet_Roles WHERE RoleId = :id", "id", DbType.Guid, roleId).ExecuteNonQuery() > 0;
            }
        }

        public override bool RoleExists(string roleName)
        {
            using (DbConnection connection = OpenConnection())
                return GetRoleId(connection, roleName) != null;
        }

        public override string[] GetAllRoles()
        {
            return ReadStrings("SELECT r.RoleName FROM " + RoleTable + " ORDER BY r.RoleName", "app", DbType.String, ApplicationName.ToLowerInvariant());
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            using (DbConnection connection = OpenConnection())
            {
                DbAspNetCompatibilityHelper helper = CreateHelper();
                foreach (string roleName in roleNames)
                {
                    // Each role must exist; the first missing one throws before any of its users
                    // are added.
                    object roleId = GetExistingRoleId(connection, roleName);
                    foreach (string userName in usernames)
                    {
                        // A user already in the role throws, and IsUserInRole runs this check on
                        // its own connection.
                        if (IsUserInRole(userName, roleName))
                            throw new ProviderException("The user '" + userName + "' is already in role '" + roleName + "'.");
                        // The user id is fetched from the helper with true passed in, once for
                        // each insert.
                        Command(connection, "INSERT INTO aspnet_UsersInRoles (UserId, RoleId) VALUES (:user, :role)",
                            "user", DbType.Guid, helper.GetUserId(connection, userName, true), "role", DbType.Guid, roleId).ExecuteNonQuery();
                    }
                }
            }
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            using (DbConnection connection = OpenConnection())
            {
                DbAspNetCompatibilityHelper helper = CreateHelper();
                foreach (string roleName in roleNames)
                {
                    object roleId = GetExistingRoleId(connection, roleName);
                    foreach (string userName in usernames)
                    {
                        // An unknown user and a missing membership both throw the same
                        // ProviderException.
                        object userId = helper.GetUserId(connection, userName, false);
                        if (userId == null || Command(connection, "DELETE FROM aspnet_UsersInRoles WHERE UserId = :user AND RoleId = :role",
                            "user", DbType.Guid, userId, "role", DbType.Guid, roleId).ExecuteNonQuery() == 0)
                            throw new ProviderException("The user '" + userName + "' is not in role '" + roleName + "'.");
                    }
                }
            }
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            // True when at least one membership row matches the lowered user and role names.
            return ReadStrings("SELECT u.UserName FROM " + MemberTables + " AND u.LoweredUserName = :name AND r.LoweredRoleName = :role",
                "app", DbType.String, ApplicationName.ToLowerInvariant(), "name", DbType.String, username.ToLowerInvariant(),
                "role", DbType.String, roleName.ToLowerInvariant()).Length > 0;
        }

        public override string[] GetRolesForUser(string username)
        {
            return ReadStrings("SELECT r.RoleName FROM " + MemberTables + " AND u.LoweredUserName = :name ORDER BY r.RoleName",
                "app", DbType.String, ApplicationName.ToLowerInvariant(), "name", DbType.String, username.ToLowerInvariant());
        }

        public override string[] GetUsersInRole(string roleName)
        {
            // Passing "%" as the pattern matches every user name.
            return FindUsersInRole(roleName, "%");
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            // Checks that the role exists first, so an unknown role throws ProviderException
            // rather than returning an empty array.
            using (DbConnection connection = OpenConnection())
                GetExistingRoleId(connection, roleName);
            // usernameToMatch is a LIKE pattern and is lowered like the stored names, so "Jo%"
            // becomes "jo%" and matches "John" through its lowered name "john".
            return ReadStrings("SELECT u.UserName FROM " + MemberTables + " AND r.LoweredRoleName = :role AND u.LoweredUserName LIKE :name ORDER BY u.UserName",
                "app", DbType.String, ApplicationName.ToLowerInvariant(), "role", DbType.String, roleName.ToLowerInvariant(),
                "name", DbType.String, usernameToMatch.ToLowerInvariant());
        }
    }
}
