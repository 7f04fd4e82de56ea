<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.SelectPlan" Title="Select a plan" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocMon" runat="server" Text="month" /><asp:Localize ID="LocYea" runat="server" Text="year" /><asp:Localize ID="LocUS" runat="server" Text="US$" />
        <asp:Localize ID="LocSelACloStoSerPro" runat="server" Text="Select a cloud storage service provider" />
        <asp:Localize ID="LocTheSelAStoPla" runat="server" Text="Then select a storage plan" />
        <asp:Localize ID="LocIsEmp" runat="server" Text="is empty" />
        <asp:Localize ID="LocGlaCloSto" runat="server" Text="Tallanor Cloud Storage" />
        <asp:Localize ID="LocUseMyOwnStoAccSepBilDir" runat="server" Text="Use my own storage account (separately billed directly)" />
        <asp:Localize ID="LocTryItFreFor30DayCOMMay" runat="server" Text="Try it free for 30 days ([$COMPANY] may charge)" />
        <asp:Localize ID="LocTryItFreFor30Day10GB" runat="server" Text="Try it free for 30 days (10 GB)" />
        <asp:Localize ID="LocNUMIncUSQUA" runat="server" Text="[$NUM] GB included, US$[$QUANT]" />
        <asp:Localize ID="LocNUMUseUSQUA" runat="server" Text="[$NUM] users, US$[$QUANT]" />
        <asp:Localize ID="LocBySigUpForGlaCloYouAgr" runat="server" Text="By signing up you agree to the" />
        <asp:Localize ID="LocTer" runat="server" Text="Terms" /><asp:Localize ID="LocPriPol" runat="server" Text="Privacy policy" />
        <asp:Localize ID="LocTheAreNoOblOrComAndWe" runat="server" Text="There are no obligations or commitments." />
    </div>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p><asp:DropDownList ID="UserPlan" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UserPlan_SelectedIndexChanged" /></p>
    <p><asp:Label ID="LabelCloudStorage" runat="server" /></p>
    <p><asp:RadioButton ID="UseVelteZo" runat="server" GroupName="stor" Text="Tallanor Cloud Storage" AutoPostBack="true" OnCheckedChanged="UseVelteZo_CheckedChanged" />
       <asp:RadioButton ID="PluginMyOwn" runat="server" GroupName="stor" Text="My own storage" AutoPostBack="true" OnCheckedChanged="PluginMyOwn_CheckedChanged" /></p>
    <p><asp:DropDownList ID="StoragePlan" runat="server" AutoPostBack="true" OnSelectedIndexChanged="StoragePlan_SelectedIndexChanged" />
       <asp:DropDownList ID="StorageType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="StorageType_SelectedIndexChanged" />
       <asp:Label ID="OverageStorage" runat="server" /></p>
    <p><asp:CheckBox ID="CheckBoxFreeTry" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxFreeTry_CheckedChanged" />
       <asp:CheckBox ID="AutoUpgrade" runat="server" Text="Upgrade automatically" />
       <asp:CheckBox ID="Yearly" runat="server" Text="Pay yearly" AutoPostBack="true" OnCheckedChanged="Yearly_CheckedChanged" /></p>
    <p><asp:Label ID="PriceInfo" runat="server" /></p>
    <asp:LinkButton ID="LinkButton1" runat="server" Text="Continue" OnClick="LinkButton1_Click" />
    <asp:Button ID="Button1" runat="server" Text="Continue" OnClick="LinkButton1_Click" />
</asp:Content>
