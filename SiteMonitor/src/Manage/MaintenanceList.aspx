<%@ Page Title="Maintenance Windows" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Manage.MaintenanceList" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Maintenance Windows</h2>
    <p><a href="MaintenanceAdd.aspx">Add a maintenance window</a></p>
    <asp:ListView ID="ListView1" runat="server" Visible="false">
        <LayoutTemplate>
            <table>
                <tr><th>Name</th><th>Group</th><th>From</th><th>To</th><th>Check, no notify</th><th>Set by</th><th></th></tr>
                <tr runat="server" id="itemPlaceholder" />
            </table>
        </LayoutTemplate>
        <ItemTemplate>
            <tr>
                <td><%# Eval("Name") %></td>
                <td><%# Eval("Group") %></td>
                <td><%# Eval("WindowStart") %></td>
                <td><%# Eval("WindowEnd") %></td>
                <td><%# Eval("CheckButNoNotif") %></td>
                <td><%# Eval("SetBy") %></td>
                <td><asp:Literal runat="server" OnDataBinding="ActionsLabel_DataBinding" /></td>
            </tr>
        </ItemTemplate>
        <EmptyDataTemplate><p>No maintenance windows.</p></EmptyDataTemplate>
    </asp:ListView>
    <asp:DataPager ID="DataPagerListView1" runat="server" PagedControlID="ListView1" PageSize="20" OnPreRender="DataPagerListView1_PreRender">
        <Fields><asp:NumericPagerField /></Fields>
    </asp:DataPager>
</asp:Content>
