<%@ Page Title="Unauthorized" Language="C#" MasterPageFile="~/Site.Master" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Unauthorized</h2>
    <p>Please <a href="Account/Login.aspx">log in</a> to see this page.</p>
</asp:Content>
