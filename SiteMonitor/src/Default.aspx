<%@ Page Title="Home" Language="C#" MasterPageFile="~/Site.Master" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>SiteMonitor Enterprise</h2>
    <p>Watches your web sites and hosts. Open the <a href="Dashboard.aspx">Dashboard</a> for their state.</p>
</asp:Content>
