namespace LansaLor.invoices
{
    public partial class MasterAccountByCustomer
    {
        protected global::System.Web.UI.WebControls.Table DetailsTable;
    }
}
