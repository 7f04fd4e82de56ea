<%@ Page Language="C#" MasterPageFile="~/StorageConfig/StorageConfig.Master" Inherits="WelreTor.StorageConfig.Atmos2Update" Title="Atmos2Update" %>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:Label ID="LabelStorage" runat="server" /> <asp:Label ID="LabelStorage1" runat="server" /> <asp:Image ID="ImageStorage" runat="server" />
    <asp:Panel ID="PanelEndPoint" runat="server">
    <asp:TextBox ID="TextBoxEndPoint" runat="server" />
    </asp:Panel>
    <asp:Label ID="LabelAccessKey" runat="server" Text="Subtenant ID" />
    <asp:TextBox ID="TxtSubtenant" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="TxtSubtenant" EnableClientScript="false" Text="*" />
    <asp:Label ID="Label1" runat="server" Text="UID" />
    <asp:TextBox ID="TxtUID" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="TxtUID" EnableClientScript="false" Text="*" />
    <asp:Label ID="LabelSecret" runat="server" Text="Shared Secret" />
    <asp:TextBox ID="TxtSecretKey" runat="server" TextMode="Password" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="TxtSecretKey" EnableClientScript="false" Text="*" />
    <asp:Button ID="BtnTestConnection" runat="server" Text="Test Connection" OnClick="BtnTestConnection_Click" />
    <asp:HiddenField ID="HiddenFieldGoodConnection" runat="server" />
    <asp:Panel ID="PanelPickBucket" runat="server">
    <asp:Label ID="LabelServiceInfo" runat="server" /> <asp:Label ID="LabelFullTokenId" runat="server" />
    <asp:Panel ID="PanelCreateBucket" runat="server">
    </asp:Panel>
    <asp:Panel ID="PanelPickFolder" runat="server">
    <asp:Panel ID="PanelFolderDropDown" runat="server" />
    <asp:DropDownList ID="DropDownListFolder" runat="server" />
    <asp:LinkButton ID="LinkButtonNext" runat="server" Text="Finish" OnClick="ButtonFinish_Click" />
    </asp:Panel>
    </asp:Panel>
</asp:Content>
