<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="WelreTor._Default" Title="Checkout" %>
<asp:Content ID="Head" ContentPlaceHolderID="HeadContent" runat="server"></asp:Content>
<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <div style="display:none">
        <asp:Localize ID="LocPayTesIsOnPilDonForTo" runat="server" Text="Payment test is on pilot: don't use a real card." />
        <asp:Localize ID="LocPosFraDet" runat="server" Text="Possible fraud detected." />
        <asp:Localize ID="LocSesExpPleGoBacToTheFir" runat="server" Text="Session expired: please go back to the first page." />
        <asp:Localize ID="LocCreCarWilExpSoo" runat="server" Text="The credit card will expire soon." />
    </div>
    <h2><asp:Label ID="ProductDesc" runat="server" /></h2>
    <p><asp:Label ID="ProductLine1" runat="server" /><br /><asp:Label ID="ProductLine2" runat="server" /> <asp:Label ID="ProductLine2Memo" runat="server" /><br />
       <asp:Label ID="TotalPriceLine" runat="server" /></p>
    <p>Free for <%= DaysToTry %> days, then <asp:Label ID="AfterTrial" runat="server" /></p>
    <asp:Label ID="ErrorMsg" runat="server" CssClass="error" />
    <table class="checkout">
        <tr><td>Name on card</td><td><asp:TextBox ID="NameOnCard" runat="server" /><asp:RequiredFieldValidator ID="reqName" runat="server" ControlToValidate="NameOnCard" EnableClientScript="false" ErrorMessage="*" /></td></tr>
        <tr><td>Card number</td><td><asp:TextBox ID="CardNo" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="CardNo" EnableClientScript="false" ErrorMessage="*" /></td></tr>
        <tr><td>Expires</td><td><asp:DropDownList ID="ExpMonth" runat="server"><asp:ListItem>01</asp:ListItem><asp:ListItem>02</asp:ListItem><asp:ListItem>03</asp:ListItem><asp:ListItem>04</asp:ListItem><asp:ListItem>05</asp:ListItem><asp:ListItem>06</asp:ListItem><asp:ListItem>07</asp:ListItem><asp:ListItem>08</asp:ListItem><asp:ListItem>09</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem></asp:DropDownList> / <asp:DropDownList ID="ExpYear" runat="server"><asp:ListItem>24</asp:ListItem><asp:ListItem>25</asp:ListItem><asp:ListItem>26</asp:ListItem><asp:ListItem>27</asp:ListItem><asp:ListItem>28</asp:ListItem><asp:ListItem>29</asp:ListItem><asp:ListItem>30</asp:ListItem><asp:ListItem>31</asp:ListItem><asp:ListItem>32</asp:ListItem><asp:ListItem>33</asp:ListItem><asp:ListItem>34</asp:ListItem><asp:ListItem>35</asp:ListItem><asp:ListItem>36</asp:ListItem><asp:ListItem>37</asp:ListItem><asp:ListItem>38</asp:ListItem><asp:ListItem>39</asp:ListItem><asp:ListItem>40</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>Security code</td><td><asp:TextBox ID="CVNo" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="CVNo" EnableClientScript="false" ErrorMessage="*" /></td></tr>
        <tr><td>Address</td><td><asp:TextBox ID="AddrLine1" runat="server" /><asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="AddrLine1" EnableClientScript="false" ErrorMessage="*" /><br /><asp:TextBox ID="AddrLine2" runat="server" /></td></tr>
        <tr><td>City</td><td><asp:TextBox ID="AddrCity" runat="server" /></td></tr>
        <tr><td>State</td><td><asp:TextBox ID="AddrState" runat="server" /></td></tr>
        <tr><td>Zip code</td><td><asp:TextBox ID="ZipCode" runat="server" /></td></tr>
        <tr><td>Country</td><td><asp:DropDownList ID="CountryList" runat="server"><asp:ListItem Value="US">United States</asp:ListItem><asp:ListItem Value="CA">Canada</asp:ListItem><asp:ListItem Value="GB">United Kingdom</asp:ListItem><asp:ListItem Value="DE">Germany</asp:ListItem></asp:DropDownList></td></tr>
        <tr><td>Phone</td><td><asp:TextBox ID="PhoneNo" runat="server" /></td></tr>
    </table>
    <asp:LinkButton ID="LinkButton1" runat="server" Text="Place order" OnClick="LinkButton1_Click" />
    <asp:LinkButton ID="LinkButton2" runat="server" Text="Cancel" OnClick="LinkButton2_Click" CausesValidation="false" />
    <asp:Button ID="Button1" runat="server" Text="Place order" OnClick="LinkButton1_Click" />
    <asp:Button ID="ButtonC2" runat="server" Text="Cancel" OnClick="LinkButton2_Click" CausesValidation="false" />
    <asp:Button ID="Button2" runat="server" Text="Back" OnClientClick="history.back(); return false;" CausesValidation="false" />
</asp:Content>
