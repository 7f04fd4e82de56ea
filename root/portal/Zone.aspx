<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.Zone" Title="Zone" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Zone</h2>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p>Node <asp:TextBox ID="NodeName" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="NodeName" ErrorMessage="Required" /></p>
    <p>Zone namespace service <asp:TextBox ID="NameSpaceEP" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="NameSpaceEP" ErrorMessage="Required" /></p>
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Save" OnClick="OnContinueClick" />
</asp:Content>
