<%@ Page Title="Delete Maintenance Window" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Manage.MaintenanceDelete" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Delete Maintenance Window</h2>
    <p>Delete this maintenance window?</p>
    <asp:Literal ID="msgLit" runat="server" />
    <asp:Button ID="btnOK" runat="server" Text="Delete" OnClick="btnOK_Click" /> <a href="MaintenanceList.aspx">Cancel</a>
</asp:Content>
