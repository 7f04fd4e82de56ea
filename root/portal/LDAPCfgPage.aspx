<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.LDAPCfgPage" Title="Directory settings" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Localize ID="Localize1" runat="server" Text="Sign in through LDAP / Active Directory" />
    <asp:Label ID="ErrorMsg" runat="server" /><br />
    <asp:CheckBox ID="UseLDAP" runat="server" Text="Use LDAP" AutoPostBack="true" OnCheckedChanged="UseLDAP_CheckedChanged" /><br />
    Server <asp:TextBox ID="LDAPSvr" runat="server" /> <asp:CheckBox ID="LDAPS" runat="server" Text="LDAPS" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="LDAPSvr" ValidationGroup="Setting" ErrorMessage="*" /><br />
    User <asp:TextBox ID="UserName" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="UserName" ValidationGroup="Setting" ErrorMessage="*" /><br />
    Password <asp:TextBox ID="Password" runat="server" TextMode="Password" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="Password" ValidationGroup="Setting" ErrorMessage="*" /><br />
    Domain <asp:TextBox ID="Domain" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="Domain" ValidationGroup="Setting" ErrorMessage="*" /><br />
    Scope OU <asp:TextBox ID="ScopeOU" runat="server" /><br />
    <asp:CheckBox ID="sAMAccountNameFirst" runat="server" Text="sAMAccountName first" AutoPostBack="true" OnCheckedChanged="sAMAccountNameFirst_CheckedChanged" /><br />
    <asp:CheckBox ID="RecursiveGroupCheck" runat="server" Text="Recursive group check" /><br />
    <asp:CheckBox ID="ForestRoot" runat="server" Text="Forest root" /><br />
    <asp:CheckBox ID="NoUserAutoCreation" runat="server" Text="No user auto-creation" /><br />
    <asp:CheckBox ID="AllowGC" runat="server" Text="Try the global catalog" /><br />
    <asp:Button ID="Button1" runat="server" Text="Save" OnClick="Button1_Click" />
    <asp:Button ID="Button2" runat="server" Text="Cancel" OnClick="Button2_Click" CausesValidation="false" />
    <asp:HiddenField ID="CancelMode" runat="server" />
    <asp:HiddenField ID="ConfigId" runat="server" />
</asp:Content>
