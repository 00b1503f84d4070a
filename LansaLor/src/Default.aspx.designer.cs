namespace LansaLor
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::LansaLor.controls.outside_Header outside;
        protected global::System.Web.UI.WebControls.Panel Panel1;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label lblLoginName;
        protected global::System.Web.UI.WebControls.TextBox txtLoginName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvLoginName;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator regLoginName;
        protected global::System.Web.UI.WebControls.Panel Panel2;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvPassword;
        protected global::System.Web.UI.WebControls.Panel Panel3;
        protected global::System.Web.UI.WebControls.Button btnLogin;
        protected global::System.Web.UI.WebControls.Label lblLoginFailed;
        protected global::System.Web.UI.WebControls.Panel Panel4;
        protected global::System.Web.UI.WebControls.HyperLink hlNewAccount;
        protected global::System.Web.UI.WebControls.HyperLink hlForgotPass;
        protected global::System.Web.UI.WebControls.HyperLink hlConvertAccount;
        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::LansaLor.controls.outside_footer footer;
    }
}
