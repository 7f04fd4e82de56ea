<%@ Page Language="C#" MasterPageFile="~/Docs/Tour.Master" Inherits="System.Web.UI.Page" Title="Tour" %>
<asp:Content ID="Tour" ContentPlaceHolderID="ContentPlaceHolder" runat="server">
    <h2>Tour</h2>
    <p>Your files in every browser and device: <a href="/namespace/index.htm">open the web app</a>.</p>
</asp:Content>
