<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.ResellerLoginPage" Title="Reseller sign-in" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="LoginLeftImage" runat="server" />
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p>E-mail <asp:TextBox ID="UserName" runat="server" />
        <asp:RequiredFieldValidator ID="reqName" runat="server" ControlToValidate="UserName" ErrorMessage="Required" /></p>
    <p>Password <asp:TextBox ID="Password" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="Password" ErrorMessage="Required" /></p>
    <asp:Button ID="Button1" runat="server" Text="Sign in" OnClick="ButtonLogin_Click" />
</asp:Content>
