namespace LansaLor.payment_methods
{
    public partial class payment
    {
        protected global::Telerik.Web.UI.RadGrid InvoicesToPayGrid;
        protected global::System.Web.UI.UpdatePanel upPnl;
        protected global::System.Web.UI.WebControls.Panel pnlPay;
        protected global::System.Web.UI.WebControls.ListBox lbCreditCard;
        protected global::System.Web.UI.WebControls.ListBox lbBankAccount;
        protected global::System.Web.UI.WebControls.HyperLink hlAddNewCC;
        protected global::System.Web.UI.WebControls.HyperLink Hyperlink1;
        protected global::System.Web.UI.WebControls.TextBox txtPayAmount;
        protected global::System.Web.UI.WebControls.Label lblMaxAmount;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblSubmitErrorMsg;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lblExpiredCreditCardsMsg;
        protected global::System.Web.UI.WebControls.Panel pnlConfirm;
        protected global::System.Web.UI.WebControls.Label lblConfirmMessage;
        protected global::System.Web.UI.WebControls.Label lblConfirmErrorMsg;
        protected global::System.Web.UI.WebControls.Label lblConfirmInvoice;
        protected global::System.Web.UI.WebControls.Label lblConfirmPayment;
        protected global::System.Web.UI.WebControls.Label lblConfirmAccount;
        protected global::System.Web.UI.WebControls.Label lblConfirmAmount;
        protected global::System.Web.UI.WebControls.Button btnConfirmSubmit;
        protected global::System.Web.UI.WebControls.Button btnConfirmCancel;
        protected global::System.Web.UI.WebControls.Button btnConfirmGoBack;
    }
}
