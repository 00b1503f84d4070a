namespace LansaLor.reports
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl UserDiv;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl CustomerNumberDiv;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl SystemMessageDiv;
        protected global::System.Web.UI.WebControls.Label lblMessage;
    }
}
