/*
 * Stores web part personalization blobs per page path, either shared by all users or belonging to
 * one user, in the ASP.NET path and personalization tables. Paths are resolved through
 * aspnet_Paths by lowered path and are created only when saving. Saving deletes any existing row
 * for the same path and user, then inserts the new one. Each public method opens its own
 * connection and gets a fresh helper from the subclass. State queries read every matching row into
 * memory and then page, count or filter the list, and resets delete the collected rows one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Web.UI.WebControls.WebParts;

namespace Devart.Common.Web.Providers
{
    /// <summary>
    /// Web part personalization provider over the ASP.NET tables aspnet_Paths,
    /// aspnet_PersonalizationAllUsers (shared state) and aspnet_PersonalizationPerUser (user state).
    /// </summary>
    public abstract class DbPersonalizationProvider : PersonalizationProvider
    {
        /// <summary>
        /// Set by Initialize; every OpenConnection uses it with a connection from the subclass's
        /// CreateConnection.
        /// </summary>
        private string connectionString;

        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Types the parameter that carries a personalization blob.
        /// </summary>
        protected virtual void SetBlobType(DbParameter parameter)
        {
            parameter.DbType = DbType.Binary;
        }

        internal abstract DbAspNetCompatibilityHelper CreateHelper();

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            // A null config is rejected before base.Initialize and the helper calls read from it.
            if (config == null)
                throw new ArgumentNullException("config");
            base.Initialize(name, config);
            connectionString = DbAspNetCompatibilityHelper.GetConnectionString(config);
            ApplicationName = DbAspNetCompatibilityHelper.GetApplicationName(config);
        }

        private DbConnection OpenConnection()
        {
            return DbAspNetCompatibilityHelper.OpenConnection(CreateConnection(), connectionString);
        }

        /// <summary>
        /// Returns null when the application or path row is missing and create is false. With
        /// create true, the application and a path row with a new Guid are created as needed. Paths
        /// match through LoweredPath regardless of case, while Path keeps the original casing.
        /// </summary>
        private object GetPathId(DbAspNetCompatibilityHelper helper, DbConnection connection, string path, bool create)
        {
            object applicationId = helper.GetApplicationId(connection, create);
            if (applicationId == null)
                return null;
            object pathId;
            using (IDataReader reader = helper.CreateCommand(connection, "SELECT PathId FROM aspnet_Paths WHERE ApplicationId = :app AND LoweredPath = :path",
                "app", DbType.Guid, applicationId, "path", DbType.String, path.ToLowerInvariant()).ExecuteReader())
                pathId = reader.Read() ? helper.Read(reader, 0, DbType.Guid) : null;
            if (pathId == null && create)
            {
                pathId = Guid.NewGuid();
                helper.CreateCommand(connection, "INSERT INTO aspnet_Paths (PathId, ApplicationId, Path, LoweredPath) VALUES (:id, :app, :path, :lowered)",
                    "id", DbType.Guid, pathId, "app", DbType.Guid, applicationId, "path", DbType.String, path, "lowered", DbType.String, path.ToLowerInvariant()).ExecuteNonQuery();
            }
            return pathId;
        }

        /// <summary>
        /// Returns the first column of the first row as a byte array, or null when no row matches.
        /// </summary>
        private byte[] ReadBlob(DbAspNetCompatibilityHelper helper, DbConnection connection, string sql, params object[] parameters)
        {
            using (IDataReader reader = helper.CreateCommand(connection, sql, parameters).ExecuteReader())
                return reader.Read() ? (byte[])reader.GetValue(0) : null;
        }

        /// <summary>
        /// Shared state is read first. If the path was never saved, both ref blobs are left as
        /// passed in, and the user blob is read only for a non-empty name of an existing user.
        /// Reading user state also stamps that user's LastActivityDate.
        /// </summary>
        protected override void LoadPersonalizationBlobs(WebPartManager webPartManager, string path, string userName, ref byte[] sharedDataBlob, ref byte[] userDataBlob)
        {
            DbAspNetCompatibilityHelper helper = CreateHelper();
            using (DbConnection connection = OpenConnection())
            {
                object pathId = GetPathId(helper, connection, path, false);
                if (pathId == null)
                    return;
                sharedDataBlob = ReadBlob(helper, connection, "SELECT PageSettings FROM aspnet_PersonalizationAllUsers WHERE PathId = :path", "path", DbType.Guid, pathId);
                object userId = string.IsNullOrEmpty(userName) ? null : helper.GetUserId(connection, userName, false);
                if (userId == null)
                    return;
                userDataBlob = ReadBlob(helper, connection, "SELECT PageSettings FROM aspnet_PersonalizationPerUser WHERE PathId = :path AND UserId = :userId",
                    "path", DbType.Guid, pathId, "userId", DbType.Guid, userId);
                helper.CreateCommand(connection, "UPDATE aspnet_Users SET LastActivityDate = :now WHERE UserId = :id", "now", DbType.DateTime, DateTime.Now, "id", DbType.Guid, userId).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A null user name means the shared state of the path.
        /// </summary>
        protected override void SavePersonalizationBlob(WebPartManager webPartManager, string path, string userName, byte[] dataBlob)
        {
            DbAspNetCompatibilityHelper helper = CreateHelper();
            using (DbConnection connection = OpenConnection())
            {
                // Creates the path on first save. The existing row for the same path and user is
                // deleted first, so the insert replaces it instead of adding a second one.
                object pathId = GetPathId(helper, connection, path, true);
                ResetPersonalizationBlob(helper, connection, pathId, userName);
                // An empty user name saves shared state; otherwise the user id is fetched with
                // create set to true.
                DbCommand command = string.IsNullOrEmpty(userName)
                    ? helper.CreateCommand(connection, "INSERT INTO aspnet_PersonalizationAllUsers (PathId, PageSettings, LastUpdatedDate) VALUES (:path, :blob, :now)",
                        "path", DbType.Guid, pathId, "blob", DbType.Binary, dataBlob, "now", DbType.DateTime, DateTime.Now)
                    : helper.CreateCommand(connection, "INSERT INTO aspnet_PersonalizationPerUser (PathId, UserId, PageSettings, LastUpdatedDate) VALUES (:path, :userId, :blob, :now)",
                        "path", DbType.Guid, pathId, "userId", DbType.Guid, helper.GetUserId(connection, userName, true), "blob", DbType.Binary, dataBlob,
                        "now", DbType.DateTime, DateTime.Now);
                // Runs after the helper has typed the blob parameter, so a SetBlobType override
                // decides the final type.
                SetBlobType(command.Parameters["blob"]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the number of rows deleted: 0 for a missing path or an unknown user, the shared
        /// row for an empty user name, and otherwise that user's row for the path.
        /// </summary>
        private int ResetPersonalizationBlob(DbAspNetCompatibilityHelper helper, DbConnection connection, object pathId, string userName)
        {
            if (pathId == null)
                return 0;
            if (string.IsNullOrEmpty(userName))
                return helper.CreateCommand(connection, "DELETE FROM aspnet_PersonalizationAllUsers WHERE PathId = :path", "path", DbType.Guid, pathId).ExecuteNonQuery();
            object userId = helper.GetUserId(connection, userName, false);
            return userId == null ? 0 : helper.CreateCommand(connection, "DELETE FROM aspnet_PersonalizationPerUser WHERE PathId = :path AND UserId = :userId",
                "path", DbType.Guid, pathId, "userId", DbType.Guid, userId).ExecuteNonQuery();
        }

        /// <summary>
        /// The path is looked up without creating it, so resetting a page that was never saved
        /// deletes nothing.
        /// </summary>
        protected override void ResetPersonalizationBlob(WebPartManager webPartManager, string path, string userName)
        {
            DbAspNetCompatibilityHelper helper = CreateHelper();
            using (DbConnection connection = OpenConnection())
                ResetPersonalizationBlob(helper, connection, GetPathId(helper, connection, path, false), userName);
        }

        /// <summary>
        /// One row found by ReadStates: the info returned to callers plus the keys Delete needs. A
        /// null UserId marks shared state.
        /// </summary>
        private class State
        {
            public PersonalizationStateInfo Info;
            public object PathId, UserId;
        }

        /// <summary>
        /// The shared or user states whose path and user name match the patterns, of users inactive since the date.
        /// </summary>
        private List<State> ReadStates(PersonalizationScope scope, string path, string userName, DateTime inactiveSince)
        {
            List<State> states = new List<State>();
            DbAspNetCompatibilityHelper helper = CreateHelper();
            bool shared = scope == PersonalizationScope.Shared;
            // The shared query ignores the user name and date parameters and counts the per-user
            // rows on the same path. The user query keeps only users whose LastActivityDate is not
            // after inactiveSince.
            string sql = shared
                ? "SELECT p.Path, s.LastUpdatedDate, s.PageSettings, s.PathId, (SELECT COUNT(*) FROM aspnet_PersonalizationPerUser c WHERE c.PathId = s.PathId) " +
                  "FROM aspnet_PersonalizationAllUsers s JOIN aspnet_Paths p ON p.PathId = s.PathId JOIN aspnet_Applications a ON a.ApplicationId = p.ApplicationId " +
                  "WHERE a.LoweredApplicationName = :app AND p.LoweredPath LIKE :path ORDER BY p.Path"
                : "SELECT p.Path, s.LastUpdatedDate, s.PageSettings, s.PathId, s.UserId, u.UserName, u.LastActivityDate " +
                  "FROM aspnet_PersonalizationPerUser s JOIN aspnet_Paths p ON p.PathId = s.PathId JOIN aspnet_Users u ON u.UserId = s.UserId " +
                  "JOIN aspnet_Applications a ON a.ApplicationId = p.ApplicationId WHERE a.LoweredApplicationName = :app AND p.LoweredPath LIKE :path " +
                  "AND u.LoweredUserName LIKE :userName AND u.LastActivityDate <= :since ORDER BY p.Path, u.UserName";
            using (DbConnection connection = OpenConnection())
            using (IDataReader reader = helper.CreateCommand(connection, sql, "app", DbType.String, ApplicationName.ToLowerInvariant(),
                "path", DbType.String, (path ?? "%").ToLowerInvariant(), "userName", DbType.String, (userName ?? "%").ToLowerInvariant(),
                "since", DbType.DateTime, inactiveSince).ExecuteReader())
                while (reader.Read())
                {
                    // The size is the blob length in bytes. Shared entries pass 0 as the size of
                    // user personalizations and the per-user row count as their number.
                    int size = ((byte[])reader.GetValue(2)).Length;
                    State state = new State { PathId = helper.Read(reader, 3, DbType.Guid) };
                    if (shared)
                        state.Info = new SharedPersonalizationStateInfo(reader.GetString(0), reader.GetDateTime(1), size, 0, Convert.ToInt32(reader.GetValue(4)));
                    else
                    {
                        state.UserId = helper.Read(reader, 4, DbType.Guid);
                        state.Info = new UserPersonalizationStateInfo(reader.GetString(0), reader.GetDateTime(1), size, reader.GetString(5), reader.GetDateTime(6));
                    }
                    states.Add(state);
                }
            return states;
        }

        /// <summary>
        /// Reads all matching states and pages them in memory, so totalRecords counts every match.
        /// </summary>
        public override PersonalizationStateInfoCollection FindState(PersonalizationScope scope, PersonalizationStateQuery query, int pageIndex, int pageSize, out int totalRecords)
        {
            PersonalizationStateInfoCollection result = new PersonalizationStateInfoCollection();
            List<State> states = ReadStates(scope, query.PathToMatch, query.UsernameToMatch, query.UserInactiveSinceDate);
            foreach (State state in DbAspNetCompatibilityHelper.GetPage(states, pageIndex, pageSize, out totalRecords))
                result.Add(state.Info);
            return result;
        }

        /// <summary>
        /// Counts by reading every matching row, blobs included.
        /// </summary>
        public override int GetCountOfState(PersonalizationScope scope, PersonalizationStateQuery query)
        {
            return ReadStates(scope, query.PathToMatch, query.UsernameToMatch, query.UserInactiveSinceDate).Count;
        }

        /// <summary>
        /// Deletes row by row on one connection and returns the total number of rows removed.
        /// </summary>
        private int Delete(IEnumerable<State> states)
        {
            int deleted = 0;
            DbAspNetCompatibilityHelper helper = CreateHelper();
            using (DbConnection connection = OpenConnection())
                foreach (State state in states)
                    deleted += state.UserId == null
                        ? helper.CreateCommand(connection, "DELETE FROM aspnet_PersonalizationAllUsers WHERE PathId = :path", "path", DbType.Guid, state.PathId).ExecuteNonQuery()
                        : helper.CreateCommand(connection, "DELETE FROM aspnet_PersonalizationPerUser WHERE PathId = :path AND UserId = :userId",
                            "path", DbType.Guid, state.PathId, "userId", DbType.Guid, state.UserId).ExecuteNonQuery();
            return deleted;
        }

        /// <summary>
        /// Null paths or user names stand for all of them.
        /// </summary>
        public override int ResetState(PersonalizationScope scope, string[] paths, string[] usernames)
        {
            // DateTime.MaxValue as the inactivity bound includes every user, and null patterns
            // include every path and user name. The exact filtering by path and user name then
            // happens in memory, ignoring case. In shared scope the user names are never
            // consulted, which also limits the cast to UserPersonalizationStateInfo to user
            // states.
            List<State> states = ReadStates(scope, null, null, DateTime.MaxValue);
            return Delete(states.FindAll(s => (paths == null || Array.Exists(paths, p => string.Equals(p, s.Info.Path, StringComparison.OrdinalIgnoreCase)))
                && (scope == PersonalizationScope.Shared || usernames == null
                    || Array.Exists(usernames, u => string.Equals(u, ((UserPersonalizationStateInfo)s.Info).Username, StringComparison.OrdinalIgnoreCase)))));
        }

        public override int ResetUserState(string path, DateTime userInactiveSinceDate)
        {
            // The path goes through LIKE as a pattern, and user state is reset on matching paths
            // for every user inactive since the date.
            return Delete(ReadStates(PersonalizationScope.User, path, null, userInactiveSinceDate));
        }
    }
}
