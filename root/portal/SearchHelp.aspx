<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.SearchHelp" Title="Search" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Image ID="WebAppIcon" runat="server" CssClass="appicon" />
    <asp:Panel ID="SearchPanel" runat="server">
        <asp:Localize ID="str_ss" runat="server" meta:resourcekey="str_ss" Text="Search" />
        <asp:DropDownList ID="Field" runat="server" />
        <asp:TextBox ID="FileName" runat="server" />
        <asp:DropDownList ID="PageCount" runat="server" />
        <asp:LinkButton ID="SearchBtn" runat="server" meta:resourcekey="SearchBtn" Text="Search" OnClientClick="return doSearch();" />
    </asp:Panel>
    <div style="display:none">
        <asp:Localize ID="str_rows" runat="server" meta:resourcekey="str_rows" Text="rows" />
        <asp:Localize ID="StrFName" runat="server" meta:resourcekey="StrFName" Text="File name" />
        <asp:Localize ID="StrFPath" runat="server" meta:resourcekey="StrFPath" Text="Full path" />
        <asp:Localize ID="StrTag" runat="server" meta:resourcekey="StrTag" Text="Tag" />
    </div>
    <script type="text/javascript">
        function doSearch() {
            var f = document.getElementById('<%= Field.ClientID %>').value;
            var t = document.getElementById('<%= FileName.ClientID %>').value;
            var n = document.getElementById('<%= PageCount.ClientID %>').value;
            parent.location = '/namespace/index.htm#search/' + encodeURIComponent(t) + '^' + f + '^' + n;
            return false;
        }
    </script>
</asp:Content>
