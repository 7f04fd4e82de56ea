<%@ Page Language="C#" MasterPageFile="~/StorageConfig/StorageConfig.Master" Inherits="WelreTor.StorageConfig.KeyStoneUpdate" Title="KeyStoneUpdate" %>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:Label ID="LabelStorage" runat="server" /> <asp:Label ID="LabelStorage1" runat="server" /> <asp:Image ID="ImageStorage" runat="server" />
    <asp:Panel ID="PanelEndPoint" runat="server">
    <asp:TextBox ID="TextBoxEndPoint" runat="server" />
    </asp:Panel>
    <asp:Label ID="Label2" runat="server" Text="Region" />
    <asp:TextBox ID="TxtRegion" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="TxtRegion" EnableClientScript="false" Text="*" />
    <asp:Label ID="LabelAccessKey" runat="server" Text="Tenant" />
    <asp:TextBox ID="TxtAccessKey" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="TxtAccessKey" EnableClientScript="false" Text="*" />
    <asp:RadioButton ID="RadioButtonTName" runat="server" GroupName="Tenant" Text="Tenant name" Checked="true" />
    <asp:RadioButton ID="RadioButtonTID" runat="server" GroupName="Tenant" Text="Tenant ID" />
    <asp:Label ID="Label1" runat="server" Text="Username" />
    <asp:TextBox ID="TxtUsername" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="TxtUsername" EnableClientScript="false" Text="*" />
    <asp:Label ID="LabelSecret" runat="server" Text="Password" />
    <asp:TextBox ID="TxtSecretKey" runat="server" TextMode="Password" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="TxtSecretKey" EnableClientScript="false" Text="*" />
    <asp:Button ID="BtnTestConnection" runat="server" Text="Test Connection" OnClick="BtnTestConnection_Click" />
    <asp:HiddenField ID="HiddenFieldGoodConnection" runat="server" />
    <asp:Panel ID="PanelPickBucket" runat="server">
    <asp:Label ID="LabelExpire" runat="server" /> <asp:Label ID="LabelStorageUrl" runat="server" />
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
