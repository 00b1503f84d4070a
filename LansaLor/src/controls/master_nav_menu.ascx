<%@ Control Language="C#" Inherits="LansaLor.controls.master_nav_menu" %>
<div class="menu">
    <asp:HyperLink ID="home" runat="server" NavigateUrl="~/home/default.aspx" Text="Home" />
    <asp:HyperLink ID="invoices" runat="server" NavigateUrl="~/invoices/Default.aspx" Text="Invoices" />
    <asp:HyperLink ID="paymentmethods" runat="server" NavigateUrl="~/payment_methods/_default.aspx" Text="Payment Methods" />
    <asp:HyperLink ID="selcustomer" runat="server" NavigateUrl="~/customers/_default.aspx" Text="Select Customer" />
    <asp:HyperLink ID="servicequeue" runat="server" NavigateUrl="~/service_tickets/_default.aspx" Text="Service Tickets" />
    <asp:HyperLink ID="reports" runat="server" NavigateUrl="~/reports/_default.aspx" Text="Reports" />
</div>
