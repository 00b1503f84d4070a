namespace LansaLor.reports
{
    public partial class AgingReport
    {
        protected global::System.Web.UI.WebControls.HyperLink HyperLinkPrintableVersion;
        protected global::Telerik.Web.UI.RadGrid rgCustomers;
    }
}
