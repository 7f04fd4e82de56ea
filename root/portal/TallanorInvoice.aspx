<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor.TallanorInvoice" Title="Invoice" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocFaiToChePro" runat="server" Text="Failed to check the profile" />
        <asp:Localize ID="LocFaiToLoaDasInf" runat="server" Text="Failed to load the account information" />
    </div>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <p>Users: <%= m_UserPlan %>, storage: <%= m_StorageProvider %> <%= m_StoragePlan %>, billed: <%= m_RecurringPeriod %>, profile: <%= m_PaypalProfileId %></p>
    <p>Bill to: <%= m_paypalUser.Firstname %> <%= m_paypalUser.Lastname %>, <%= m_paypalUser.Street %>, <%= m_paypalUser.City %> <%= m_paypalUser.State %> <%= m_paypalUser.Zip %> <%= m_paypalUser.Country %>, <%= m_paypalUser.Email %></p>
    <p>Total paid: US$<span id="total"><%= m_TotalAmount %></span>, payments: <span id="count"><%= m_transList.Count %></span></p>
    <table class="invoice">
        <tr><th>Reference</th><th>Time</th><th>Amount</th><th>State</th><th>Tender</th></tr>
        <asp:Repeater ID="PubsRepeater" runat="server">
            <ItemTemplate><tr><td><%# Eval("P_PNREF") %></td><td><%# Eval("P_TRASTIME") %></td><td><%# Eval("P_AMT") %></td><td><%# Eval("P_TRANSTATE") %></td><td><%# Eval("P_TENDER") %></td></tr></ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Content>
