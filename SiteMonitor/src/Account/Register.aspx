<%@ Page Title="Register" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Account.Register" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Create a New Account</h2>
    <asp:CreateUserWizard ID="RegisterUser" runat="server" OnCreatedUser="RegisterUser_CreatedUser">
        <WizardSteps>
            <asp:CreateUserWizardStep ID="RegisterUserWizardStep" runat="server" />
            <asp:CompleteWizardStep runat="server" />
        </WizardSteps>
    </asp:CreateUserWizard>
</asp:Content>
