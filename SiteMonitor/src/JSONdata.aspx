<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.JSONdata" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <p>JSON data for the dashboard: JSONdata.aspx?Option=...</p>
</asp:Content>
