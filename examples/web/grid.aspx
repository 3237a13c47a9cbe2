<%@ Page Language="C#" %>
<%@ Register TagPrefix="ora" Namespace="Devart.Data.Oracle.Web" Assembly="Devart.Data.Oracle.Web" %>
<script runat="server">
  // ?sort=EXPR[&desc=1]: the items sorted on the server; ?page=N: page N (from 0) of two rows.
  void Page_Load(object sender, EventArgs e) {
    grid.AllowPaging = Request.QueryString["page"] != null;
    grid.PageIndex = int.Parse(Request.QueryString["page"] ?? "0");
    if (Request.QueryString["sort"] != null)
      grid.Sort(Request.QueryString["sort"], Request.QueryString["desc"] != null ? SortDirection.Descending : SortDirection.Ascending);
  }
</script>
<html><body><form runat="server">
<ora:OracleDataSource ID="items" runat="server" ConnectionString="<%$ ConnectionStrings:Oracle %>"
  SelectCommand="SELECT id, name FROM items ORDER BY id" DataPagingMode="Auto" />
<asp:GridView ID="grid" runat="server" DataSourceID="items" AllowSorting="true" PageSize="2" />
</form></body></html>
