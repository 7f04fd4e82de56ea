<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.StorageMgr" Title="Storage" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:Label ID="PubFolderCount" runat="server" />
    <asp:LinkButton ID="AllPubs" runat="server" Text="Refresh" OnClick="AllPubs_Click" />
    <% if (m_CanAttach) { %>
    <asp:LinkButton ID="AttachLocalStorage" runat="server" Text="Attach local storage" OnClientClick="window.open('AddLocalStorage.aspx'); return false;" />
    <% } %>
    <asp:LinkButton ID="LinkButton1" runat="server" Visible="false" />
    <asp:LinkButton ID="LinkButton2" runat="server" Visible="false" />
    <asp:HiddenField ID="StorageName" runat="server" />
    <table class="storage">
    <asp:Repeater ID="PubsRepeater" runat="server">
        <ItemTemplate>
        <tr>
            <td class="name"><%# Eval("StorageName") %></td>
            <td><%# Eval("StorageType") %></td>
            <td><%# Eval("StorageProvider") %></td>
            <td><%# (bool)Eval("IsSubUserStorage") ? "Sub-user storage" : "" %></td>
            <td><% if (m_CanEdit) { %><a href="AddLocalStorage.aspx?f=<%# ((string)Eval("StorageName")).Replace('#', '|').Replace('+', ':') %>">Edit</a><% } %>
                <% if (m_CanDelete) { %><a href="StorageMgr.aspx?op=delete&amp;id=<%# ((string)Eval("StorageName")).Replace('#', '|').Replace('+', ':') %>&amp;k=<%= LinkKey %>">Delete</a><% } %></td>
        </tr>
        </ItemTemplate>
    </asp:Repeater>
    </table>
    <% if (m_CanSetPerm) { %>
    <asp:Button ID="SetSubUserStorage" runat="server" Text="Use for sub-users" OnClick="SetSubUserStorage_Click" />
    <% } %>
</asp:Content>
