/*
 * Implements ASP.NET membership over the aspnet_Users and aspnet_Membership tables, with
 * subclasses supplying the connection factory and optional hooks for parameter typing and field
 * conversion. Initialize reads the configuration once. After that, every public operation opens
 * its own connection, builds parameterized SQL through the compatibility helper and disposes the
 * connection when done. Password, salt and attempt counters are loaded into a StoredPassword
 * snapshot, which CheckStored compares against before writing the updated failure counters back on
 * the same connection. User lookups share one column list and table join, and search results are
 * read in full and then paged in memory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;

namespace Devart.Common.Web.Providers
{
    /// <summary>
    /// Membership provider over the ASP.NET tables aspnet_Users and aspnet_Membership, through the
    /// ADO.NET provider factory it is given.
    /// </summary>
    public abstract class DbMembershipProvider : MembershipProvider
    {
        /// <summary>
        /// The column order is fixed because ReadUser reads these columns by position, in the order
        /// the MembershipUser constructor takes them (0 UserName, 1 UserId, 2 Email … 11
        /// LastLockoutDate). Any change here must be matched there.
        /// </summary>
        private const string UserColumns = "u.UserName, u.UserId, m.Email, m.PasswordQuestion, m.Comments, m.IsApproved, m.IsLockedOut, m.CreateDate, m.LastLoginDate, u.LastActivityDate, m.LastPasswordChangedDate, m.LastLockoutDate";
        /// <summary>
        /// Ends in an open WHERE on the lowered application name, so every query appends further
        /// conditions starting with AND and binds :app to Lowered(ApplicationName).
        /// </summary>
        private const string UserTables = "aspnet_Users u JOIN aspnet_Membership m ON m.UserId = u.UserId JOIN aspnet_Applications a ON a.ApplicationId = u.ApplicationId WHERE a.LoweredApplicationName = :app";

        /// <summary>
        /// Name and description given by the subclass; Initialize uses them when the configuration
        /// supplies none.
        /// </summary>
        private readonly string defaultName;
        private readonly string defaultDescription;
        /// <summary>
        /// Creates the connections that OpenConnection opens with the configured connection string.
        /// </summary>
        private readonly DbProviderFactory factory;
        private string connectionString;
        /// <summary>
        /// These settings are filled only by Initialize from the configuration, so the provider
        /// must be initialized before any operation relies on them.
        /// </summary>
        private bool enablePasswordRetrieval, enablePasswordReset, requiresQuestionAndAnswer, requiresUniqueEmail;
        private int maxInvalidPasswordAttempts, passwordAttemptWindow, minRequiredPasswordLength, minRequiredNonAlphanumericCharacters;
        private string passwordStrengthRegularExpression;
        private MembershipPasswordFormat passwordFormat;

        protected DbMembershipProvider(string name, string description, DbProviderFactory factory)
        {
            defaultName = name;
            defaultDescription = description;
            this.factory = factory;
        }

        /// <summary>
        /// Builds a helper bound to the current ApplicationName. Callers create a new one per
        /// operation, so a changed ApplicationName takes effect on the next call.
        /// </summary>
        internal virtual DbAspNetCompatibilityHelper CreateHelper()
        {
            return new DbAspNetCompatibilityHelper(this, factory, ApplicationName);
        }

        /// <summary>
        /// Callback handed to the helper for every parameter it creates. A subclass can override it
        /// to set a provider-specific parameter type instead of the plain DbType.
        /// </summary>
        protected virtual void ApplyParameterInfo(DbParameter parameter, DbType dbType, object value)
        {
            parameter.DbType = dbType;
            parameter.Value = value;
        }

        /// <summary>
        /// Returns the raw value. A subclass can override it to convert provider-specific values,
        /// such as the Guid columns read through it.
        /// </summary>
        protected virtual object ReadField(IDataReader reader, int i, DbType dbType)
        {
            return reader.GetValue(i);
        }

        /// <summary>
        /// The default description goes into config before base.Initialize reads it, and an empty
        /// name falls back to the subclass default.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            DbAspNetCompatibilityHelper.SetDefaultDescription(config, defaultDescription);
            base.Initialize(string.IsNullOrEmpty(name) ? defaultName : name, config);
            connectionString = DbAspNetCompatibilityHelper.GetConnectionString(config);
            ApplicationName = DbAspNetCompatibilityHelper.GetApplicationName(config);
            // Each setting falls back to the quoted default when missing. bool.Parse and int.Parse
            // throw on malformed values, so a bad configuration fails here rather than during a
            // later call.
            enablePasswordRetrieval = bool.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "enablePasswordRetrieval", "false"));
            enablePasswordReset = bool.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "enablePasswordReset", "true"));
            requiresQuestionAndAnswer = bool.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "requiresQuestionAndAnswer", "true"));
            requiresUniqueEmail = bool.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "requiresUniqueEmail", "true"));
            maxInvalidPasswordAttempts = int.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "maxInvalidPasswordAttempts", "5"));
            passwordAttemptWindow = int.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "passwordAttemptWindow", "10"));
            minRequiredPasswordLength = int.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "minRequiredPasswordLength", "7"));
            minRequiredNonAlphanumericCharacters = int.Parse(DbAspNetCompatibilityHelper.GetConfigValue(config, "minRequiredNonalphanumericCharacters", "1"));
            passwordStrengthRegularExpression = DbAspNetCompatibilityHelper.GetConfigValue(config, "passwordStrengthRegularExpression", "");
            // Parsed case-insensitively, so "hashed" and "Hashed" are both accepted; a name
            // outside the enum throws.
            passwordFormat = (MembershipPasswordFormat)Enum.Parse(typeof(MembershipPasswordFormat), DbAspNetCompatibilityHelper.GetConfigValue(config, "passwordFormat", "Hashed"), true);
            // A hash cannot be turned back into the password, so this combination is rejected at
            // startup rather than left to fail in GetPassword.
            if (passwordFormat == MembershipPasswordFormat.Hashed && enablePasswordRetrieval)
                throw new ProviderException("Hashed passwords cannot be retrieved; set enablePasswordRetrieval to false.");
        }

        /// <summary>
        /// Set by Initialize and lowered at each query, so it is compared with
        /// LoweredApplicationName regardless of case.
        /// </summary>
        public override string ApplicationName { get; set; }
        public override bool EnablePasswordRetrieval { get { return enablePasswordRetrieval; } }
        public override bool EnablePasswordReset { get { return enablePasswordReset; } }
        public override bool RequiresQuestionAndAnswer { get { return requiresQuestionAndAnswer; } }
        public override bool RequiresUniqueEmail { get { return requiresUniqueEmail; } }
        public override int MaxInvalidPasswordAttempts { get { return maxInvalidPasswordAttempts; } }
        public override int PasswordAttemptWindow { get { return passwordAttemptWindow; } }
        public override MembershipPasswordFormat PasswordFormat { get { return passwordFormat; } }
        public override int MinRequiredPasswordLength { get { return minRequiredPasswordLength; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return minRequiredNonAlphanumericCharacters; } }
        public override string PasswordStrengthRegularExpression { get { return passwordStrengthRegularExpression; } }

        /// <summary>
        /// Each operation owns the connection returned here and disposes it through using.
        /// </summary>
        private DbConnection OpenConnection()
        {
            return DbAspNetCompatibilityHelper.OpenConnection(factory.CreateConnection(), connectionString);
        }

        /// <summary>
        /// Parameters are passed as flat triples of name, DbType and value, for example "id",
        /// DbType.Guid, userId. Each one is typed through ApplyParameterInfo.
        /// </summary>
        private DbCommand Command(DbConnection connection, string sql, params object[] parameters)
        {
            return DbAspNetCompatibilityHelper.CreateCommand(connection, sql, ApplyParameterInfo, parameters);
        }

        /// <summary>
        /// Lowercases with the invariant culture to match the Lowered* columns, and passes null
        /// through instead of throwing.
        /// </summary>
        private object Lowered(string value)
        {
            return value == null ? null : value.ToLowerInvariant();
        }

        #region Passwords

        /// <summary>
        /// Clear returns the text unchanged. Otherwise the salt is prepended and the UTF-16 bytes
        /// are either hashed with SHA-256 or encrypted with the base provider's EncryptPassword,
        /// and the result is stored as Base64. For example, salt "ab" and password "x" encode the
        /// three characters "abx".
        /// </summary>
        private string EncodePassword(string password, MembershipPasswordFormat format, string salt)
        {
            if (format == MembershipPasswordFormat.Clear)
                return password;
            byte[] bytes = Encoding.Unicode.GetBytes(salt + password);
            if (format == MembershipPasswordFormat.Hashed)
                using (SHA256 sha = SHA256.Create())
                    return Convert.ToBase64String(sha.ComputeHash(bytes));
            return Convert.ToBase64String(EncryptPassword(bytes));
        }

        /// <summary>
        /// Reverses the encrypted form: it decrypts, decodes the UTF-16 text and drops the first
        /// salt.Length characters, which are the salt that EncodePassword prepended. With salt
        /// "ab", the text "abx" gives "x".
        /// </summary>
        private string DecodePassword(string password, MembershipPasswordFormat format, string salt)
        {
            if (format == MembershipPasswordFormat.Clear)
                return password;
            if (format == MembershipPasswordFormat.Hashed)
                throw new ProviderException("Hashed passwords cannot be decoded.");
            return Encoding.Unicode.GetString(DecryptPassword(Convert.FromBase64String(password))).Substring(salt.Length);
        }

        /// <summary>
        /// Applies the configured rules first, then raises ValidatingPassword so handlers can veto.
        /// Both rule failures and vetoes surface as exceptions; CreateUser turns a
        /// MembershipPasswordException into InvalidPassword, and ChangePassword lets it propagate.
        /// </summary>
        private void CheckPassword(string userName, string password, bool isNewUser)
        {
            // The non-alphanumeric count is the length minus the length with non-word characters
            // removed. For example, "abc!d#1" has 7 characters and 5 remain, so 2 count. An empty
            // strength expression skips the regex check.
            if (password == null || password.Length < minRequiredPasswordLength
                || password.Length - Regex.Replace(password, @"[^\w]", "").Length < minRequiredNonAlphanumericCharacters
                || (passwordStrengthRegularExpression.Length > 0 && !Regex.IsMatch(password, passwordStrengthRegularExpression)))
                throw new MembershipPasswordException("The password does not meet the requirements of the provider.");
            ValidatePasswordEventArgs args = new ValidatePasswordEventArgs(userName, password, isNewUser);
            OnValidatingPassword(args);
            if (args.Cancel)
                throw args.FailureInformation ?? new MembershipPasswordException("The password was rejected.");
        }

        /// <summary>
        /// Snapshot of the row fields that CheckStored and the password operations need, read once
        /// per operation by GetStoredPassword.
        /// </summary>
        private class StoredPassword
        {
            public object UserId;
            public string Password, Salt, Answer;
            public MembershipPasswordFormat Format;
            public bool IsApproved, IsLockedOut;
            public int FailedPasswords, FailedAnswers;
            public DateTime FailedPasswordStart, FailedAnswerStart;
        }

        /// <summary>
        /// Returns null when no user of the application has the name; the match is on
        /// LoweredUserName, so it ignores case. Password, salt and both attempt start dates are
        /// read without null checks and must be present; only the answer may be null.
        /// </summary>
        private StoredPassword GetStoredPassword(DbConnection connection, string userName)
        {
            using (IDataReader reader = Command(connection,
                "SELECT u.UserId, m.Password, m.PasswordSalt, m.PasswordFormat, m.PasswordAnswer, m.IsApproved, m.IsLockedOut, m.FailedPasswordAttemptCount, m.FailedPasswordAttemptStart, m.FailedAnswerAttemptCount, m.FailedAnswerAttemptStart FROM " +
                UserTables + " AND u.LoweredUserName = :name", "app", DbType.String, Lowered(ApplicationName), "name", DbType.String, Lowered(userName)).ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                return new StoredPassword {
                    UserId = ReadField(reader, 0, DbType.Guid), Password = reader.GetString(1), Salt = reader.GetString(2),
                    Format = (MembershipPasswordFormat)Convert.ToInt32(reader.GetValue(3)), Answer = reader.IsDBNull(4) ? null : reader.GetString(4),
                    IsApproved = Convert.ToBoolean(reader.GetValue(5)), IsLockedOut = Convert.ToBoolean(reader.GetValue(6)),
                    FailedPasswords = Convert.ToInt32(reader.GetValue(7)), FailedPasswordStart = reader.GetDateTime(8),
                    FailedAnswers = Convert.ToInt32(reader.GetValue(9)), FailedAnswerStart = reader.GetDateTime(10) };
            }
        }

        /// <summary>
        /// Checks a password (or, with isAnswer, a password answer) against the stored one; failures
        /// within the attempt window are counted and lock the user out at the maximum.
        /// </summary>
        private bool CheckStored(DbConnection connection, StoredPassword stored, string value, bool isAnswer)
        {
            // Answers are lowered before encoding, matching how CreateUser and
            // ChangePasswordQuestionAndAnswer store them, so answer checks ignore case and
            // password checks do not. A missing stored value or a null input always fails.
            string expected = isAnswer ? stored.Answer : stored.Password;
            bool ok = expected != null && value != null && EncodePassword(isAnswer ? value.ToLowerInvariant() : value, stored.Format, stored.Salt) == expected;
            DateTime now = DateTime.Now;
            string prefix = isAnswer ? "FailedAnswerAttempt" : "FailedPasswordAttempt";
            // A success clears only this kind of failure counter; the start date and the lockout
            // state stay as they are.
            if (ok)
            {
                Command(connection, "UPDATE aspnet_Membership SET " + prefix + "Count = 0 WHERE UserId = :id", "id", DbType.Guid, stored.UserId).ExecuteNonQuery();
                return true;
            }
            int count = isAnswer ? stored.FailedAnswers : stored.FailedPasswords;
            DateTime start = isAnswer ? stored.FailedAnswerStart : stored.FailedPasswordStart;
            // A new failure series starts when there was none or when the window has passed since
            // its first failure. With a 10-minute window, a series started 12 minutes ago restarts
            // at 1 with the start set to now, while one started 3 minutes ago with count 4 goes on
            // to 5.
            if (count == 0 || now > start.AddMinutes(passwordAttemptWindow))
            {
                count = 0;
                start = now;
            }
            count++;
            // With MaxInvalidPasswordAttempts at 5, that fifth failure sets IsLockedOut and stamps
            // LastLockoutDate with now. Otherwise IsLockedOut is written as 0 and LastLockoutDate
            // keeps its value.
            bool lockOut = count >= maxInvalidPasswordAttempts;
            Command(connection, "UPDATE aspnet_Membership SET " + prefix + "Count = :count, " + prefix + "Start = :start, IsLockedOut = :locked, LastLockoutDate = " +
                (lockOut ? ":now" : "LastLockoutDate") + " WHERE UserId = :id",
                "count", DbType.Int32, count, "start", DbType.DateTime, start, "locked", DbType.Int32, lockOut ? 1 : 0,
                "now", DbType.DateTime, now, "id", DbType.Guid, stored.UserId).ExecuteNonQuery();
            return false;
        }

        #endregion

        #region Users

        /// <summary>
        /// Positional read that depends on the UserColumns order. Email, PasswordQuestion and
        /// Comments may be null; the dates may not.
        /// </summary>
        private MembershipUser ReadUser(IDataReader reader)
        {
            return new MembershipUser(Name, reader.GetString(0), ReadField(reader, 1, DbType.Guid), reader.IsDBNull(2) ? null : reader.GetString(2),
                reader.IsDBNull(3) ? null : reader.GetString(3), reader.IsDBNull(4) ? null : reader.GetString(4),
                Convert.ToBoolean(reader.GetValue(5)), Convert.ToBoolean(reader.GetValue(6)), reader.GetDateTime(7), reader.GetDateTime(8),
                reader.GetDateTime(9), reader.GetDateTime(10), reader.GetDateTime(11));
        }

        /// <summary>
        /// Reads every matching row in user name order and only then cuts the requested page, so
        /// totalRecords counts all matches and the cost grows with the whole result. The value is
        /// bound as DateTime when it is one and as a string otherwise, including when it is null.
        /// </summary>
        private MembershipUserCollection FindUsers(string condition, object value, int pageIndex, int pageSize, out int totalRecords)
        {
            List<MembershipUser> users = new List<MembershipUser>();
            using (DbConnection connection = OpenConnection())
            using (IDataReader reader = Command(connection, "SELECT " + UserColumns + " FROM " + UserTables + condition + " ORDER BY u.LoweredUserName",
                "app", DbType.String, Lowered(ApplicationName), "value", value is DateTime ? DbType.DateTime : DbType.String, value).ExecuteReader())
                while (reader.Read())
                    users.Add(ReadUser(reader));
            MembershipUserCollection result = new MembershipUserCollection();
            foreach (MembershipUser user in DbAspNetCompatibilityHelper.GetPage(users, pageIndex, pageSize, out totalRecords))
                result.Add(user);
            return result;
        }

        /// <summary>
        /// The condition must compare against :value, and only the first row read is used.
        /// </summary>
        private MembershipUser GetUser(string condition, object value, DbType type, bool userIsOnline)
        {
            using (DbConnection connection = OpenConnection())
            {
                MembershipUser user = null;
                object userId = null;
                using (IDataReader reader = Command(connection, "SELECT " + UserColumns + " FROM " + UserTables + condition,
                    "app", DbType.String, Lowered(ApplicationName), "value", type, value).ExecuteReader())
                    if (reader.Read())
                    {
                        user = ReadUser(reader);
                        // Keeps the raw id for the activity update below.
                        userId = ReadField(reader, 1, DbType.Guid);
                    }
                // With userIsOnline set, the activity date is written to both the returned object
                // and the row, using the same timestamp.
                if (user != null && userIsOnline)
                {
                    user.LastActivityDate = DateTime.Now;
                    Command(connection, "UPDATE aspnet_Users SET LastActivityDate = :now WHERE UserId = :id",
                        "now", DbType.DateTime, user.LastActivityDate, "id", DbType.Guid, userId).ExecuteNonQuery();
                }
                return user;
            }
        }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            try
            {
                // The password is checked first, so an invalid password is reported even when the
                // user name is also missing.
                CheckPassword(username, password, true);
            }
            catch (MembershipPasswordException)
            {
                status = MembershipCreateStatus.InvalidPassword;
                return null;
            }
            if (string.IsNullOrEmpty(username))
                status = MembershipCreateStatus.InvalidUserName;
            else if (requiresQuestionAndAnswer && string.IsNullOrEmpty(passwordQuestion))
                status = MembershipCreateStatus.InvalidQuestion;
            else if (requiresQuestionAndAnswer && string.IsNullOrEmpty(passwordAnswer))
                status = MembershipCreateStatus.InvalidAnswer;
            else if (providerUserKey != null && !(providerUserKey is Guid))
                status = MembershipCreateStatus.InvalidProviderUserKey;
            else if (GetUser(username, false) != null)
                status = MembershipCreateStatus.DuplicateUserName;
            else if (requiresUniqueEmail && !string.IsNullOrEmpty(GetUserNameByEmail(email)))
                status = MembershipCreateStatus.DuplicateEmail;
            else
            {
                using (DbConnection connection = OpenConnection())
                {
                    DbAspNetCompatibilityHelper helper = CreateHelper();
                    // Passing true lets the helper create the application row when this is the
                    // application's first user.
                    object applicationId = helper.GetApplicationId(connection, true);
                    // A supplied key has already been checked to be a Guid; without one, a new
                    // Guid is generated.
                    object userId = providerUserKey ?? Guid.NewGuid();
                    DateTime now = DateTime.Now;
                    Command(connection, "INSERT INTO aspnet_Users (UserId, ApplicationId, UserName, LoweredUserName, IsAnonymous, LastActivityDate) VALUES (:id, :app, :name, :lowered, 0, :now)",
                        "id", DbType.Guid, userId, "app", DbType.Guid, applicationId, "name", DbType.String, username,
                        "lowered", DbType.String, Lowered(username), "now", DbType.DateTime, now).ExecuteNonQuery();
                    // Per-user salt: the Base64 of a new Guid's 16 bytes, which is a 24-character
                    // string. It is reused for the password answer here and later by SetPassword.
                    string salt = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                    // The same :now fills the create, last login and last password change dates.
                    // The lockout date and both attempt start dates get the date bound to :never,
                    // and both failure counts start at 0. A null answer is stored as null;
                    // otherwise it is lowered and encoded with the same salt and format.
                    Command(connection, "INSERT INTO aspnet_Membership (UserId, Password, PasswordFormat, PasswordSalt, Email, LoweredEmail, PasswordQuestion, PasswordAnswer, IsApproved, IsLockedOut, CreateDate, LastLoginDate, LastPasswordChangedDate, LastLockoutDate, FailedPasswordAttemptCount, FailedPasswordAttemptStart, FailedAnswerAttemptCount, FailedAnswerAttemptStart) " +
                        "VALUES (:id, :password, :format, :salt, :email, :lemail, :question, :answer, :approved, 0, :now, :now, :now, :never, 0, :never, 0, :never)",
                        "id", DbType.Guid, userId, "password", DbType.String, EncodePassword(password, passwordFormat, salt), "format", DbType.Int32, (int)passwordFormat,
                        "salt", DbType.String, salt, "email", DbType.String, email, "lemail", DbType.String, Lowered(email), "question", DbType.String, passwordQuestion,
                        "answer", DbType.String, passwordAnswer == null ? null : EncodePassword(passwordAnswer.ToLowerInvariant(), passwordFormat, salt),
                        "approved", DbType.Int32, isApproved ? 1 : 0, "now", DbType.DateTime, now, "never", DbType.DateTime, new DateTime(1754, 1, 1)).ExecuteNonQuery();
                }
                status = MembershipCreateStatus.Success;
                // Re-reads the user on a new connection, after the one above is closed, so the
                // returned user holds the stored values.
                return GetUser(username, false);
            }
            // Reached after any failed check, with status already set.
            return null;
        }

        /// <summary>
        /// Without deleteAllRelatedData, only the membership row is deleted and the aspnet_Users
        /// row stays. With it, the dependent tables are cleared before aspnet_Users, which comes
        /// last. An unknown user returns false without deleting; otherwise the result is true when
        /// any row in any table was deleted.
        /// </summary>
        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            using (DbConnection connection = OpenConnection())
            {
                object userId = CreateHelper().GetUserId(connection, username, false);
                if (userId == null)
                    return false;
                string[] tables = deleteAllRelatedData
                    ? new[] { "aspnet_Membership", "aspnet_UsersInRoles", "aspnet_Profile", "aspnet_PersonalizationPerUser", "aspnet_Users" }
                    : new[] { "aspnet_Membership" };
                int deleted = 0;
                foreach (string table in tables)
                    deleted += Command(connection, "DELETE FROM " + table + " WHERE UserId = :id", "id", DbType.Guid, userId).ExecuteNonQuery();
                return deleted > 0;
            }
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            return GetUser(" AND u.LoweredUserName = :value", Lowered(username), DbType.String, userIsOnline);
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            // Rejects a non-Guid key with an exception instead of returning null.
            if (!(providerUserKey is Guid))
                throw new ArgumentException("The provider user key must be a Guid.", "providerUserKey");
            return GetUser(" AND u.UserId = :value", providerUserKey, DbType.Guid, userIsOnline);
        }

        public override string GetUserNameByEmail(string email)
        {
            int total;
            // A null e-mail cannot be compared with =, so it matches rows whose LoweredEmail is
            // null and keeps :value in the SQL as a null. Page 0 with size 1 returns the first
            // match in user name order.
            MembershipUserCollection users = FindUsers(email == null ? " AND m.LoweredEmail IS NULL AND :value IS NULL" : " AND m.LoweredEmail = :value", Lowered(email), 0, 1, out total);
            foreach (MembershipUser user in users)
                return user.UserName;
            return null;
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            // The pattern is lowered and used in LIKE as given, so callers supply their own
            // wildcards. Without any, this is an exact match that ignores case.
            return FindUsers(" AND u.LoweredUserName LIKE :value", Lowered(usernameToMatch), pageIndex, pageSize, out totalRecords);
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            return FindUsers(" AND m.LoweredEmail LIKE :value", Lowered(emailToMatch), pageIndex, pageSize, out totalRecords);
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            // :value is bound to null, so the test is always true and the filter is on the
            // application alone, while the parameter stays referenced.
            return FindUsers(" AND :value IS NULL", null, pageIndex, pageSize, out totalRecords);
        }

        public override int GetNumberOfUsersOnline()
        {
            int total;
            // Counts users active within the last UserIsOnlineTimeWindow minutes. A single page of
            // int.MaxValue holds every row, and only the total is used.
            FindUsers(" AND u.LastActivityDate > :value", DateTime.Now.AddMinutes(-Membership.UserIsOnlineTimeWindow), 0, int.MaxValue, out total);
            return total;
        }

        /// <summary>
        /// Writes only the e-mail, comment, approval and the last login and activity dates; the
        /// name, lock state and password fields are untouched. When unique e-mails are required,
        /// the address may belong only to this same user, with names compared ignoring case.
        /// </summary>
        public override void UpdateUser(MembershipUser user)
        {
            if (requiresUniqueEmail)
            {
                string owner = GetUserNameByEmail(user.Email);
                if (owner != null && !string.Equals(owner, user.UserName, StringComparison.OrdinalIgnoreCase))
                    throw new ProviderException("The e-mail address is already in use.");
            }
            using (DbConnection connection = OpenConnection())
            {
                object userId = CreateHelper().GetUserId(connection, user.UserName, false);
                if (userId == null)
                    throw new ProviderException("The user was not found.");
                Command(connection, "UPDATE aspnet_Membership SET Email = :email, LoweredEmail = :lemail, Comments = :comments, IsApproved = :approved, LastLoginDate = :login WHERE UserId = :id",
                    "email", DbType.String, user.Email, "lemail", DbType.String, Lowered(user.Email), "comments", DbType.String, user.Comment,
                    "approved", DbType.Int32, user.IsApproved ? 1 : 0, "login", DbType.DateTime, user.LastLoginDate, "id", DbType.Guid, userId).ExecuteNonQuery();
                Command(connection, "UPDATE aspnet_Users SET LastActivityDate = :activity WHERE UserId = :id",
                    "activity", DbType.DateTime, user.LastActivityDate, "id", DbType.Guid, userId).ExecuteNonQuery();
            }
        }

        public override bool UnlockUser(string userName)
        {
            using (DbConnection connection = OpenConnection())
            {
                object userId = CreateHelper().GetUserId(connection, userName, false);
                // Clears the lock and both failure counters. Returns false for an unknown user or
                // when no membership row was updated.
                return userId != null && Command(connection, "UPDATE aspnet_Membership SET IsLockedOut = 0, FailedPasswordAttemptCount = 0, FailedAnswerAttemptCount = 0 WHERE UserId = :id",
                    "id", DbType.Guid, userId).ExecuteNonQuery() > 0;
            }
        }

        #endregion

        #region Password operations

        /// <summary>
        /// Unknown, unapproved and locked-out users fail before CheckStored runs, so they add no
        /// failed attempts. A successful check stamps LastLoginDate and LastActivityDate with the
        /// same time.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            using (DbConnection connection = OpenConnection())
            {
                StoredPassword stored = GetStoredPassword(connection, username);
                if (stored == null || !stored.IsApproved || stored.IsLockedOut || !CheckStored(connection, stored, password, false))
                    return false;
                DateTime now = DateTime.Now;
                Command(connection, "UPDATE aspnet_Membership SET LastLoginDate = :now WHERE UserId = :id", "now", DbType.DateTime, now, "id", DbType.Guid, stored.UserId).ExecuteNonQuery();
                Command(connection, "UPDATE aspnet_Users SET LastActivityDate = :now WHERE UserId = :id", "now", DbType.DateTime, now, "id", DbType.Guid, stored.UserId).ExecuteNonQuery();
                return true;
            }
        }

        /// <summary>
        /// Keeps the user's stored format and salt, so a row keeps its format even after
        /// PasswordFormat is reconfigured.
        /// </summary>
        private void SetPassword(DbConnection connection, StoredPassword stored, string newPassword)
        {
            Command(connection, "UPDATE aspnet_Membership SET Password = :password, PasswordFormat = :format, LastPasswordChangedDate = :now WHERE UserId = :id",
                "password", DbType.String, EncodePassword(newPassword, stored.Format, stored.Salt), "format", DbType.Int32, (int)stored.Format,
                "now", DbType.DateTime, DateTime.Now, "id", DbType.Guid, stored.UserId).ExecuteNonQuery();
        }

        /// <summary>
        /// The old password is verified, and a wrong one counted, before the new one is checked. A
        /// rule failure on the new password throws rather than returning false.
        /// </summary>
        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            using (DbConnection connection = OpenConnection())
            {
                StoredPassword stored = GetStoredPassword(connection, username);
                if (stored == null || stored.IsLockedOut || !CheckStored(connection, stored, oldPassword, false))
                    return false;
                CheckPassword(username, newPassword, false);
                SetPassword(connection, stored, newPassword);
                return true;
            }
        }

        /// <summary>
        /// Uses the same verification as ChangePassword. The new answer is lowered and encoded with
        /// the stored format and salt so that CheckStored's answer comparison matches it.
        /// </summary>
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            using (DbConnection connection = OpenConnection())
            {
                StoredPassword stored = GetStoredPassword(connection, username);
                if (stored == null || stored.IsLockedOut || !CheckStored(connection, stored, password, false))
                    return false;
                Command(connection, "UPDATE aspnet_Membership SET PasswordQuestion = :question, PasswordAnswer = :answer WHERE UserId = :id",
                    "question", DbType.String, newPasswordQuestion, "answer", DbType.String, EncodePassword(newPasswordAnswer.ToLowerInvariant(), stored.Format, stored.Salt),
                    "id", DbType.Guid, stored.UserId).ExecuteNonQuery();
                return true;
            }
        }

        /// <summary>
        /// Shared by GetPassword and ResetPassword. It reports problems as exceptions and counts a
        /// wrong answer through CheckStored. When the provider does not require question and
        /// answer, the answer is not checked at all.
        /// </summary>
        private StoredPassword CheckAnswer(DbConnection connection, string username, string answer)
        {
            StoredPassword stored = GetStoredPassword(connection, username);
            if (stored == null)
                throw new ProviderException("The user was not found.");
            if (stored.IsLockedOut)
                throw new MembershipPasswordException("The user is locked out.");
            if (requiresQuestionAndAnswer && !CheckStored(connection, stored, answer, true))
                throw new MembershipPasswordException("The password answer is wrong.");
            return stored;
        }

        /// <summary>
        /// Rows stored in Hashed format make DecodePassword throw; Clear rows come back as stored.
        /// </summary>
        public override string GetPassword(string username, string answer)
        {
            if (!enablePasswordRetrieval)
                throw new NotSupportedException("Password retrieval is not enabled.");
            using (DbConnection connection = OpenConnection())
            {
                StoredPassword stored = CheckAnswer(connection, username, answer);
                return DecodePassword(stored.Password, stored.Format, stored.Salt);
            }
        }

        public override string ResetPassword(string username, string answer)
        {
            if (!enablePasswordReset)
                throw new NotSupportedException("Password reset is not enabled.");
            using (DbConnection connection = OpenConnection())
            {
                StoredPassword stored = CheckAnswer(connection, username, answer);
                // The generated length is at least 14: a minimum of 7 gives 14, and a minimum of
                // 20 gives 20. The new password is stored in the user's existing format.
                string newPassword = Membership.GeneratePassword(Math.Max(minRequiredPasswordLength, 14), minRequiredNonAlphanumericCharacters);
                SetPassword(connection, stored, newPassword);
                return newPassword;
            }
        }

        #endregion
    }
}
