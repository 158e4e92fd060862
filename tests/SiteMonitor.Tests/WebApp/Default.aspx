<%@ Page Language="C#" %>
<script runat="server">
protected void Page_Load(object s, EventArgs e) { Response.Cookies.Add(new HttpCookie("seen", "yes")); }
</script>
<html><body>Hello <%= Server.HtmlEncode(Request.QueryString["name"]) %>; cookie=<%= Request.Cookies["seen"] != null ? Request.Cookies["seen"].Value : "none" %>; <%= Request.HttpMethod %> field=<%= Request.Form["field"] %>; agent=<%= Request.UserAgent %></body></html>
