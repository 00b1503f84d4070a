namespace LansaLor.home
{
    public partial class customer_manage
    {
        protected global::Telerik.Web.UI.RadGrid UsersGrid;
        protected global::Telerik.Web.UI.RadGrid rgCustomers;
        protected global::System.Web.UI.WebControls.HiddenField hfAccount_Id;
        protected global::System.Web.UI.WebControls.SqlDataSource sqlCustomers;
    }
}
