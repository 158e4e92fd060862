<%@ Page Title="Manage Users" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Account.ManageUsers" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Manage Users</h2>
    <asp:Literal ID="ltmessage" runat="server" />
    <asp:Literal ID="userList" runat="server" />
</asp:Content>
