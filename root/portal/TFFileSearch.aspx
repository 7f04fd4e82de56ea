<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.TFFileSearch" Title="Search" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Panel ID="Panel1" runat="server" DefaultButton="SearchFiles">
        <asp:TextBox ID="SearchText" runat="server" />
        <asp:LinkButton ID="SearchFiles" runat="server" Text="Search" OnClick="SearchFiles_Click" />
    </asp:Panel>
    <asp:Repeater ID="SResultRepeater" runat="server"><ItemTemplate><div class="SResult" title="<%# HttpUtility.HtmlAttributeEncode((string)Eval("DescTitle")) %>"><a href="File.aspx?f=<%# HttpUtility.UrlEncode((string)Eval("Key")) %>"><%# HttpUtility.HtmlEncode((string)Eval("DisplayName")) %></a> <%# Eval("EDTTag") %> <%# Eval("LastModified") %></div></ItemTemplate></asp:Repeater>

</asp:Content>
