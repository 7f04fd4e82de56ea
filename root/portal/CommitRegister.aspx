<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.CommitRegister" Title="Creating your account" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocConID" runat="server" Text="Contract ID" />
        <asp:Localize ID="LocUseCou" runat="server" Text="User count" />
        <asp:Localize ID="LocBriYouStoAcc" runat="server" Text="Bring your own storage account" />
        <asp:Localize ID="LocStoPla" runat="server" Text="Storage plan" />
        <asp:Localize ID="LocRecAmo" runat="server" Text="Recurring amount" />
        <asp:Localize ID="LocSelPre" runat="server" Text="Selected premium" />
        <asp:Localize ID="LocQuaForUpg" runat="server" Text="Qualified for upgrade" />
        <asp:Localize ID="LocAca" runat="server" Text="Academic" />
        <asp:Localize ID="LocIntSerErrFinAcc" runat="server" Text="Server internal error[finalize account]" />
        <asp:Localize ID="LocIntSerErrCreStoSpa" runat="server" Text="Server internal error[Create storage space]" />
        <asp:Localize ID="LocIntSerErrIniAcc" runat="server" Text="Server internal error[Initialize account]" />
        <asp:Localize ID="LocIntSerErr" runat="server" Text="Server internal error" />
    </div>
    <asp:Label ID="InfoMsg" runat="server" />
</asp:Content>
