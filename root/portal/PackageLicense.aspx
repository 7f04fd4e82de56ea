<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.PackageLicense" Title="Package licence" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p><asp:Label ID="LabelInformation" runat="server" /></p>
    <p>Company <asp:TextBox ID="Company" runat="server" /></p>
    <p>E-mail <asp:TextBox ID="TextBoxEmail" runat="server" /></p>
    <p>Users <asp:Label ID="SetUserCount" runat="server" /> plus <asp:TextBox ID="MoreCount" runat="server" /></p>
    <p><asp:Label ID="LabelUsed" runat="server" /></p>
    <p>Storage line <asp:TextBox ID="TextBoxStorageLine" runat="server" Text="20000" /></p>
    <asp:Panel ID="PanelLicenseInfo" runat="server">
        <p>Created <asp:Label ID="TextBoxCreateTime" runat="server" /></p>
        <p>Granted <asp:Label ID="TextBoxGrantTime" runat="server" /></p>
        <p>Expires <asp:Label ID="TextBoxExpireTime" runat="server" /></p>
        <p><asp:Label ID="TextBoxLicense" runat="server" /></p>
    </asp:Panel>
    <asp:Button ID="ButtonGenerate" runat="server" OnClick="ButtonGenerate_Click" />
    <asp:LinkButton ID="LinkButtonImport" runat="server" Text="Import licence" OnClick="LinkButtonImport_Click" />
    <asp:LinkButton ID="LinkButton1" runat="server" Text="Purchase" OnClick="LinkButton1_Click" />
    <p>Licence request<br /><asp:TextBox ID="LRF" runat="server" TextMode="MultiLine" Rows="8" Columns="80" /></p>
</asp:Content>
