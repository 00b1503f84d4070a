namespace LansaLor.invoices
{
    public partial class MasterAccountBillerInvoiceDetail
    {
        protected global::System.Web.UI.WebControls.Table MasterAccountBillingDetails;
    }
}
