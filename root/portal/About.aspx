<%@ Page Language="C#" MasterPageFile="~/PortalMaster.Master" Inherits="System.Web.UI.Page" Title="About" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <p>Your account is ready. <a href="/namespace/index.htm">Open your files</a>.</p>
</asp:Content>
