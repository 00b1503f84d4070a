/*
 * Login page code-behind. On a first load it sends an already signed-in user to the home page.
 * Otherwise it shows an optional configured pre-login message and hides the account-conversion
 * link when every account name contains an '@'. The login button passes the entered name, the
 * password and the returnUrl query value to the authentication service, which signs in and
 * redirects on success; otherwise the failure label appears.
 */
using System;
using MelneRex;
using LansaLor.SWSCore;
using StructureMap;
using Authentication;

namespace LansaLor
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks skip all setup. Because || short-circuits, the redirect check runs only on
            // a first load, and a true result means the request is already being redirected.
            if (Page.IsPostBack || _RedirectIfAlreadyLoggedIn())
                return;

            lblLoginFailed.Visible = false;

            // The setting defaults to an empty string, so the label stays hidden unless a message
            // is configured.
            lblMessage.Text = ObjectFactory.GetInstance<IAppSettings>().GetString("MessagePreLogin", "");
            if (lblMessage.Text != "")
                lblMessage.Visible = true;

            using (var conn = new DbConn { ConnectionString = Database.GetConnStrMain() })
            {
                conn.Open();

                // Counts account names with no '@'. For example, 3 such rows keep the conversion
                // link visible, while 0 hides it.
                int oldAccts = (int)Db.GetScalarStmt(conn, @"
                    SELECT COUNT(*) AS NumOld
                     FROM WS_Account a
                     WHERE (NOT (a.Account_Name LIKE '%@%'));
                    ");

                if (oldAccts == 0)
                {
                    hlConvertAccount.Visible = false;
                }
            }
        }

        private bool _RedirectIfAlreadyLoggedIn()
        {
            AppPrincipal user = ObjectFactory.GetInstance<IPrincipalSource>().CurrentAppUser;
            if (user == null || !user.IsAuthenticated)
                return false;

            Response.Redirect("~/home/default.aspx", true);
            return true;
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            if (txtPassword.Text == "!!crash!!")
            {
                throw new LansaLorException("HE WHO SHALL NOT BE MENTIONED (SamRiver) threw this error!!");
            }

            lblLoginFailed.Visible = false;

            // This is null when the query string has no returnUrl; it is passed through unchanged
            // for the service to use.
            string url = Request.QueryString["returnUrl"];

            bool success = ObjectFactory.GetInstance<IAppAuthentication>().SignInAndRedirect(
                                                                            txtLoginName.Text, 
                                                                            txtPassword.Text, 
                                                                            url);
            // On success the service has already redirected, so only a failed sign-in reaches the
            // label below.
            if (success)
                return;

            lblLoginFailed.Visible = true;
        }
    }
}
