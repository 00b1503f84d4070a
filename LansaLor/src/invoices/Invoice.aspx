<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.invoices.invoice" Title="Invoice" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <div class="noprint">
        <asp:HyperLink ID="HyperLinkPrintableVersion" runat="server" Text="Printable Version" Target="_blank" />
        <asp:HyperLink ID="HyperLinkMakePayment" runat="server" Text="Make a Payment" />
        <asp:Label ID="lblPaymentPending" runat="server" Text="Payment Pending" Visible="false" CssClass="pending" />
    </div>
    <div id="PrintableDiv" class="invoice">
        <table class="invoice-head">
            <tr>
                <td>
                    <div class="heading"><asp:Label ID="CompanyName" runat="server" /></div>
                    <asp:Label ID="Address1" runat="server" /><br />
                    <asp:Label ID="Address2" runat="server" /><br />
                    <asp:Label ID="Address3" runat="server" /><br />
                    <asp:Label ID="CompanyPhoneNumber1" runat="server" /> <asp:Label ID="CompanyPhoneNumber2" runat="server" />
                </td>
                <td>
                    <div class="heading">INVOICE</div>
                    <asp:Table runat="server" CssClass="invoice-summary">
                        <asp:TableRow><asp:TableCell>Invoice Number:</asp:TableCell><asp:TableCell><asp:Label ID="InvoiceNumberField" runat="server" /></asp:TableCell></asp:TableRow>
                        <asp:TableRow><asp:TableCell>Invoice Date:</asp:TableCell><asp:TableCell><asp:Label ID="InvoiceDateField" runat="server" /></asp:TableCell></asp:TableRow>
                        <asp:TableRow><asp:TableCell>Due Date:</asp:TableCell><asp:TableCell><asp:Label ID="DueDateField" runat="server" /></asp:TableCell></asp:TableRow>
                        <asp:TableRow>
                            <asp:TableCell>Amount Due:</asp:TableCell>
                            <asp:TableCell ID="AmountDueField" runat="server"><asp:Label ID="NetDueField" runat="server" /></asp:TableCell>
                        </asp:TableRow>
                    </asp:Table>
                </td>
            </tr>
            <tr>
                <td>
                    <b>Bill To:</b><br />
                    <asp:Label ID="InvoiceBillToName" runat="server" /><br />
                    <asp:Label ID="InvoiceBillToAddress1" runat="server" /><br />
                    <asp:Label ID="InvoiceBillToAddress2" runat="server" /><br />
                    <asp:Label ID="InvoiceBillToAddress3" runat="server" />
                </td>
                <td>
                    <b>Remit To:</b><br />
                    <asp:Label ID="InvoiceRemitToName" runat="server" /><br />
                    <asp:Label ID="InvoiceRemitToAddress1" runat="server" /><br />
                    <asp:Label ID="InvoiceRemitToAddress2" runat="server" /><br />
                    <asp:Label ID="InvoiceRemitToAddress3" runat="server" />
                </td>
            </tr>
        </table>

        <asp:Table ID="BillCustomerTable" runat="server" CssClass="invoice-table">
            <asp:TableHeaderRow>
                <asp:TableHeaderCell>Customer</asp:TableHeaderCell><asp:TableHeaderCell>Customer Number</asp:TableHeaderCell>
                <asp:TableHeaderCell>PO Number</asp:TableHeaderCell><asp:TableHeaderCell>Invoice Date</asp:TableHeaderCell>
                <asp:TableHeaderCell>Due Date</asp:TableHeaderCell>
            </asp:TableHeaderRow>
            <asp:TableRow>
                <asp:TableCell><asp:Label ID="BillCustomerNameField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillCustomerNumberField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillPONumberField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillInvoiceDateField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillDueDateField" runat="server" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>

        <asp:Table ID="BillAmountTable" runat="server" CssClass="invoice-table">
            <asp:TableHeaderRow>
                <asp:TableHeaderCell>Date</asp:TableHeaderCell><asp:TableHeaderCell>Invoice</asp:TableHeaderCell>
                <asp:TableHeaderCell>Description</asp:TableHeaderCell><asp:TableHeaderCell>Amount</asp:TableHeaderCell>
                <asp:TableHeaderCell>Balance Due</asp:TableHeaderCell>
            </asp:TableHeaderRow>
            <asp:TableRow>
                <asp:TableCell><asp:Label ID="BillAmountDateField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillAmountInvoiceField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillAmountDescriptionField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillAmountAmountField" runat="server" /></asp:TableCell>
                <asp:TableCell><asp:Label ID="BillAmountBalanceDueField" runat="server" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>

        <asp:Table ID="tblMemo" runat="server" CssClass="invoice-table">
            <asp:TableRow><asp:TableCell><b>Memo:</b> <asp:Label ID="lblMemos" runat="server" /></asp:TableCell></asp:TableRow>
        </asp:Table>

        <asp:Table ID="ItemTable" runat="server" CssClass="invoice-table" />
        <asp:PlaceHolder ID="InvoicePlaceholder" runat="server" Visible="false" />
        <asp:PlaceHolder ID="InvoiceDetailsPlaceholder" runat="server" Visible="false" />

        <asp:Table ID="tblPayments" runat="server" CssClass="invoice-table">
            <asp:TableHeaderRow>
                <asp:TableHeaderCell>Payment Date</asp:TableHeaderCell><asp:TableHeaderCell>Type</asp:TableHeaderCell>
                <asp:TableHeaderCell>Check Number</asp:TableHeaderCell><asp:TableHeaderCell>Amount</asp:TableHeaderCell>
            </asp:TableHeaderRow>
        </asp:Table>

        <asp:Table ID="AmountDueTable" runat="server" CssClass="invoice-table">
            <asp:TableRow><asp:TableCell>Please return this part with your payment.</asp:TableCell><asp:TableCell>Amount Enclosed: ____________</asp:TableCell></asp:TableRow>
        </asp:Table>

        <div class="invoice-footer">
            <asp:Label ID="CompanyFooterName" runat="server" />,
            <asp:Label ID="CompanyFooterAddress1" runat="server" /> <asp:Label ID="CompanyFooterAddress2" runat="server" />
            <asp:Label ID="CompanyFooterAddress3" runat="server" />
            <asp:Label ID="CompanyFooterPhoneNumber1" runat="server" /> <asp:Label ID="CompanyFooterPhoneNumber2" runat="server" />
        </div>
    </div>
</asp:Content>
