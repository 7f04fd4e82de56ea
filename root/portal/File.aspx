<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.File" Title="File" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocFilIsLocByOBJFroLOC" runat="server" Text="File is locked by [$OBJECT] from [$LOCATION]" />
        <asp:Localize ID="LocFaiToRel" runat="server" Text="Failed to relink" />
        <asp:Localize ID="LocFaiToRes" runat="server" Text="Failed to resolve" />
        <asp:Localize ID="LocIllChaDet" runat="server" Text="Illegal characters detected" />
        <asp:Localize ID="LocFaiToRetFilInf" runat="server" Text="Failed to retrieve the file information" />
        <asp:Localize ID="LocMulMatChuFou" runat="server" Text="Multiple matching chunks found" />
        <asp:Localize ID="LocNoMatChuFou" runat="server" Text="No matching chunk found" />
        <asp:Localize ID="LocNoLarFilChuFou" runat="server" Text="No large file chunk found" />
    </div>
    <asp:Label ID="DisplayPath" runat="server" />
    <asp:Localize ID="Localize2" runat="server" />
    <asp:Label ID="SizeDisplay" runat="server" />
    <asp:Localize ID="OpenStr" runat="server" />
    <asp:Localize ID="ShareStr" runat="server" />
    <asp:Panel ID="RevisionPanel" runat="server" />
    <asp:Localize ID="RevStr" runat="server" />
    <asp:Label ID="LockInfo" runat="server" />
    <asp:Label ID="ErrorMsg" runat="server" />
    <asp:Panel ID="PreviewPanel" runat="server" />
    <asp:Repeater ID="ChangesRepeater" runat="server"><ItemTemplate><div class="ChangesRepeater"><%# Eval("Action") %> <%# Eval("FileName") %> <%# Eval("TraceTime") %></div></ItemTemplate></asp:Repeater>
    <asp:LinkButton ID="MoreResults" runat="server" OnClick="MoreResults_Click" />
    <asp:Localize ID="Localize1" runat="server" />
    <asp:Panel ID="EmptyPanel" runat="server" />
    <asp:Label ID="FullPath" runat="server" />
    <asp:Localize ID="Localize3" runat="server" />
    <asp:Localize ID="Localize4" runat="server" />
    <asp:TextBox ID="Description" runat="server" />
    <asp:Button ID="Button1" runat="server" />
    <asp:Label ID="Tags" runat="server" />
    <asp:TextBox ID="NewTag" runat="server" />
    <asp:CheckBox ID="ContainsPersonalData" runat="server" AutoPostBack="true" OnCheckedChanged="ContainsPersonalData_CheckedChanged" />
    <asp:Panel ID="SharesPanel" runat="server" />
    <asp:Label ID="SharesCount" runat="server" />
    <asp:Localize ID="Localize7" runat="server" />
    <asp:Repeater ID="UsersRepeater" runat="server"><ItemTemplate><div class="UsersRepeater"><%# Eval("UserEmail") %></div></ItemTemplate></asp:Repeater>
    <asp:Localize ID="Localize5" runat="server" />
    <asp:Localize ID="Localize6" runat="server" />
    <asp:TextBox ID="NewComments" runat="server" />
    <asp:Button ID="Button2" runat="server" />
    <asp:Repeater ID="CommentsReapter" runat="server"><ItemTemplate><div class="CommentsReapter"><%# Eval("User") %>	<%# Eval("Comment") %></div></ItemTemplate></asp:Repeater>
    <asp:HiddenField ID="FileSize" runat="server" />
    <asp:HiddenField ID="VendorData" runat="server" />
    <asp:LinkButton ID="LinkButton1" runat="server" />
    <asp:Repeater ID="PolicyRepeater" runat="server"><ItemTemplate><div class="PolicyRepeater"><%# Eval("Name") %></div></ItemTemplate></asp:Repeater>
    <asp:Button ID="ShowActivities" runat="server" OnClick="ShowActivities_Click" />
    <asp:Button ID="ShowTeam" runat="server" OnClick="ShowTeam_Click" />
    <asp:Button ID="ShowPolicy" runat="server" OnClick="Button5_Click" />
    <asp:TextBox ID="TextBox1" runat="server" />
    <asp:Button ID="Button3" runat="server" />
    <asp:Button ID="Button4" runat="server" />
    <asp:Localize ID="StrDaysAgo" runat="server" />
    <asp:Localize ID="StrHoursAgo" runat="server" />
    <asp:Localize ID="StrMinsAgo" runat="server" />
    <asp:Localize ID="StrLessMin" runat="server" />
    <asp:Localize ID="StrRenamed" runat="server" />
    <asp:Localize ID="StrUpload" runat="server" />
    <asp:Localize ID="StrDelete" runat="server" />
    <asp:Localize ID="StrAccess" runat="server" />
    <asp:Localize ID="StrCreateFolder" runat="server" />
    <asp:Localize ID="StrAddComment" runat="server" />
    <asp:Localize ID="StrYou" runat="server" />
    <asp:Localize ID="StrFrom" runat="server" />
    <asp:HiddenField ID="LockType" runat="server" />
    <asp:Image ID="LockImg" runat="server" />
    <asp:LinkButton ID="LinkButton4" runat="server" />
    <asp:Localize ID="str_moreinfo" runat="server" />
    <asp:LinkButton ID="LinkButton5" runat="server" />
    <asp:Localize ID="str_act" runat="server" />
    <asp:Panel ID="LockPanel" runat="server" />

    <% if (!m_ReadOnly) { %>
    <asp:LinkButton ID="RecoverLargeFile" runat="server" OnClick="RecoverLargeFile_Click" />
    <asp:LinkButton ID="LockBtn" runat="server" OnClick="LockBtn_Click" />
    <asp:LinkButton ID="UnlockBtn" runat="server" OnClick="UnlockBtn_Click" />
    <asp:Button ID="UpdateDesc" runat="server" OnClick="UpdateDesc_Click" />
    <asp:Button ID="SaveEdit" runat="server" OnClick="SaveEdit_Click" />
    <asp:Button ID="CancelEdit" runat="server" />
    <asp:Button ID="AddComment" runat="server" OnClick="AddComment_Click" />
    <asp:LinkButton ID="EditTag" runat="server" />
    <% } %>
</asp:Content>
