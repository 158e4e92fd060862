<%@ Page Title="Change Password" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Account.ChangePasswordSuccess" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Change Password</h2>
    <p>Your password has been changed.</p>
</asp:Content>
