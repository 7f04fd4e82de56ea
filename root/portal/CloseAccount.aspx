<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.CloseAccount" Title="Close account" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Close account</h2>
    <p>Please tell us why:</p>
    <asp:TextBox ID="Feedback" runat="server" TextMode="MultiLine" Rows="5" Columns="50" />
    <p><asp:Label ID="ErrorMsg" runat="server" CssClass="error" /></p>
    <asp:Button ID="AddUserAclNow" runat="server" Text="Close my account" OnClick="AddUserAclNow_Click" />
    <asp:Button ID="CancelChange" runat="server" Text="Cancel" OnClientClick="window.close(); return false;" />
</asp:Content>
