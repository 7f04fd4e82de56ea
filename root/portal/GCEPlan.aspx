<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.GCEPlan" Title="Plan" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p><asp:Label ID="Label1" runat="server" Text="Users in use (minimum):" /> <asp:Label ID="MinimalUserCount" runat="server" /></p>
    <p>Extra users: <asp:TextBox ID="UserCount" runat="server" /> at US$<asp:Label ID="UserPricePlan" runat="server" /> each</p>
    <p><asp:CheckBox ID="Support" runat="server" Text="Renew standard support automatically" /> at US$<asp:Label ID="SuppportPlan" runat="server" /> a user</p>
    <p><asp:CheckBox ID="CheckBox1" runat="server" Text="Send me product news" /></p>
    <asp:Panel ID="PanelErr2" runat="server" Visible="false"><asp:Image ID="ImageIdea" runat="server" ImageUrl="~/images/idea.png" /> <asp:Label ID="ErrorMsg2" runat="server" /></asp:Panel>
    <p><asp:CheckBox ID="CheckBoxTerm" runat="server" Text="I agree to the terms of service" /></p>
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Continue" OnClick="LinkButton1_Click" />
    <asp:Button ID="Button1" runat="server" Text="Continue" OnClick="LinkButton1_Click" />
</asp:Content>
