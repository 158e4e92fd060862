<%@ Page Title="Change Password" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Account.ChangePassword" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Change Password</h2>
    <asp:ChangePassword ID="ChangeUserPassword" runat="server" SuccessPageUrl="~/Account/ChangePasswordSuccess.aspx" />
</asp:Content>
