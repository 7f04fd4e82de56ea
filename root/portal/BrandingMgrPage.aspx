<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.BrandingMgrPage" Title="Branding" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Branding</h2>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p><asp:Label ID="DnsPrefix" runat="server" Text="http://" /><asp:TextBox ID="DnsSubDomain" runat="server" /><asp:Label ID="DnsDomain" runat="server" Text=".your-domain" /></p>
    <p>Product name <asp:TextBox ID="ProductName" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="ProductName" ErrorMessage="Required" /></p>
    <p>Application icon <asp:TextBox ID="ApplicationIconUrl" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="ApplicationIconUrl" ErrorMessage="Required" /></p>
    <p>Drive icon <asp:TextBox ID="DriveIconUrl" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="DriveIconUrl" ErrorMessage="Required" /></p>
    <p>Logo <asp:TextBox ID="LogoImage" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="LogoImage" ErrorMessage="Required" /></p>
    <p>Sign-in image <asp:TextBox ID="LoginLeftPage" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="LoginLeftPage" ErrorMessage="Required" /></p>
    <p>About us <asp:TextBox ID="AboutUsUrl" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="AboutUsUrl" ErrorMessage="Required" /></p>
    <p>Welcome mail (administrator)<br /><asp:TextBox ID="WelcomeAdmin" runat="server" TextMode="MultiLine" Rows="6" Columns="80" /></p>
    <p>Welcome mail (user)<br /><asp:TextBox ID="WelcomeSubUser" runat="server" TextMode="MultiLine" Rows="6" Columns="80" /></p>
    <p>Shared file mail<br /><asp:TextBox ID="WelcomeShare" runat="server" TextMode="MultiLine" Rows="6" Columns="80" /></p>
    <asp:HiddenField ID="BrandingObjectId" runat="server" />
    <asp:HiddenField ID="BrandingCluster" runat="server" />
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Save" OnClick="OnContinueClick" />
</asp:Content>
