using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using LansaLor.SWSCore;
using StructureMap;

namespace LansaLor
{
    /// <summary>
    /// The page the password-assistance e-mail (Forgot_password) links to: while the link's code is the account's
    /// stored, unexpired token (IWsAccount.ValidateToken), the user sets a new password. AddPassword clears the
    /// token, so a link works once.
    /// </summary>
    public class ResetPassword : Page
    {
        protected Panel PasswordPanel;
        protected TextBox txtPassword1;
        protected Label lblError;
        protected Label lblSuccess;

        private int _AccountId => int.TryParse(Request.QueryString["id"], out var id) ? id : 0;

        private bool _ValidLink() => ObjectFactory.GetInstance<IWsAccount>().ValidateToken(_AccountId, Request.QueryString["code"]);

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack && !_ValidLink())
                _ShowError("This link is not valid or has expired. Please ask for a new one on the log in page.");
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (!IsValid)
                return;

            if (!_ValidLink())
                _ShowError("This link is not valid or has expired. Please ask for a new one on the log in page.");
            else if (ObjectFactory.GetInstance<IWsAccount>().AddPassword(_AccountId, txtPassword1.Text, true) != 0)
                _ShowError("The password could not be set: the login is not active. Please contact support.");
            else
            {
                PasswordPanel.Visible = false;
                lblSuccess.Visible = true;
            }
        }

        private void _ShowError(string text)
        {
            PasswordPanel.Visible = false;
            lblError.Text = text;
            lblError.Visible = true;
        }
    }
}
