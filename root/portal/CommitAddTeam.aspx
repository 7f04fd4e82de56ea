<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.CommitAddTeam" Title="New tenant" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:Label ID="InfoMsg" runat="server" />
</asp:Content>
