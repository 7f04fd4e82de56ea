<%@ Page Language="C#" MasterPageFile="~/StorageConfig/StorageConfig.Master" Inherits="WelreTor.StorageConfig.GoogleDrive" Title="GoogleDrive" %>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <p>Your files stay in your own Google Drive account.</p>
    <asp:Button ID="Button1" runat="server" Text="Continue" OnClick="Button1_Click" />
</asp:Content>
