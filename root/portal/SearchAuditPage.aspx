<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.SearchAuditPage" Title="Audit trail" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocUsrEml" runat="server" Text="User e-mail" />
        <asp:Localize ID="LocUsrNme" runat="server" Text="User name" />
        <asp:Localize ID="LocTrcCnt" runat="server" Text="Trace" />
        <asp:Localize ID="LocAct" runat="server" Text="Action" />
        <asp:Localize ID="LocPubTemFld" runat="server" Text="PubTemFld" />
        <asp:Localize ID="LocEdtTemFld" runat="server" Text="EdtTemFld" />
        <asp:Localize ID="LocAddGstUsr" runat="server" Text="AddGstUsr" />
        <asp:Localize ID="LocSndShrEml" runat="server" Text="SndShrEml" />
        <asp:Localize ID="LocStpShr" runat="server" Text="StpShr" />
        <asp:Localize ID="LocStrShr" runat="server" Text="StrShr" />
        <asp:Localize ID="LocAddUsr" runat="server" Text="AddUsr" />
        <asp:Localize ID="LocAddGrp" runat="server" Text="AddGrp" />
        <asp:Localize ID="LocPurgeShare" runat="server" Text="PurgeShare" />
        <asp:Localize ID="LocCrtReqFil" runat="server" Text="CrtReqFil" />
        <asp:Localize ID="LocUpdReqFil" runat="server" Text="UpdReqFil" />
        <asp:Localize ID="LocSndReqFilEml" runat="server" Text="SndReqFilEml" />
        <asp:Localize ID="LocDltReqFil" runat="server" Text="DltReqFil" />
        <asp:Localize ID="LocEdtGrp" runat="server" Text="EdtGrp" />
        <asp:Localize ID="LocDltGrp" runat="server" Text="DltGrp" />
        <asp:Localize ID="LocEdtDgtAdmLst" runat="server" Text="EdtDgtAdmLst" />
        <asp:Localize ID="LocUnpTemFld" runat="server" Text="UnpTemFld" />
        <asp:Localize ID="LocDltUsr" runat="server" Text="DltUsr" />
        <asp:Localize ID="LocPgeUsrStg" runat="server" Text="PgeUsrStg" />
        <asp:Localize ID="LocDltGstUsr" runat="server" Text="DltGstUsr" />
        <asp:Localize ID="LocCrtVrsFld" runat="server" Text="CrtVrsFld" />
        <asp:Localize ID="LocAtcCldStg" runat="server" Text="AtcCldStg" />
        <asp:Localize ID="LocAtcLocStg" runat="server" Text="AtcLocStg" />
        <asp:Localize ID="LocEblPbcLnk" runat="server" Text="EblPbcLnk" />
        <asp:Localize ID="LocDisPbcLnk" runat="server" Text="DisPbcLnk" />
        <asp:Localize ID="LocFldLgn" runat="server" Text="FldLgn" />
        <asp:Localize ID="LocScsLgn" runat="server" Text="ScsLgn" />
        <asp:Localize ID="LocCltFldLgn" runat="server" Text="CltFldLgn" />
        <asp:Localize ID="LocCltScsLgn" runat="server" Text="CltScsLgn" />
        <asp:Localize ID="LocAddUsrGrpWhtLst" runat="server" Text="AddUsrGrpWhtLst" />
        <asp:Localize ID="LocDltUsrGrpWhtLst" runat="server" Text="DltUsrGrpWhtLst" />
        <asp:Localize ID="LocAddUsrGrpDisLst" runat="server" Text="AddUsrGrpDisLst" />
        <asp:Localize ID="LocDltUsrGrpDisLst" runat="server" Text="DltUsrGrpDisLst" />
        <asp:Localize ID="LocChgAtvDirStg" runat="server" Text="ChgAtvDirStg" />
        <asp:Localize ID="LocDwdShrFil" runat="server" Text="DwdShrFil" />
        <asp:Localize ID="LocUsrAdInfChg" runat="server" Text="UsrAdInfChg" />
        <asp:Localize ID="LocDvcDis" runat="server" Text="DvcDis" />
        <asp:Localize ID="LocLst5Dys" runat="server" Text="Last 5 days" />
        <asp:Localize ID="LocLst10Dys" runat="server" Text="Last 10 days" />
        <asp:Localize ID="LocLst30Dys" runat="server" Text="Last 30 days" />
        <asp:Localize ID="LocLst3Mth" runat="server" Text="Last 3 months" />
        <asp:Localize ID="LocLst6Mth" runat="server" Text="Last 6 months" />
        <asp:Localize ID="LocLst1Yer" runat="server" Text="Last year" />
        <asp:Localize ID="LocLst2Yer" runat="server" Text="Last 2 years" />
        <asp:Localize ID="LocAllRec" runat="server" Text="All records" />
    </div>
    <asp:Localize ID="Localize1" runat="server" Text="Audit trail" />
    <asp:Label ID="ErrorMsg" runat="server" /><br />
    <asp:DropDownList ID="Field" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Field_SelectedIndexChanged" />
    <asp:TextBox ID="FileName" runat="server" />
    <asp:DropDownList ID="ActionName" runat="server" />
    <asp:DropDownList ID="LastDays" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Search" OnClick="Button1_Click" />
    <asp:Label ID="ResultCount" runat="server" /> <asp:LinkButton ID="exportcsv" runat="server" Text="Export CSV" Visible="false" OnClick="exportcsv_Click" />
    <table id="results">
    <asp:Repeater ID="PubsRepeater" runat="server"><ItemTemplate><tr><td><%# Eval("Action") %></td><td><%# Server.HtmlEncode((string)Eval("Trace")) %></td><td><%# Eval("TraceLocalTime") %></td><td><%# Eval("UserEmail") %></td><td><%# Server.HtmlEncode((string)Eval("FullName")) %></td></tr></ItemTemplate></asp:Repeater>
    </table>
</asp:Content>
