<%@ Page Language="C#" MasterPageFile="~/StorageConfig/StorageConfig.Master" Inherits="WelreTor.StorageConfig.Google" Title="Google" %>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:TextBox ID="TxtAccessKey" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="TxtAccessKey" EnableClientScript="false" Text="*" />
    <asp:TextBox ID="TxtSecretKey" runat="server" TextMode="Password" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="TxtSecretKey" EnableClientScript="false" Text="*" />
    <asp:Button ID="BtnTestConnection" runat="server" Text="Test Connection" OnClick="BtnTestConnection_Click" />
    <asp:HiddenField ID="HiddenFieldGoodConnection" runat="server" />
    <asp:Panel ID="PanelPickBucket" runat="server">
    <asp:DropDownList ID="DropDownListBuckets" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListBuckets_SelectedIndexChanged" />
    <asp:Panel ID="PanelCreateBucket" runat="server">
    <asp:TextBox ID="TxtNewBucket" runat="server" />
    <asp:Button ID="BtnCreateBucket" runat="server" Text="Create" OnClick="BtnCreateBucket_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelPickFolder" runat="server">
    <asp:Panel ID="PanelFolderDropDown" runat="server" />
    <asp:DropDownList ID="DropDownListFolder" runat="server" />
    <asp:LinkButton ID="LinkButtonNext" runat="server" Text="Finish" OnClick="ButtonFinish_Click" />
    </asp:Panel>
    </asp:Panel>
</asp:Content>
