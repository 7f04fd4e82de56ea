<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.LDAPUserPage" Title="Directory users" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    OU <asp:TextBox ID="OU" runat="server" /> <asp:LinkButton ID="LinkButton4" runat="server" Text="Settings" OnClick="LinkButton1_Click1" /><br />
    Name contains <asp:TextBox ID="Contains" runat="server" /> <asp:LinkButton ID="Refresh" runat="server" Text="Search" OnClick="Refresh_Click" />
    <asp:LinkButton ID="LinkButton1" runat="server" Text="Hosts" OnClick="LinkButton1_Click" /><br />
    <asp:CheckBox ID="CreateDefaultDir" runat="server" Text="Create default folders" />
    <asp:CheckBox ID="VisibleHomeDir" runat="server" Text="Visible home folder" />
    <asp:CheckBox ID="LDAPHomeDrive" runat="server" Text="Directory home drive" />
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Add selected users" OnClick="AddUser_Click" /><br />
    <asp:Label ID="ErrorMsg" runat="server" /> <asp:Label ID="EmptyList" runat="server" />
    <asp:Panel ID="Panel1" runat="server">
        <asp:LinkButton ID="LinkButton12" runat="server" Text="Back" OnClick="LinkButton1_Click1" />
        <% if (m_ResultPage) { %><table id="results">
        <asp:Repeater ID="ResultsList" runat="server"><ItemTemplate><tr><td><%# Eval("Name") %></td><td><%# Eval("Value") %></td></tr></ItemTemplate></asp:Repeater>
        </table><% } %>
        <table id="users">
        <asp:Repeater ID="UsersRepeater" runat="server"><ItemTemplate><tr><td><input type="checkbox" name='uu^<%# Container.ItemIndex %>^<%# Eval("Email") %>' value='<%# Eval("KeyValue") %>' <%# (bool)Eval("Added") ? "disabled=\"disabled\"" : "" %> /></td><td class="email"><%# Eval("Email") %></td><td><%# Eval("FullName") %></td><td><%# (bool)Eval("Added") ? "added" : "" %></td></tr></ItemTemplate></asp:Repeater>
        </table>
        <span id="usercount"><%= m_UserCount %></span>
    </asp:Panel>
</asp:Content>
