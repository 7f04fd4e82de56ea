<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.WorkerNode" Title="Worker node" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Worker node</h2>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p>Node <asp:TextBox ID="NodeName" runat="server" /></p>
    <p>External address <asp:TextBox ID="ExternalDNS" runat="server" /></p>
    <p>Namespace service <asp:TextBox ID="NameSpaceEP" runat="server" /></p>
    <p>Portal <asp:TextBox ID="PortalEP" runat="server" /></p>
    <p>Cloud proxy relay <asp:TextBox ID="LocalProxyEP" runat="server" /></p>
    <p>Local storage <asp:TextBox ID="LocalStor" runat="server" /></p>
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Save" OnClick="OnContinueClick" />
</asp:Content>
