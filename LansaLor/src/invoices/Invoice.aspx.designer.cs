namespace LansaLor.invoices
{
    public partial class invoice
    {
        protected global::System.Web.UI.WebControls.Table AmountDueTable;
        protected global::System.Web.UI.WebControls.Table BillAmountTable;
        protected global::System.Web.UI.WebControls.Table BillCustomerTable;
        protected global::System.Web.UI.WebControls.Table tblPayments;
        protected global::System.Web.UI.WebControls.Table ItemTable;
        protected global::System.Web.UI.WebControls.Table tblMemo;
        protected global::System.Web.UI.WebControls.PlaceHolder InvoicePlaceholder;
        protected global::System.Web.UI.WebControls.PlaceHolder InvoiceDetailsPlaceholder;
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkPrintableVersion;
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkMakePayment;
        protected global::System.Web.UI.WebControls.Label lblPaymentPending;
        protected global::System.Web.UI.WebControls.Label lblMemos;
        protected global::System.Web.UI.WebControls.Label CompanyName;
        protected global::System.Web.UI.WebControls.Label Address1;
        protected global::System.Web.UI.WebControls.Label Address2;
        protected global::System.Web.UI.WebControls.Label Address3;
        protected global::System.Web.UI.WebControls.Label CompanyPhoneNumber1;
        protected global::System.Web.UI.WebControls.Label CompanyPhoneNumber2;
        protected global::System.Web.UI.WebControls.Label InvoiceNumberField;
        protected global::System.Web.UI.WebControls.Label InvoiceDateField;
        protected global::System.Web.UI.WebControls.Label DueDateField;
        protected global::System.Web.UI.WebControls.Label InvoiceBillToName;
        protected global::System.Web.UI.WebControls.Label InvoiceBillToAddress1;
        protected global::System.Web.UI.WebControls.Label InvoiceBillToAddress2;
        protected global::System.Web.UI.WebControls.Label InvoiceBillToAddress3;
        protected global::System.Web.UI.WebControls.Label InvoiceRemitToName;
        protected global::System.Web.UI.WebControls.Label InvoiceRemitToAddress1;
        protected global::System.Web.UI.WebControls.Label InvoiceRemitToAddress2;
        protected global::System.Web.UI.WebControls.Label InvoiceRemitToAddress3;
        protected global::System.Web.UI.WebControls.TableCell AmountDueField;
        protected global::System.Web.UI.WebControls.Label NetDueField;
        protected global::System.Web.UI.WebControls.Label BillCustomerNameField;
        protected global::System.Web.UI.WebControls.Label BillCustomerNumberField;
        protected global::System.Web.UI.WebControls.Label BillPONumberField;
        protected global::System.Web.UI.WebControls.Label BillInvoiceDateField;
        protected global::System.Web.UI.WebControls.Label BillDueDateField;
        protected global::System.Web.UI.WebControls.Label CompanyFooterName;
        protected global::System.Web.UI.WebControls.Label CompanyFooterAddress1;
        protected global::System.Web.UI.WebControls.Label CompanyFooterAddress2;
        protected global::System.Web.UI.WebControls.Label CompanyFooterAddress3;
        protected global::System.Web.UI.WebControls.Label CompanyFooterPhoneNumber1;
        protected global::System.Web.UI.WebControls.Label CompanyFooterPhoneNumber2;
        protected global::System.Web.UI.WebControls.Label BillAmountDateField;
        protected global::System.Web.UI.WebControls.Label BillAmountInvoiceField;
        protected global::System.Web.UI.WebControls.Label BillAmountDescriptionField;
        protected global::System.Web.UI.WebControls.Label BillAmountAmountField;
        protected global::System.Web.UI.WebControls.Label BillAmountBalanceDueField;
    }
}
