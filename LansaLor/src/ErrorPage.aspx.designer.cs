namespace LansaLor
{
    public partial class ErrorPage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm frmErrorPage;
        protected global::LansaLor.controls.outside_Header outside;
        protected global::System.Web.UI.WebControls.Label lblRegularErrorMessage;
        protected global::System.Web.UI.WebControls.Label lblStartupErrorMessage;
        protected global::System.Web.UI.WebControls.Label lblSentToDevelopment;
        protected global::System.Web.UI.WebControls.HyperLink hlMainPage;
    }
}
