<%@ Control Language="C#" Inherits="LansaLor.invoices.MasterAccountByCustomer" %>
<h3>Details by Customer</h3>
<asp:Table ID="DetailsTable" runat="server" CssClass="invoice-table" OnLoad="_HandleDetailsLoad">
    <asp:TableHeaderRow>
        <asp:TableHeaderCell Text="Customer" /><asp:TableHeaderCell Text="Site" /><asp:TableHeaderCell Text="Address" />
        <asp:TableHeaderCell Text="Account" /><asp:TableHeaderCell Text="Description" /><asp:TableHeaderCell Text="Amount" />
    </asp:TableHeaderRow>
</asp:Table>
