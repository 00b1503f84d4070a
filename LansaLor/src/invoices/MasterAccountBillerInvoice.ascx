<%@ Control Language="C#" Inherits="LansaLor.invoices.MasterAccountBillerInvoice" %>
<asp:Table ID="MasterAccountBilling" runat="server" CssClass="invoice-table">
    <asp:TableHeaderRow ID="TableHeaderRow1" runat="server">
        <asp:TableHeaderCell ID="TableHeaderCell1" runat="server" Text="Service Period" />
        <asp:TableHeaderCell ID="TableHeaderCell2" runat="server" Text="Description" />
        <asp:TableHeaderCell ID="TableHeaderCell3" runat="server" Text="Quantity" />
        <asp:TableHeaderCell ID="TableHeaderCell4" runat="server" Text="Rate" />
        <asp:TableHeaderCell ID="TableHeaderCell5" runat="server" Text="Amount" />
    </asp:TableHeaderRow>
</asp:Table>
<asp:Table ID="MasterAccountBillingTotals" runat="server" CssClass="invoice-table" />
