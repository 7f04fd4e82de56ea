<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.NotifyPage" Title="Notifications" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2><%= m_ProductName %> notifications</h2>
    <ul class="notify">
        <li><asp:LinkButton ID="LinkButton1" runat="server" Text="Files shared with me" OnClientClick="parent.location='/namespace/index.htm#shared'; return false;" /></li>
        <li><asp:LinkButton ID="LinkButton2" runat="server" Text="Recent changes" OnClientClick="parent.location='/namespace/index.htm#recent'; return false;" /></li>
        <% if (m_showRight) { %>
        <li><asp:LinkButton ID="LinkButton3" runat="server" Text="Devices" PostBackUrl="~/SearchDevicesPage.aspx" /></li>
        <li><asp:LinkButton ID="LinkButton4" runat="server" Text="Audit trail" PostBackUrl="~/SearchAuditPage.aspx" /></li>
        <% } %>
    </ul>
</asp:Content>
