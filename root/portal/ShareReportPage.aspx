<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.ShareReportPage" Title="Share report" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocEvn" runat="server" Text="Everyone" />
        <asp:Localize ID="LocAllADUsr" runat="server" Text="All directory users" />
        <asp:Localize ID="LocUknUsr" runat="server" Text="Unknown user" />
        <asp:Localize ID="LocExd" runat="server" Text="Expired" />
        <asp:Localize ID="LocBts" runat="server" Text="Bytes" />
        <asp:Localize ID="LocFldLodShrObjLst" runat="server" Text="Failed to load the shared objects." />
        <asp:Localize ID="LocPbcLnk" runat="server" Text="Public link" />
        <asp:Localize ID="LocFulCtr" runat="server" Text="Full control" />
        <asp:Localize ID="LocViwOly" runat="server" Text="View only" />
        <asp:Localize ID="LocDwnOly" runat="server" Text="Download only" />
        <asp:Localize ID="LocFilReq" runat="server" Text="File request" />
        <asp:Localize ID="LocUkn" runat="server" Text="Unknown" />
        <asp:Localize ID="LocNa" runat="server" Text="N/A" />
        <asp:Localize ID="LocNvr" runat="server" Text="Never" />
        <asp:Localize ID="LocEvrOne" runat="server" Text="Everyone" />
        <asp:Localize ID="LocGrp" runat="server" Text="Group" />
        <asp:Localize ID="LocSrtByEml" runat="server" Text="Sort by e-mail" />
        <asp:Localize ID="LocSrtByPth" runat="server" Text="Sort by path" />
        <asp:Localize ID="LocSrtByCtr" runat="server" Text="Sort by creator" />
        <asp:Localize ID="LocSrtByCrt" runat="server" Text="Sort by created" />
        <asp:Localize ID="LocSrtByPrm" runat="server" Text="Sort by permissions" />
        <asp:Localize ID="LocSrtByExpDte" runat="server" Text="Sort by expiration" />
        <asp:Localize ID="LocRstSrt" runat="server" Text="Reset sort" />
        <asp:Localize ID="LocEml" runat="server" Text="E-mail" />
        <asp:Localize ID="LocPth" runat="server" Text="Path" />
        <asp:Localize ID="LocCtr" runat="server" Text="Creator" />
        <asp:Localize ID="LocCrt" runat="server" Text="Created" />
        <asp:Localize ID="LocPrm" runat="server" Text="Permissions" />
        <asp:Localize ID="LocExp" runat="server" Text="Expiration" />
        <asp:Localize ID="LocNoShrWerFou" runat="server" Text="No shares were found." />
        <asp:Localize ID="LocSrcResMsg" runat="server" Text="[X] of [Y] shared objects match [WORD]." />
        <asp:Localize ID="LocRstSrc" runat="server" Text="Reset search" />
        <asp:Localize ID="LocShdObj" runat="server" Text="shared objects" />
        <asp:Localize ID="Localize1" runat="server" Text="Delete" />
    </div>
    <asp:Label ID="ErrorMsg" runat="server" />
    <asp:TextBox ID="TxtSearchPath" runat="server" />
    <asp:Button ID="BtnSearch" runat="server" Text="Search" OnClick="BtnSearch_Click" />
    <asp:Literal ID="LtlMsg" runat="server" />
    <asp:Label ID="PubFolderCount" runat="server" />
    <asp:Panel ID="BtnPanel" runat="server">
        <asp:LinkButton ID="DelSelected" runat="server" Text="Delete selected" OnClick="DelSelected_Click" />
        <asp:LinkButton ID="exportcsv" runat="server" Text="Export CSV" OnClick="exportcsv_Click" />
    </asp:Panel>
    <asp:Repeater ID="PubsRepeater" runat="server" OnItemDataBound="OnPubItemBound"><ItemTemplate>
        <div class="PubsRepeater"><%# GetShareTypeIcon(Eval("IsPublicUrl"), Eval("IsFileRequest")) %> <%# HttpUtility.HtmlEncode((string)Eval("PathLocation")) %> <%# HttpUtility.HtmlEncode((string)Eval("Memo")) %>
        <asp:Repeater ID="UserRepeater" runat="server"><ItemTemplate>
            <div class="UserRepeater"><input type="checkbox" name="<%# HttpUtility.HtmlAttributeEncode("su_" + Eval("ShareUid") + ";" + Eval("PublicLink") + ";" + Eval("PathLoc") + ";" + Eval("UserEmail") + ";" + Eval("ShareLink")) %>" /><%# HttpUtility.HtmlEncode((string)Eval("UserEmail")) %> <%# Eval("PublicLink") %> <%# Eval("DisplayExpireTime") %></div>
        </ItemTemplate></asp:Repeater></div>
    </ItemTemplate></asp:Repeater>
    <asp:HiddenField ID="ShareAclType" runat="server" />
    <asp:HiddenField ID="ShareLoc" runat="server" />
    <asp:HiddenField ID="ShareId" runat="server" />
    <asp:HiddenField ID="OwnerId" runat="server" />
    <asp:HiddenField ID="ShareAclEmail" runat="server" />
    <asp:HiddenField ID="FileRequestName" runat="server" />
    <asp:Button ID="DeleteAcl" runat="server" Text="Delete" OnClick="DeleteAcl_Click" />

</asp:Content>
