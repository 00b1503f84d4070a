namespace LansaLor.home
{
    public partial class EmailLinkAuthentication
    {
        protected global::System.Web.UI.WebControls.Panel SuccessPanel;
        protected global::System.Web.UI.WebControls.Panel EntryPanel;
        protected global::System.Web.UI.WebControls.Label txtError;
        protected global::System.Web.UI.WebControls.Panel PanelCustNum;
        protected global::System.Web.UI.WebControls.Label LabelCustNum;
        protected global::System.Web.UI.WebControls.Label LabelCustNum2;
        protected global::System.Web.UI.WebControls.TextBox txtCustNum;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvCustNum;
        protected global::System.Web.UI.WebControls.Panel PanelSubmit;
        protected global::System.Web.UI.WebControls.Label LabelSubmit;
        protected global::System.Web.UI.WebControls.Label LabelSubmit2;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
