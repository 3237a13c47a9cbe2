/*
 * Exercises the ASP.NET providers for Oracle (membership, roles, profiles, session state, site
 * map) and OracleDataSource. They run against a database built from the providers' SQL script plus
 * a small items table and site map rows. Provider initializes any provider with the connection
 * string name "Oracle", an application name and extra name/value settings, and each test passes an
 * application name of its own. Private methods are reached by reflection to check how Guid values
 * map to Raw parameters and how a null column reads back.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Devart.Common.Web;
using Devart.Data.Oracle;
using Devart.Data.Oracle.Web;
using Devart.Data.Oracle.Web.Providers;
using Xunit;

public class WebProvidersTest
{
  // The providers read the connection string "Oracle" of the tests' App.config: server WEBTEST.
  static readonly string ConnectionString = StandIn.Create("WEBTEST", File.ReadAllText(Root("003_Devart/WebProviders.sql")) +
    "CREATE TABLE items (id NUMBER PRIMARY KEY, name VARCHAR2(30)); INSERT INTO items VALUES (1, 'pear'), (2, 'apple'), (3, 'plum');" +
    "INSERT INTO aspnet_SiteMap VALUES (2, 'Grid', NULL, '/grid.aspx', NULL, 1), (1, 'Home', NULL, '/', NULL, NULL), (3, 'Rows', NULL, '/rows.aspx', 'users', 2);");

  static string Root(string path)
  {
    return Path.Combine(StandIn.Root, path);
  }

  static T Provider<T>(T provider, string applicationName, params string[] settings) where T : System.Configuration.Provider.ProviderBase
  {
    NameValueCollection config = new NameValueCollection { { "connectionStringName", "Oracle" }, { "applicationName", applicationName } };
    // settings holds name and value pairs, and i steps by two, so four strings add two keys.
    for (int i = 0; i < settings.Length; i += 2)
      config.Add(settings[i], settings[i + 1]);
    // Each provider is initialized under its own type name.
    provider.Initialize(typeof(T).Name, config);
    return provider;
  }

  static OracleMembershipProvider Membership(string applicationName)
  {
    // Passwords need six characters and no symbols, three wrong passwords lock a user out, and no
    // question and answer is required. The InvalidPassword and lockout cases rest on these values.
    return Provider(new OracleMembershipProvider(), applicationName, "requiresQuestionAndAnswer", "false", "minRequiredPasswordLength", "6",
      "minRequiredNonalphanumericCharacters", "0", "maxInvalidPasswordAttempts", "3");
  }

  [Fact]
  public void MembershipCreatesValidatesChangesAndDeletesUsers()
  {
    OracleMembershipProvider membership = Membership("/members");
    MembershipCreateStatus status;
    MembershipUser user = membership.CreateUser("bob", "secret1", "bob@example.com", null, null, true, null, out status);
    Assert.Equal(MembershipCreateStatus.Success, status);
    Assert.IsType<Guid>(user.ProviderUserKey);
    // User names are compared without regard to case, so BOB duplicates the existing user.
    membership.CreateUser("BOB", "secret2", "other@example.com", null, null, true, null, out status);
    Assert.Equal(MembershipCreateStatus.DuplicateUserName, status);
    // A five-character password is under the six-character minimum.
    membership.CreateUser("carl", "short", "carl@example.com", null, null, true, null, out status);
    Assert.Equal(MembershipCreateStatus.InvalidPassword, status);

    Assert.True(membership.ValidateUser("bob", "secret1"));
    Assert.False(membership.ValidateUser("bob", "secret2"));
    Assert.True(membership.ChangePassword("bob", "secret1", "secret3"));
    Assert.False(membership.ValidateUser("bob", "secret1"));
    Assert.True(membership.ValidateUser("bob", "secret3"));

    Assert.Equal("bob", membership.GetUser(user.ProviderUserKey, false).UserName);
    user.Email = "robert@example.com";
    membership.UpdateUser(user);
    // Lookup by email also ignores case.
    Assert.Equal("bob", membership.GetUserNameByEmail("ROBERT@example.com"));
    int total;
    // FindUsersByName takes a LIKE pattern, here page 0 of size 10, and reports the total through
    // the out argument.
    Assert.Equal(new[] { "bob" }, membership.FindUsersByName("b%", 0, 10, out total).Cast<MembershipUser>().Select(u => u.UserName));
    // true also deletes the user's related data.
    Assert.True(membership.DeleteUser("bob", true));
    Assert.Null(membership.GetUser("bob", false));
  }

  [Fact]
  public void WrongPasswordsLockTheUserOut()
  {
    OracleMembershipProvider membership = Membership("/lockout");
    MembershipCreateStatus status;
    membership.CreateUser("dora", "secret1", "dora@example.com", null, null, true, null, out status);
    // The third failure reaches maxInvalidPasswordAttempts. From then on even the right password
    // is refused until UnlockUser.
    for (int i = 0; i < 3; i++)
      Assert.False(membership.ValidateUser("dora", "wrong"));
    Assert.True(membership.GetUser("dora", false).IsLockedOut);
    Assert.False(membership.ValidateUser("dora", "secret1"));
    Assert.True(membership.UnlockUser("dora"));
    Assert.True(membership.ValidateUser("dora", "secret1"));
  }

  [Fact]
  public void GuidMappingsRejectMissingValues()
  {
    BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
    OracleParameter parameter = new OracleParameter();
    // ApplyParameterInfo is private. A Guid is stored as a Raw parameter holding the Guid's byte
    // array.
    MethodInfo apply = typeof(OracleMembershipProvider).GetMethod("ApplyParameterInfo", flags);
    apply.Invoke(new OracleMembershipProvider(), new object[] { parameter, DbType.Guid, Guid.Empty });
    Assert.Equal(OracleDbType.Raw, parameter.OracleDbType);
    Assert.Equal(Guid.Empty.ToByteArray(), parameter.Value);
    // The membership mapping casts a null Guid and fails; the role mapping leaves the value unset.
    Assert.IsType<NullReferenceException>(Assert.Throws<TargetInvocationException>(() => apply.Invoke(new OracleMembershipProvider(), new object[] { parameter, DbType.Guid, null })).InnerException);
    // The parameter still holds the bytes from the first call, which shows that the role mapping
    // did not overwrite its value.
    typeof(OracleRoleProvider).GetMethod("ApplyParameterInfo", flags).Invoke(new OracleRoleProvider(), new object[] { parameter, DbType.Guid, null });
    Assert.Equal(Guid.Empty.ToByteArray(), parameter.Value);
    // Reading a null Raw column as a Guid fails.
    using (OracleConnection connection = new OracleConnection(ConnectionString))
    {
      connection.Open();
      using (IDataReader reader = new OracleCommand("SELECT NULL FROM dual", connection).ExecuteReader())
      {
        reader.Read();
        // Reading a null column as a Guid throws ArgumentNullException, which reflection wraps in
        // TargetInvocationException.
        Exception error = Assert.Throws<TargetInvocationException>(() => typeof(OracleProfileProvider).GetMethod("ReadField", flags).Invoke(new OracleProfileProvider(), new object[] { reader, 0, DbType.Guid }));
        Assert.IsType<ArgumentNullException>(error.InnerException);
      }
    }
  }

  [Fact]
  public void RolesHoldTheirUsers()
  {
    OracleRoleProvider roles = Provider(new OracleRoleProvider(), "/roles");
    roles.CreateRole("admins");
    roles.CreateRole("users");
    roles.AddUsersToRoles(new[] { "ann", "ben" }, new[] { "users" });
    roles.AddUsersToRoles(new[] { "ann" }, new[] { "admins" });
    // Role checks ignore the case of the user name.
    Assert.True(roles.IsUserInRole("ANN", "admins"));
    Assert.False(roles.IsUserInRole("ben", "admins"));
    Assert.Equal(new[] { "admins", "users" }, roles.GetRolesForUser("ann"));
    Assert.Equal(new[] { "ann", "ben" }, roles.GetUsersInRole("users"));
    // With throwOnPopulatedRole true, a role that still has users is refused with
    // ProviderException.
    Assert.Throws<System.Configuration.Provider.ProviderException>(() => roles.DeleteRole("users", true));
    roles.RemoveUsersFromRoles(new[] { "ann" }, new[] { "users" });
    Assert.Equal(new[] { "ben" }, roles.GetUsersInRole("users"));
    // With the flag false, admins is deleted even though it still holds a user.
    Assert.True(roles.DeleteRole("admins", false));
    Assert.Equal(new[] { "users" }, roles.GetAllRoles());
  }

  static SettingsPropertyCollection ProfileProperties()
  {
    SettingsPropertyCollection properties = new SettingsPropertyCollection();
    // The three properties cover ProviderSpecific, String and Binary serialization. Visits
    // defaults to 0, which is what a deleted profile reads back.
    properties.Add(new SettingsProperty("Color", typeof(string), null, false, null, SettingsSerializeAs.ProviderSpecific, new SettingsAttributeDictionary(), true, true));
    properties.Add(new SettingsProperty("Visits", typeof(int), null, false, 0, SettingsSerializeAs.String, new SettingsAttributeDictionary(), true, true));
    properties.Add(new SettingsProperty("Picture", typeof(byte[]), null, false, null, SettingsSerializeAs.Binary, new SettingsAttributeDictionary(), true, true));
    return properties;
  }

  [Fact]
  public void ProfilesAreSavedLoadedAndDeleted()
  {
    OracleProfileProvider profiles = Provider(new OracleProfileProvider(), "/profiles");
    SettingsContext context = new SettingsContext { { "UserName", "eve" }, { "IsAuthenticated", true } };
    SettingsPropertyValueCollection values = profiles.GetPropertyValues(context, ProfileProperties());
    values["Color"].PropertyValue = "blue";
    values["Visits"].PropertyValue = 7;
    values["Picture"].PropertyValue = new byte[] { 1, 2, 3 };
    profiles.SetPropertyValues(context, values);

    SettingsPropertyValueCollection loaded = profiles.GetPropertyValues(context, ProfileProperties());
    Assert.Equal("blue", loaded["Color"].PropertyValue);
    Assert.Equal(7, loaded["Visits"].PropertyValue);
    Assert.Equal(new byte[] { 1, 2, 3 }, loaded["Picture"].PropertyValue);
    // The cutoff is a minute in the future, so the profile just saved counts as inactive. It is
    // authenticated, hence 1 for Authenticated and 0 for Anonymous.
    Assert.Equal(1, profiles.GetNumberOfInactiveProfiles(System.Web.Profile.ProfileAuthenticationOption.Authenticated, DateTime.Now.AddMinutes(1)));
    Assert.Equal(0, profiles.GetNumberOfInactiveProfiles(System.Web.Profile.ProfileAuthenticationOption.Anonymous, DateTime.Now.AddMinutes(1)));
    Assert.Equal(1, profiles.DeleteProfiles(new[] { "eve" }));
    // After deletion, the properties fall back to their defaults.
    Assert.Equal(0, profiles.GetPropertyValues(context, ProfileProperties())["Visits"].PropertyValue);
  }

  [Fact]
  public void SessionItemsAreStoredLockedRemovedAndExpire()
  {
    OracleSessionStateStore store = Provider(new OracleSessionStateStore(), "/sessions");
    // The item times out after 20 minutes and is saved as a new item.
    SessionStateStoreData data = store.CreateNewStoreData(null, 20);
    data.Items["cart"] = "3 figs";
    store.SetAndReleaseItemExclusive(null, "s1", data, null, true);

    bool locked;
    TimeSpan lockAge;
    object lockId;
    SessionStateActions actions;
    // GetItemExclusive takes the lock. Until ReleaseItemExclusive is called with the returned
    // lockId, a plain GetItem gets null with locked set to true.
    SessionStateStoreData read = store.GetItemExclusive(null, "s1", out locked, out lockAge, out lockId, out actions);
    Assert.Equal("3 figs", read.Items["cart"]);
    Assert.Null(store.GetItem(null, "s1", out locked, out lockAge, out lockId, out actions));
    Assert.True(locked);
    store.ReleaseItemExclusive(null, "s1", lockId);
    Assert.Equal("3 figs", store.GetItem(null, "s1", out locked, out lockAge, out lockId, out actions).Items["cart"]);
    // RemoveItem with the lock id deletes the session. GetItem then returns null with locked
    // false, which is the case for an item that is not found.
    store.RemoveItem(null, "s1", lockId, read);
    Assert.Null(store.GetItem(null, "s1", out locked, out lockAge, out lockId, out actions));
    Assert.False(locked);

    // An uninitialized item reads back with the InitializeItem action. With a timeout of 0 it has
    // already expired and reads as null.
    store.CreateUninitializedItem(null, "s2", 20);
    Assert.NotNull(store.GetItem(null, "s2", out locked, out lockAge, out lockId, out actions));
    Assert.Equal(SessionStateActions.InitializeItem, actions);
    store.CreateUninitializedItem(null, "s3", 0);
    Assert.Null(store.GetItem(null, "s3", out locked, out lockAge, out lockId, out actions));
  }

  /// <summary>Runs in an ASP.NET application domain, which site map nodes need.</summary>
  public class SiteMapProbe : MarshalByRefObject
  {
    public string Describe()
    {
      // The provider needs a current HttpContext, so one is made from a simple worker request.
      // Every node below the root is described by its title, URL, parent title and roles.
      HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("default.aspx", "", new StringWriter()));
      OracleSiteMapProvider siteMap = new OracleSiteMapProvider();
      siteMap.Initialize("OracleSiteMap", new NameValueCollection { { "connectionStringName", "Oracle" } });
      return string.Join("; ", siteMap.RootNode.GetAllNodes().Cast<SiteMapNode>().Select(n => n.Title + " " + n.Url + " under " + n.ParentNode.Title +
        (n.Roles == null ? "" : " for " + string.Join(",", n.Roles.Cast<string>()))));
    }
  }

  [Fact]
  public void SiteMapIsBuiltFromItsTable()
  {
    string site = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
    // The temporary site gets copies of the test assemblies in bin and the test configuration as
    // web.config, so the new application finds the providers and the "Oracle" connection string.
    Directory.CreateDirectory(Path.Combine(site, "bin"));
    foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
      File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
    File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(site, "web.config"));
    // CreateApplicationHost builds the probe inside the new ASP.NET application domain and returns
    // a proxy to it, which is why SiteMapProbe derives from MarshalByRefObject.
    SiteMapProbe probe = (SiteMapProbe)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(SiteMapProbe), "/", site);
    Assert.Equal("Grid /grid.aspx under Home; Rows /rows.aspx under Grid for users", probe.Describe());
  }

  static string Select(DataPagingMode mode, string sort, DataSourceSelectArguments arguments = null, SqlDataSourceMode sourceMode = SqlDataSourceMode.DataSet)
  {
    // Builds a source over the items table in the given modes, records the command text from
    // Selecting, and joins the names returned. In DataSet mode each row is read as a DataRowView,
    // and in DataReader mode as an IDataRecord.
    OracleDataSource source = new OracleDataSource(ConnectionString, "SELECT id, name FROM items ORDER BY id") { DataPagingMode = mode, DataSourceMode = sourceMode };
    string commandText = null;
    source.Selecting += (s, e) => commandText = e.Command.CommandText;
    // When arguments are passed in, sort is ignored and their own sort expression applies.
    arguments = arguments ?? new DataSourceSelectArguments(sort);
    string rows = null;
    ((IDataSource)source).GetView("").Select(arguments, data => rows = string.Join(",", data.Cast<object>().Select(r => r is DataRowView ? ((DataRowView)r)["name"] : ((IDataRecord)r)["name"])));
    return commandText + " => " + rows;
  }

  [Fact]
  public void DataSourceSortsAndCountsOnTheServerInAutoMode()
  {
    DataSourceSelectArguments arguments = new DataSourceSelectArguments("name DESC") { RetrieveTotalRowCount = true };
    // In Auto mode the sort expression replaces the query's ORDER BY on the server, and the total
    // row count is filled in.
    Assert.Equal("SELECT id, name FROM items ORDER BY name DESC => plum,pear,apple", Select(DataPagingMode.Auto, null, arguments));
    Assert.Equal(3, arguments.TotalRowCount);
    // A DataReader select still holds the connection open when the count runs.
    arguments = new DataSourceSelectArguments { RetrieveTotalRowCount = true };
    Assert.Equal("SELECT id, name FROM items ORDER BY id => pear,apple,plum", Select(DataPagingMode.Auto, null, arguments, SqlDataSourceMode.DataReader));
    Assert.Equal(3, arguments.TotalRowCount);
    // In Manual and Disabled modes the command text stays unchanged despite the sort.
    Assert.StartsWith("SELECT id, name FROM items ORDER BY id =>", Select(DataPagingMode.Manual, "name"));
    Assert.StartsWith("SELECT id, name FROM items ORDER BY id =>", Select(DataPagingMode.Disabled, "name"));
  }
}
