<%@ Page Language="C#" %>
<script runat="server">
  // Reads back what setup.aspx stored.
  void Page_Load(object sender, EventArgs e) {
    Response.Write("validate alice/secret1: " + Membership.ValidateUser("alice", "secret1") + "\n");
    Response.Write("validate alice/wrong: " + Membership.ValidateUser("alice", "wrong") + "\n");
    Response.Write("roles of alice: " + string.Join(",", Roles.GetRolesForUser("alice")) + "\n");
    ProfileBase profile = ProfileBase.Create("alice", true);
    Response.Write("profile: Color=" + profile.GetPropertyValue("Color") + " Visits=" + profile.GetPropertyValue("Visits") + "\n");
    Response.Write("session cart: " + Session["cart"] + "\n");
    foreach (SiteMapNode node in SiteMap.RootNode.GetAllNodes())
      Response.Write("site map: " + node.Title + " " + node.Url + " under " + node.ParentNode.Title + "\n");
  }
</script>
