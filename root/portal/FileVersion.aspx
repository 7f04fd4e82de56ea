<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.FileVersion" Title="FileVersion" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocFaiToRes" runat="server" Text="Failed to restore" />
        <asp:Localize ID="str_onfirmrestore" runat="server" />
    </div>
    <asp:FileUpload ID="FileUpload1" runat="server" />
    <asp:Button ID="AddNewVersion" runat="server" OnClick="AddNewVersion_Click" />
    <asp:Localize ID="Localize2" runat="server" />
    <asp:Localize ID="str_down" runat="server" />
    <asp:Localize ID="str_del" runat="server" />
    <asp:Localize ID="str_restore" runat="server" />
    <asp:Localize ID="str_close" runat="server" />
    <asp:Label ID="ErrorMsg" runat="server" />
    <asp:Repeater ID="VersionRepeat" runat="server"><ItemTemplate><div class="VersionRepeat"><%# Eval("Key") %> <%# Eval("LastModified") %></div></ItemTemplate></asp:Repeater>
    <asp:Label ID="DisplayPath" runat="server" />
    <asp:Label ID="FullPath" runat="server" />
    <asp:Localize ID="Localize1" runat="server" />
    <asp:Repeater ID="FileInfoRepeater" runat="server"><ItemTemplate><div class="FileInfoRepeater"><%# Container.DataItem %></div></ItemTemplate></asp:Repeater>
    <asp:Button ID="DeleteVer" runat="server" OnClick="DeleteVer_Click" />
    <asp:HiddenField ID="VersionUrl" runat="server" />
    <asp:Button ID="RestoreVer" runat="server" OnClick="RestoreVer_Click" />

</asp:Content>
