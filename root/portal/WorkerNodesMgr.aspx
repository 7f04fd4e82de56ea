<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.WorkerNodesMgr" Title="Worker nodes" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2><asp:Label ID="PubFolderCount" runat="server" /></h2>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <asp:LinkButton ID="AttachLocalStorage" runat="server" Text="Add node" OnClientClick="window.open('WorkerNode.aspx'); return false;" />
    <asp:LinkButton ID="AllPubs" runat="server" Text="Refresh" OnClick="AllPubs_Click" />
    <table class="nodes">
        <asp:Repeater ID="PubsRepeater" runat="server">
            <ItemTemplate>
                <tr><td><a href="WorkerNode.aspx?f=<%# Server.UrlEncode(((user.LoadbalanceInfo)Container.DataItem).m_NodeName) %>"><%# ((user.LoadbalanceInfo)Container.DataItem).m_NodeName %></a></td>
                    <td><%# ((user.LoadbalanceInfo)Container.DataItem).m_NameSpaceServerRootUri %></td>
                    <td><%# ((user.LoadbalanceInfo)Container.DataItem).m_PortalServerRootUri %></td>
                    <td><%# ((user.LoadbalanceInfo)Container.DataItem).m_RelayServer %></td>
                    <td><%# ((user.LoadbalanceInfo)Container.DataItem).m_LocalStorageEndPoint %></td>
                    <td><a href="Zone.aspx?f=<%# Server.UrlEncode(((user.LoadbalanceInfo)Container.DataItem).m_NodeName) %>">Zone</a>
                        <a href="WorkerNodesMgr.aspx?op=delete&amp;id=<%# Server.UrlEncode(((user.LoadbalanceInfo)Container.DataItem).m_NodeName) %>&amp;k=<%= LinkKey %>">Delete</a></td></tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
