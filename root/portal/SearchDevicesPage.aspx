<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.SearchDevicesPage" Title="Devices" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocNotFou" runat="server" Text="Not found" />
        <asp:Localize ID="LocUsrEml" runat="server" Text="User e-mail" />
        <asp:Localize ID="LocDvcTpe" runat="server" Text="Device type" />
        <asp:Localize ID="LocHstNme" runat="server" Text="Host name" />
        <asp:Localize ID="LocOprStm" runat="server" Text="Operating system" />
        <asp:Localize ID="LocCntSfw" runat="server" Text="Client software" />
        <asp:Localize ID="LocSts" runat="server" Text="Status" />
        <asp:Localize ID="LocSncSts" runat="server" Text="Sync status" />
        <asp:Localize ID="LocAcd" runat="server" Text="Accepted" />
        <asp:Localize ID="LocRjd" runat="server" Text="Rejected" />
        <asp:Localize ID="LocSnc" runat="server" Text="Syncing" />
        <asp:Localize ID="LocFld" runat="server" Text="Failed" />
        <asp:Localize ID="LocSncCpd" runat="server" Text="Sync completed" />
        <asp:Localize ID="LocFldRtvSts" runat="server" Text="Failed to retrieve status" />
        <asp:Localize ID="LocSncTskPnd" runat="server" Text="Sync task pending" />
        <asp:Localize ID="LocSncTskPsd" runat="server" Text="Sync task paused" />
        <asp:Localize ID="LocDvcFnd" runat="server" Text="devices found" />
        <asp:Localize ID="LocAllTenants" runat="server" Text="All tenants" />
        <asp:Localize ID="StrDaysAgo" runat="server" Text="days ago" />
        <asp:Localize ID="StrHoursAgo" runat="server" Text="hours ago" />
        <asp:Localize ID="StrMinsAgo" runat="server" Text="minutes ago" />
        <asp:Localize ID="StrLessMin" runat="server" Text="less than a minute ago" />
        <asp:Localize ID="StrNever" runat="server" Text="never" />
    </div>
    <asp:Localize ID="Localize1" runat="server" Text="Devices" />
    <asp:Label ID="ErrorMsg" runat="server" /><br />
    <asp:DropDownList ID="DdlTenants" runat="server" />
    <asp:DropDownList ID="Field" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Field_SelectedIndexChanged" />
    <asp:TextBox ID="FileName" runat="server" />
    <asp:DropDownList ID="ActionName" runat="server" />
    <asp:DropDownList ID="StatusList" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Search" OnClick="Button1_Click" />
    <asp:Label ID="ResultCount" runat="server" /> <asp:LinkButton ID="exportcsv" runat="server" Text="Export CSV" Visible="false" OnClick="exportcsv_Click" />
    <asp:HiddenField ID="InstanceId" runat="server" /><asp:HiddenField ID="DeviceId" runat="server" />
    <% if (m_CanEdit) { %><div>
    <asp:Button ID="AllowBtn" runat="server" Text="Allow" OnClick="AllowBtn_Click" />
    <asp:Button ID="DenyBtn" runat="server" Text="Deny" OnClick="DenyBtn_Click" />
    <asp:Button ID="WipeDevice" runat="server" Text="Wipe" OnClick="WipeDevice_Click" />
    <asp:Button ID="DeleteDevice" runat="server" Text="Delete" OnClick="DeleteDevice_Click" />
    </div><% } %>
    <table id="results">
    <asp:Repeater ID="PubsRepeater" runat="server"><ItemTemplate><tr id='<%# Eval("InstanceId") %>' onclick="pick(this.id)"><td><%# Eval("UserEmail") %></td><td><%# Eval("DeviceType") %></td><td><%# Server.HtmlEncode((string)Eval("HostName")) %></td><td><%# Eval("OsVer") %></td><td><%# Eval("ClientVer") %></td><td class="status"><%# Eval("Status") %></td><td><%# Eval("LastLogin") %></td><td><%# (bool)Eval("LiveDevice") ? "live" : "" %></td></tr></ItemTemplate></asp:Repeater>
    </table>
    <script type="text/javascript">
        function pick(id) {
            document.getElementById('<%= InstanceId.ClientID %>').value = id;
            document.getElementById('<%= DeviceId.ClientID %>').value = id;
        }
    </script>
</asp:Content>
