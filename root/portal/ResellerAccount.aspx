<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.ResellerAccount" Title="Reseller account" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p>Company <asp:TextBox ID="Company" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="Company" ErrorMessage="Required" /></p>
    <p>Web site <asp:TextBox ID="Url" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="Url" ErrorMessage="Required" /></p>
    <p>Address <asp:TextBox ID="Address1" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="Address1" ErrorMessage="Required" /></p>
    <p><asp:TextBox ID="Address2" runat="server" /></p>
    <p>City <asp:TextBox ID="City" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="City" ErrorMessage="Required" /></p>
    <p>State <asp:TextBox ID="State" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="State" ErrorMessage="Required" /></p>
    <p>Zip code <asp:TextBox ID="ZipCode" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator8" runat="server" ControlToValidate="ZipCode" ErrorMessage="Required" /></p>
    <p>Country <asp:DropDownList ID="Country" runat="server">
            <asp:ListItem Value="" Text="" />
            <asp:ListItem>United States</asp:ListItem>
            <asp:ListItem>Canada</asp:ListItem>
            <asp:ListItem>United Kingdom</asp:ListItem>
            <asp:ListItem>Germany</asp:ListItem>
            <asp:ListItem>France</asp:ListItem>
            <asp:ListItem>Japan</asp:ListItem>
            <asp:ListItem>Australia</asp:ListItem>
        </asp:DropDownList>
        <asp:RequiredFieldValidator ID="RequiredFieldValidator9" runat="server" ControlToValidate="Country" ErrorMessage="Required" /></p>
    <p>Contact <asp:TextBox ID="ContactName" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator10" runat="server" ControlToValidate="ContactName" ErrorMessage="Required" /></p>
    <p>Phone <asp:TextBox ID="Phone" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator11" runat="server" ControlToValidate="Phone" ErrorMessage="Required" /></p>
    <p>Fax <asp:TextBox ID="Fax" runat="server" /></p>
    <p>E-mail <asp:TextBox ID="Email" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator12" runat="server" ControlToValidate="Email" ErrorMessage="Required" /></p>
    <p>Password <asp:TextBox ID="Password" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="Password" ErrorMessage="Required" /></p>
    <p>Password again <asp:TextBox ID="Password2" runat="server" TextMode="Password" />
        <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="Password2" ControlToCompare="Password" ErrorMessage="The passwords differ" /></p>
    <asp:HiddenField ID="HiddenFieldCompanyId" runat="server" />
    <asp:Button ID="btnRegister" runat="server" Text="Save" OnClick="btnRegister_Click" />
</asp:Content>
