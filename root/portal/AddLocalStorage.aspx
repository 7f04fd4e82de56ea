<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.AddLocalStorage" Title="Local storage" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:Panel ID="NamePanel" runat="server">
        Folder name <asp:TextBox ID="StorageName" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="StorageName" ValidationGroup="CIFSSetting" EnableClientScript="false" Text="*" />
    </asp:Panel>
    <asp:Panel ID="CIFSPanel" runat="server">
        Location <asp:TextBox ID="StorageLocation" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="StorageLocation" ValidationGroup="CIFSSetting" EnableClientScript="false" Text="*" />
        User <asp:TextBox ID="StorageUser" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="StorageUser" ValidationGroup="CIFSSetting" EnableClientScript="false" Text="*" />
        Password <asp:TextBox ID="StoragePassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="StoragePassword" ValidationGroup="CIFSSetting" EnableClientScript="false" Text="*" />
    </asp:Panel>
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Continue" ValidationGroup="CIFSSetting" OnClick="OnContinueClick" />
    <asp:LinkButton ID="ButtonBack" runat="server" Text="Cancel" CausesValidation="false" OnClick="ButtonBack_Click" />
</asp:Content>
