<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.SearchFileChangeLog" Title="File change log" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocUsrEml" runat="server" Text="User e-mail" />
        <asp:Localize ID="LocFilNme" runat="server" Text="File name" />
        <asp:Localize ID="LocAcn" runat="server" Text="Action" />
        <asp:Localize ID="LocAddCmt" runat="server" Text="AddCmt" />
        <asp:Localize ID="LocCopFldFil" runat="server" Text="CopFldFil" />
        <asp:Localize ID="LocCrtFld" runat="server" Text="CrtFld" />
        <asp:Localize ID="LocDltFil" runat="server" Text="DltFil" />
        <asp:Localize ID="LocDltFld" runat="server" Text="DltFld" />
        <asp:Localize ID="LocMovFil" runat="server" Text="MovFil" />
        <asp:Localize ID="LocPrg" runat="server" Text="Prg" />
        <asp:Localize ID="LocPrgDltFil" runat="server" Text="PrgDltFil" />
        <asp:Localize ID="LocPrgDltFld" runat="server" Text="PrgDltFld" />
        <asp:Localize ID="LocPrgDtcFld" runat="server" Text="PrgDtcFld" />
        <asp:Localize ID="LocMovFilFld" runat="server" Text="MovFilFld" />
        <asp:Localize ID="LocRen" runat="server" Text="Ren" />
        <asp:Localize ID="LocSetPrm" runat="server" Text="SetPrm" />
        <asp:Localize ID="LocAccessFile" runat="server" Text="AccessFile" />
        <asp:Localize ID="LocUptFil" runat="server" Text="UptFil" />
        <asp:Localize ID="LocUptDsc" runat="server" Text="UptDsc" />
        <asp:Localize ID="LocLst1Day" runat="server" Text="Last day" />
        <asp:Localize ID="LocLst5Dys" runat="server" Text="Last 5 days" />
        <asp:Localize ID="LocLst10ys" runat="server" Text="Last 10 days" />
        <asp:Localize ID="LocLst15Dys" runat="server" Text="Last 15 days" />
        <asp:Localize ID="LocLst1Mth" runat="server" Text="Last month" />
        <asp:Localize ID="LocLst3Mth" runat="server" Text="Last 3 months" />
        <asp:Localize ID="LocLst6Mth" runat="server" Text="Last 6 months" />
        <asp:Localize ID="LocLst1Yer" runat="server" Text="Last year" />
        <asp:Localize ID="LocLst2Yer" runat="server" Text="Last 2 years" />
        <asp:Localize ID="LocLst5Yer" runat="server" Text="Last 5 years" />
        <asp:Localize ID="LocCtm" runat="server" Text="Custom range" />
    </div>
    <asp:Localize ID="Localize1" runat="server" Text="File change log" />
    <asp:Label ID="ErrorMsg" runat="server" /><br />
    <asp:DropDownList ID="Field" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Field_SelectedIndexChanged" />
    <asp:TextBox ID="FileName" runat="server" />
    <asp:DropDownList ID="ActionName" runat="server" />
    <asp:DropDownList ID="LastDays" runat="server" />
    from <input type="text" name="from_date" value="<%= m_FromDate %>" placeholder="MM/dd/yyyy" />
    to <input type="text" name="to_date" value="<%= m_ToDate %>" placeholder="MM/dd/yyyy" />
    <asp:Button ID="Button1" runat="server" Text="Search" OnClick="Button1_Click" />
    <asp:Label ID="ResultCount" runat="server" /> <asp:LinkButton ID="exportcsv" runat="server" Text="Export CSV" OnClick="exportcsv_Click" />
    <table id="results">
    <asp:Repeater ID="PubsRepeater" runat="server"><ItemTemplate><tr><td><%# Eval("UserEmail") %></td><td><%# Eval("Action") %></td><td><%# Server.HtmlEncode((string)Eval("FileName")) %></td><td><%# Server.HtmlEncode((string)Eval("ResolvedFileName")) %></td><td><%# Server.HtmlEncode((string)Eval("Trace")) %></td><td><%# Server.HtmlEncode((string)Eval("HostId")) %></td><td><%# Eval("TraceLocalTime") %></td></tr></ItemTemplate></asp:Repeater>
    </table>
</asp:Content>
