<%@ Page Title="Account" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Account.Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Account</h2>
    <p><a href="ChangePassword.aspx">Change password</a> | <a href="ManageUsers.aspx">Manage users</a></p>
</asp:Content>
