<%@ Page Language="C#" MasterPageFile="~/StorageConfig/StorageConfig.Master" Inherits="WelreTor.StorageConfig.OpenStackUpdate" Title="OpenStackUpdate" %>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:Label ID="LabelStorage" runat="server" /> <asp:Label ID="LabelStorage1" runat="server" /> <asp:Image ID="ImageStorage" runat="server" />
    <asp:Panel ID="PanelEndPoint" runat="server">
    <asp:TextBox ID="TextBoxEndPoint" runat="server" />
    </asp:Panel>
    <asp:Label ID="LabelAccessKey" runat="server" Text="Access Key" />
    <asp:TextBox ID="TxtAccessKey" runat="server" />
    <asp:Label ID="LabelSecret" runat="server" Text="Secret Key" />
    <asp:TextBox ID="TxtSecretKey" runat="server" TextMode="Password" />
    <asp:Button ID="BtnTestConnection" runat="server" Text="Test Connection" OnClick="BtnTestConnection_Click" />
    <asp:HiddenField ID="HiddenFieldGoodConnection" runat="server" />
    <asp:Panel ID="PanelPickBucket" runat="server">
    <asp:Label ID="LabelOldBucket" runat="server" />
    <asp:DropDownList ID="DropDownListBuckets" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListBuckets_SelectedIndexChanged" />
    <asp:Panel ID="PanelCreateBucket" runat="server">
    <asp:TextBox ID="TxtNewBucket" runat="server" />
    <asp:Button ID="BtnCreateBucket" runat="server" Text="Create" OnClick="BtnCreateBucket_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelPickFolder" runat="server">
    <asp:DropDownList ID="DropDownListFolder" runat="server" />
    <asp:Button ID="ButtonFinish" runat="server" Text="Save" OnClick="ButtonFinish_Click" />
    </asp:Panel>
    </asp:Panel>
</asp:Content>
