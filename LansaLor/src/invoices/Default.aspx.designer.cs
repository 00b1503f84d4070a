namespace LansaLor.invoices
{
    public partial class _default
    {
        protected global::System.Web.UI.WebControls.Label radgrid_invoices_label;
        protected global::Telerik.Web.UI.RadGrid RadGridOpenInvoices;
        protected global::Telerik.Web.UI.RadGrid RadGridPaidInvoices;
        protected global::System.Web.UI.WebControls.HiddenField SelectedInvoices;
        protected global::System.Web.UI.WebControls.Button PaySelectedInvoicesButton;
    }
}
