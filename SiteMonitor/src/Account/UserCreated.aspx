<%@ Page Title="Account Created" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Account.UserCreated" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Account Created</h2>
    <p>Your account waits for approval from the monitoring host. You can log in once it is approved.</p>
</asp:Content>
