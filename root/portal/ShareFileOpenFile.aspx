<%@ Page Language="C#" Inherits="WelreTor.ShareFileOpenFile" %>
<html><body><form id="form1" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocGlaClo" runat="server" />
        <asp:Localize ID="LocTri" runat="server" />
        <asp:Localize ID="LocCen" runat="server" Text="Tallanor Cloud Enterprise" />
    </div>
    <asp:Localize ID="Localize1" runat="server" />
    <asp:Label ID="LabelFileFolder" runat="server" />
    <asp:Localize ID="Localize2" runat="server" />
    <asp:Label ID="ErrorMessage" runat="server" />
    <asp:Image ID="WebAppIcontop" runat="server" />
    <asp:Localize ID="Localize4" runat="server" />
    <asp:Localize ID="str_download" runat="server" />
    <asp:Image ID="WebAppIcon" runat="server" />
    <asp:Label ID="ProductLable" runat="server" />
    <asp:Label ID="LabelName" runat="server" />
    <asp:Localize ID="Localize3" runat="server" />
    <asp:Label ID="LabelSenderName" runat="server" />
    <asp:Label ID="LabelSenderEmail" runat="server" />
    <% if (!DisableShareDownload) { %><a id="download" href="<%= m_DownloadFileUri %>">Download</a><% } %>
</form></body></html>
