<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.EditEndPoint" Title="End points" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>This node's end points</h2>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p>External address <asp:TextBox ID="ExternalDNS" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="ExternalDNS" ErrorMessage="Required" /></p>
    <p>Namespace service <asp:TextBox ID="NameSpaceEP" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="NameSpaceEP" ErrorMessage="Required" /></p>
    <p>Portal <asp:TextBox ID="PortalEP" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="PortalEP" ErrorMessage="Required" /></p>
    <p>Cloud proxy relay <asp:TextBox ID="LocalProxyEP" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="LocalProxyEP" ErrorMessage="Required" /></p>
    <p>Local storage <asp:TextBox ID="LocalStor" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="LocalStor" ErrorMessage="Required" /></p>
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Save" OnClick="OnContinueClick" />
</asp:Content>
