<%@ Page Title="About" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.About" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>About SiteMonitor Enterprise</h2>
    <p><asp:Label ID="lbVersion" runat="server" /></p>
</asp:Content>
