<%@ Control Language="C#" Inherits="LansaLor.invoices.MasterAccountBillerInvoiceDetail" %>
<h3>Details by Service Period</h3>
<asp:Table ID="MasterAccountBillingDetails" runat="server" CssClass="invoice-table">
    <asp:TableHeaderRow>
        <asp:TableHeaderCell Text="Customer" /><asp:TableHeaderCell Text="Site" /><asp:TableHeaderCell Text="Account" />
        <asp:TableHeaderCell Text="Dates" /><asp:TableHeaderCell Text="Amount" />
    </asp:TableHeaderRow>
</asp:Table>
