/*
 * Stores and loads ASP.NET profile properties for one application in aspnet_Profile, joined to
 * aspnet_Users and aspnet_Applications, through the DbProviderFactory a subclass passes in.
 * Initialize must run first, because it sets the connection string and ApplicationName that every
 * query uses. All reads go through ReadProfiles, which returns every matching row with its raw
 * packed columns, and the get, count, paging and delete methods then filter or page that list in
 * memory. SetPropertyValues packs values into a names string, a string block and a byte block and
 * replaces the user's row as a whole. GetPropertyValues unpacks those blocks using the offsets
 * held in the names string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Profile;

namespace Devart.Common.Web.Providers
{
    /// <summary>
    /// Profile provider over the ASP.NET table aspnet_Profile. A profile is kept as the property
    /// names ("Name:S|B:start:length:" each), the string values one after another, and the binary
    /// values one after another.
    /// </summary>
    public abstract class DbProfileProvider : ProfileProvider
    {
        /// <summary>
        /// Parameters are :app, the lowered application name; :anon, which is -1 for all users, 1
        /// for anonymous only and 0 for authenticated only; :since, the latest LastActivityDate
        /// kept, where DateTime.MaxValue lets every row through; and :name, a lowered LIKE pattern
        /// where "%" matches all. ReadProfiles reads the columns by index 0 to 7, so their order
        /// must stay as written.
        /// </summary>
        private const string ProfileQuery = "SELECT u.UserName, u.IsAnonymous, u.LastActivityDate, p.LastUpdatedDate, p.PropertyNames, p.PropertyValuesString, p.PropertyValuesBinary, u.UserId " +
            "FROM aspnet_Profile p JOIN aspnet_Users u ON u.UserId = p.UserId JOIN aspnet_Applications a ON a.ApplicationId = u.ApplicationId " +
            "WHERE a.LoweredApplicationName = :app AND (:anon = -1 OR u.IsAnonymous = :anon) AND u.LastActivityDate <= :since AND u.LoweredUserName LIKE :name ORDER BY u.UserName";

        /// <summary>
        /// Used as the provider name when Initialize is given a null or empty name.
        /// </summary>
        private readonly string defaultName;
        private readonly string defaultDescription;
        /// <summary>
        /// Creates each connection in OpenConnection and is also handed to every helper from
        /// CreateHelper.
        /// </summary>
        private readonly DbProviderFactory factory;
        /// <summary>
        /// Set only by Initialize, and OpenConnection needs it.
        /// </summary>
        private string connectionString;

        protected DbProfileProvider(string name, string description, DbProviderFactory factory)
        {
            defaultName = name;
            defaultDescription = description;
            this.factory = factory;
        }

        /// <summary>
        /// Builds a fresh helper on each call, bound to the current ApplicationName, so a change to
        /// ApplicationName after Initialize is picked up.
        /// </summary>
        internal virtual DbAspNetCompatibilityHelper CreateHelper()
        {
            return new DbAspNetCompatibilityHelper(this, factory, ApplicationName);
        }

        /// <summary>
        /// Every parameter gets its type and value through this hook, so a subclass can override it
        /// to map DbType.Guid or other types for its data provider.
        /// </summary>
        protected virtual void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
            parameter.DbType = dbType;
            parameter.Value = value;
        }

        /// <summary>
        /// Reads the UserId column as DbType.Guid; the base returns the raw value, and a subclass
        /// can override it to convert.
        /// </summary>
        protected virtual object ReadField(IDataReader reader, int i, DbType dbType)
        {
            return reader.GetValue(i);
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // Called before base.Initialize, so any change it makes to config is seen by the base.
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
        /// Holds one row from ProfileQuery: the ProfileInfo handed to callers, the UserId used when
        /// deleting, and the three packed columns that GetPropertyValues unpacks.
        /// </summary>
        private class StoredProfile
        {
            public ProfileInfo Info;
            public object UserId;
            public string Names, Strings;
            public byte[] Binary;
        }

        /// <summary>
        /// Runs ProfileQuery on its own connection and returns all rows at once, ordered by
        /// UserName; the connection is closed before the list returns, so callers may open another.
        /// userName is treated as a LIKE pattern and is lowered, as is the application name.
        /// </summary>
        private List<StoredProfile> ReadProfiles(ProfileAuthenticationOption option, string userName, DateTime since)
        {
            List<StoredProfile> profiles = new List<StoredProfile>();
            using (DbConnection connection = OpenConnection())
            using (IDataReader reader = Command(connection, ProfileQuery, "app", DbType.String, ApplicationName.ToLowerInvariant(),
                "anon", DbType.Int32, option == ProfileAuthenticationOption.All ? -1 : option == ProfileAuthenticationOption.Anonymous ? 1 : 0,
                "since", DbType.DateTime, since, "name", DbType.String, userName.ToLowerInvariant()).ExecuteReader())
                while (reader.Read())
                {
                    // A null binary column becomes an empty array, so the offsets and the size sum
                    // below need no null check.
                    StoredProfile profile = new StoredProfile { Names = reader.GetString(4), Strings = reader.GetString(5),
                        Binary = reader.IsDBNull(6) ? new byte[0] : (byte[])reader.GetValue(6), UserId = ReadField(reader, 7, DbType.Guid) };
                    // The size reported in ProfileInfo is the sum of the three column lengths; for
                    // example, 24 name characters, 4 string characters and 3 bytes give 31.
                    profile.Info = new ProfileInfo(reader.GetString(0), Convert.ToBoolean(reader.GetValue(1)), reader.GetDateTime(2), reader.GetDateTime(3),
                        profile.Names.Length + profile.Strings.Length + profile.Binary.Length);
                    profiles.Add(profile);
                }
            return profiles;
        }

        /// <summary>
        /// A provider-specific property is kept as a string when its type is a primitive or string, else as XML.
        /// </summary>
        private static void ResolveSerializeAs(SettingsProperty property)
        {
            if (property.SerializeAs == SettingsSerializeAs.ProviderSpecific)
                property.SerializeAs = property.PropertyType.IsPrimitive || property.PropertyType == typeof(string) ? SettingsSerializeAs.String : SettingsSerializeAs.Xml;
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            // A value is created for every requested property first, so properties absent from the
            // stored row, or requested with no user name, keep their defaults.
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                ResolveSerializeAs(property);
                values.Add(new SettingsPropertyValue(property));
            }
            string userName = (string)context["UserName"];
            if (string.IsNullOrEmpty(userName))
                return values;
            // The user name is passed as a LIKE pattern, which can match more than one row, so
            // Find picks the row whose name equals it ignoring case.
            List<StoredProfile> profiles = ReadProfiles(ProfileAuthenticationOption.All, userName, DateTime.MaxValue);
            StoredProfile profile = profiles.Find(p => string.Equals(p.Info.UserName, userName, StringComparison.OrdinalIgnoreCase));
            if (profile == null)
                return values;
            // Worked example: "Theme:S:0:4:Avatar:B:0:3:" splits into nine parts, the last one
            // empty. The loop reads i = 0 and i = 4 and stops at i = 8, since 11 is not below 9.
            // Theme takes characters 0 to 3 of Strings, and Avatar takes bytes 0 to 2 of Binary.
            string[] names = profile.Names.Split(':');
            for (int i = 0; i + 3 < names.Length; i += 4)
            {
                // Start and length are parsed before the null check, so a stored name that is not
                // among the requested properties is skipped, but its numbers must still parse.
                SettingsPropertyValue value = values[names[i]];
                int start = int.Parse(names[i + 2], CultureInfo.InvariantCulture), length = int.Parse(names[i + 3], CultureInfo.InvariantCulture);
                if (value == null)
                    continue;
                // A length of -1 marks a value that was null when it was saved.
                if (length < 0)
                    value.PropertyValue = null;
                else if (names[i + 1] == "S")
                    value.SerializedValue = profile.Strings.Substring(start, length);
                else
                {
                    byte[] bytes = new byte[length];
                    Buffer.BlockCopy(profile.Binary, start, bytes, 0, length);
                    value.SerializedValue = bytes;
                }
                // Marking the value clean and not deserialized means SettingsPropertyValue
                // deserializes SerializedValue when PropertyValue is first read.
                value.IsDirty = false;
                value.Deserialized = false;
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            string userName = (string)context["UserName"];
            bool isAuthenticated = (bool)context["IsAuthenticated"];
            if (string.IsNullOrEmpty(userName) || collection.Count == 0)
                return;
            StringBuilder names = new StringBuilder(), strings = new StringBuilder();
            MemoryStream binary = new MemoryStream();
            bool dirty = false;
            foreach (SettingsPropertyValue value in collection)
            {
                object allowAnonymous = value.Property.Attributes["AllowAnonymous"];
                // An unauthenticated user saves only properties whose AllowAnonymous attribute is
                // boolean true; all others are left out of the stored row.
                if (!isAuthenticated && !(allowAnonymous is bool && (bool)allowAnonymous))
                    continue;
                // The row is written if any saved property is dirty, but then every saved property
                // is packed, because the row is replaced whole.
                dirty |= value.IsDirty;
                ResolveSerializeAs(value.Property);
                object serialized = value.SerializedValue;
                byte[] bytes = serialized as byte[];
                if (bytes != null)
                {
                    // The start offset is the block length before this value is appended; for
                    // example, a 5-byte value written after a 3-byte one is stored as start 3,
                    // length 5.
                    names.AppendFormat(CultureInfo.InvariantCulture, "{0}:B:{1}:{2}:", value.Name, binary.Length, bytes.Length);
                    binary.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    // A null serialized value is written with length -1 and adds nothing to the
                    // string block, so the next value's start offset does not move.
                    string text = serialized == null ? null : Convert.ToString(serialized, CultureInfo.InvariantCulture);
                    names.AppendFormat(CultureInfo.InvariantCulture, "{0}:S:{1}:{2}:", value.Name, strings.Length, text == null ? -1 : text.Length);
                    strings.Append(text);
                }
            }
            if (!dirty)
                return;
            using (DbConnection connection = OpenConnection())
            {
                // Gets the user id from the helper, passing true and !isAuthenticated.
                object userId = CreateHelper().GetUserId(connection, userName, true, !isAuthenticated);
                DateTime now = DateTime.Now;
                // The old row is deleted before the insert, so this path leaves a single profile
                // row for the user.
                Command(connection, "DELETE FROM aspnet_Profile WHERE UserId = :id", "id", DbType.Guid, userId).ExecuteNonQuery();
                Command(connection, "INSERT INTO aspnet_Profile (UserId, PropertyNames, PropertyValuesString, PropertyValuesBinary, LastUpdatedDate) VALUES (:id, :names, :strings, :binary, :now)",
                    "id", DbType.Guid, userId, "names", DbType.String, names.ToString(), "strings", DbType.String, strings.ToString(),
                    "binary", DbType.Binary, binary.ToArray(), "now", DbType.DateTime, now).ExecuteNonQuery();
                // The same timestamp is stored as the profile's LastUpdatedDate and as the user's
                // LastActivityDate.
                Command(connection, "UPDATE aspnet_Users SET LastActivityDate = :now WHERE UserId = :id", "now", DbType.DateTime, now, "id", DbType.Guid, userId).ExecuteNonQuery();
            }
        }

        public override int DeleteProfiles(ProfileInfoCollection profiles)
        {
            // Only the user names are used, and the result is the number of profile rows that
            // DeleteProfiles(string[]) removed.
            List<string> names = new List<string>();
            foreach (ProfileInfo profile in profiles)
                names.Add(profile.UserName);
            return DeleteProfiles(names.ToArray());
        }

        public override int DeleteProfiles(string[] usernames)
        {
            int deleted = 0;
            using (DbConnection connection = OpenConnection())
            {
                DbAspNetCompatibilityHelper helper = CreateHelper();
                foreach (string userName in usernames)
                {
                    // Users that are not found are skipped and not counted.
                    object userId = helper.GetUserId(connection, userName, false);
                    if (userId != null)
                        deleted += Command(connection, "DELETE FROM aspnet_Profile WHERE UserId = :id", "id", DbType.Guid, userId).ExecuteNonQuery();
                }
            }
            return deleted;
        }

        public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
        {
            int deleted = 0;
            // "%" matches every user name. Profiles are read and the read connection is closed
            // before deleting by UserId on a new connection.
            List<StoredProfile> profiles = ReadProfiles(authenticationOption, "%", userInactiveSinceDate);
            using (DbConnection connection = OpenConnection())
                foreach (StoredProfile profile in profiles)
                    deleted += Command(connection, "DELETE FROM aspnet_Profile WHERE UserId = :id", "id", DbType.Guid, profile.UserId).ExecuteNonQuery();
            return deleted;
        }

        public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
        {
            // Counts the rows read into memory.
            return ReadProfiles(authenticationOption, "%", userInactiveSinceDate).Count;
        }

        private ProfileInfoCollection GetProfiles(ProfileAuthenticationOption option, string userName, DateTime since, int pageIndex, int pageSize, out int totalRecords)
        {
            ProfileInfoCollection result = new ProfileInfoCollection();
            // The whole match list is read and handed to GetPage with pageIndex and pageSize, and
            // totalRecords comes back from that call.
            foreach (StoredProfile profile in DbAspNetCompatibilityHelper.GetPage(ReadProfiles(option, userName, since), pageIndex, pageSize, out totalRecords))
                result.Add(profile.Info);
            return result;
        }

        public override ProfileInfoCollection GetAllProfiles(ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords)
        {
            // DateTime.MaxValue as the cut-off keeps users of any activity date.
            return GetProfiles(authenticationOption, "%", DateTime.MaxValue, pageIndex, pageSize, out totalRecords);
        }

        public override ProfileInfoCollection GetAllInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
        {
            return GetProfiles(authenticationOption, "%", userInactiveSinceDate, pageIndex, pageSize, out totalRecords);
        }

        public override ProfileInfoCollection FindProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            return GetProfiles(authenticationOption, usernameToMatch, DateTime.MaxValue, pageIndex, pageSize, out totalRecords);
        }

        public override ProfileInfoCollection FindInactiveProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
        {
            return GetProfiles(authenticationOption, usernameToMatch, userInactiveSinceDate, pageIndex, pageSize, out totalRecords);
        }
    }
}
