<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.AuditTrace" Title="AuditTrace" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" />
    <asp:Repeater ID="CommentsReapter" runat="server"><ItemTemplate><div class="CommentsReapter"><%# Eval("User") %>	<%# Eval("Comment") %></div></ItemTemplate></asp:Repeater>
    <asp:TextBox ID="NewComments" runat="server" />

</asp:Content>
