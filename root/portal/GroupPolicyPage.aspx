<%@ Page Language="C#" MasterPageFile="~/WebAppPanel.master" Inherits="WelreTor.GroupPolicyPage" Title="Group policy" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Label ID="ErrorMsg" runat="server" />
    <asp:Panel ID="Attach" runat="server">
    <asp:CheckBox ID="AllowAttach" runat="server" Text="Allow users to attach cloud storage" /><br />
    </asp:Panel>
    <asp:CheckBox ID="DisableVersion" runat="server" Text="Disable versioning" /><br />
    <asp:CheckBox ID="DisableUserList" runat="server" Text="Hide the user list" /><br />
    <asp:CheckBox ID="DisableHomeDirShare" runat="server" Text="Disable sharing of home folders" /><br />
    <asp:CheckBox ID="ShareMustLogin" runat="server" Text="Shares need a sign-in" /><br />
    <asp:CheckBox ID="RemoveTeamFolderSuffix" runat="server" Text="Remove the team folder suffix" /><br />
    <asp:CheckBox ID="AllowGoogleAppLogin" runat="server" Text="Allow Google Apps sign-in" /><br />
    <asp:Label ID="Label1" runat="server" Text="Share domain white list" /> <asp:TextBox ID="ShareDomainWhiteList" runat="server" /><br />
    <asp:Label ID="Label3" runat="server" Text="No guest domains" /> <asp:TextBox ID="NoGuestDomainList" runat="server" /><br />
    <asp:LinkButton ID="LinkButton3" runat="server" Text="Client" OnClientClick="return false;" /><br />
    <asp:CheckBox ID="EnableDistributedLocking" runat="server" Text="Distributed locking" /><br />
    <asp:CheckBox ID="ForceLock" runat="server" Text="Force lock" /><br />
    <asp:CheckBox ID="DelaySync" runat="server" Text="Delay sync" /><br />
    Lock processes <asp:TextBox ID="LockProcess" runat="server" Text="" /><br />
    <asp:CheckBox ID="DisableAttach" runat="server" Text="Disable client attach" /><br />
    <asp:CheckBox ID="DisableFolderDownload" runat="server" Text="Disable folder download" /><br />
    <asp:CheckBox ID="NoSharesFolder" runat="server" Text="No shares folder" /><br />
    <asp:CheckBox ID="AddShortCutToDocuments" runat="server" Text="Shortcut in Documents" /><br />
    <asp:CheckBox ID="DisableDDHandler" runat="server" Text="Disable drag and drop handler" /><br />
    <asp:Label ID="Label2" runat="server" Text="Drop exclude list" /> <asp:TextBox ID="DropExcludeList" runat="server" /><br />
        Local only <asp:TextBox ID="LocalOnlyList" runat="server" Text="" /><br />
        Local only extensions <asp:TextBox ID="LocalOnlyExtList" runat="server" Text="" /><br />
    <asp:CheckBox ID="ShowExplorerBar" runat="server" Text="Show the explorer bar" /><br />
        Versions kept <asp:TextBox ID="VersionCount" runat="server" Text="10" /><br />
        Trash days <asp:TextBox ID="TrashDays" runat="server" Text="30" /><br />
        Default home size <asp:TextBox ID="DefaultHomeSize" runat="server" Text="0" /><br />
    <asp:CheckBox ID="CreateDefaultDir" runat="server" Text="Create default folders" /><br />
    <asp:CheckBox ID="VisibleHomeDir" runat="server" Text="Visible home folder" /><br />
    <asp:CheckBox ID="EnforcePasswordPolicy" runat="server" Text="Enforce the password policy" AutoPostBack="true" OnCheckedChanged="EnforcePasswordPolicy_CheckedChanged" /><br />
    <asp:Panel ID="PwdPolicyPanel" runat="server" Visible="false">
        Minimum length <asp:TextBox ID="PasswordLength" runat="server" Text="8" /><br />
    <asp:CheckBox ID="MustHaveUpperCase" runat="server" Text="Upper case" /><br />
    <asp:CheckBox ID="MustHaveLowerCase" runat="server" Text="Lower case" /><br />
    <asp:CheckBox ID="MustHaveNumer" runat="server" Text="Number" /><br />
    <asp:CheckBox ID="MustHaveNonalphanumeric" runat="server" Text="Non-alphanumeric" /><br />
    </asp:Panel>
    <asp:LinkButton ID="LinkButton1" runat="server" Text="Help" OnClientClick="return false;" />
    <asp:Button ID="ApplylNow" runat="server" Text="Apply" OnClick="ApplylNow_Click" />
    <asp:Button ID="CancelAChange" runat="server" Text="Cancel" OnClientClick="window.close(); return false;" />
</asp:Content>
