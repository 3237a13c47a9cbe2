<%@ Page Language="C#" %>
<script runat="server">
  // Stores through each provider what check.aspx reads back on a later request.
  void Page_Load(object sender, EventArgs e) {
    MembershipCreateStatus status;
    Membership.CreateUser("alice", "secret1", "alice@example.com", null, null, true, out status);
    Response.Write("create user: " + status + "\n");
    if (!Roles.RoleExists("users")) Roles.CreateRole("users");
    if (!Roles.IsUserInRole("alice", "users")) Roles.AddUserToRole("alice", "users");
    ProfileBase profile = ProfileBase.Create("alice", true);
    profile.SetPropertyValue("Color", "green");
    profile.SetPropertyValue("Visits", 3);
    profile.Save();
    Session["cart"] = "2 plums";
    Response.Write("stored role, profile and session values\n");
  }
</script>
