namespace LansaLor
{
    public partial class inner
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder cphHead;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::AjaxControlToolkit.ToolkitScriptManager ToolkitScriptManager1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TopSection;
        protected global::LansaLor.controls.company_logo company_logo1;
        protected global::System.Web.UI.WebControls.Label lblLoggedinAs;
        protected global::System.Web.UI.WebControls.Label lblCustomerNumber;
        protected global::System.Web.UI.WebControls.Label lblCustomerStatus;
        protected global::System.Web.UI.WebControls.Label lblCompanyName;
        protected global::System.Web.UI.WebControls.Label lblAddress1;
        protected global::System.Web.UI.WebControls.Label lblCityStateZip;
        protected global::System.Web.UI.WebControls.Label lblCustomerBranch;
        protected global::LansaLor.controls.master_nav_menu master_nav_menu;
        protected global::LansaLor.controls.nav sub_nav_menu1;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder cphContent;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl BottomSection;
        protected global::LansaLor.controls.footer footer1;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder cphScripts;
    }
}
