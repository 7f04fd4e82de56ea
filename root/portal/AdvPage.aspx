<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.AdvPage" Title="Advanced" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Advanced</h2>
    <ul>
        <li><a href="GroupPolicyPage.aspx">Group policy</a></li>
        <li><a href="LDAPCfgPage.aspx">Directory (LDAP) sign-in</a></li>
        <li><a href="StorageMgr.aspx">Attached storage</a></li>
        <li><a href="BrandingMgrPage.aspx?mode=team">Branding</a></li>
    </ul>
    <% if (m_ShowAcctInfo) { %>
    <div id="acctinfo"><a href="CloseAccount.aspx">Account</a></div>
    <% } %>
</asp:Content>
