<%@ Page Title="Maintenance Window" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Manage.MaintenanceEdit" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Edit the Maintenance Window</h2>
    <asp:Literal ID="ltmsg" runat="server" />
    <table>
        <tr><td>Name</td><td><asp:TextBox ID="TxtBoxName" runat="server" /></td></tr>
        <tr><td>Description</td><td><asp:TextBox ID="TxtBoxDesc" runat="server" /></td></tr>
        <tr><td>Group</td><td><asp:DropDownList ID="DDLGroup" runat="server" /></td></tr>
        <tr><td>Start (date, time)</td><td><asp:TextBox ID="dtStart" runat="server" /> <asp:TextBox ID="dtStartTime" runat="server" /></td></tr>
        <tr><td>End (date, time)</td><td><asp:TextBox ID="dtEnd" runat="server" /> <asp:TextBox ID="dtEndTime" runat="server" /></td></tr>
        <tr><td>Days</td><td>
            <asp:CheckBox ID="appliesMonday" runat="server" Text="Mon" /> <asp:CheckBox ID="appliesTuesday" runat="server" Text="Tue" />
            <asp:CheckBox ID="appliesWednesday" runat="server" Text="Wed" /> <asp:CheckBox ID="appliesThursday" runat="server" Text="Thu" />
            <asp:CheckBox ID="appliesFriday" runat="server" Text="Fri" /> <asp:CheckBox ID="appliesSaturday" runat="server" Text="Sat" />
            <asp:CheckBox ID="appliesSunday" runat="server" Text="Sun" /></td></tr>
        <tr><td>Only between</td><td><asp:CheckBox ID="cBoxApplySpecificTimeOnly" runat="server" ClientIDMode="Static" Text="these times:" onclick="var d=!document.getElementById('cBoxApplySpecificTimeOnly').checked;document.getElementById('dtTimeStart').disabled=d;document.getElementById('dtTimeEnd').disabled=d;" />
            <asp:TextBox ID="dtTimeStart" runat="server" ClientIDMode="Static" /> <asp:TextBox ID="dtTimeEnd" runat="server" ClientIDMode="Static" /></td></tr>
        <tr><td></td><td><asp:CheckBox ID="cBoxCheckNoNotify" runat="server" Text="Check, but send no notifications" /></td></tr>
    </table>
    <asp:Button ID="Submit" runat="server" Text="Save" OnClick="Submit_Click" />
</asp:Content>
