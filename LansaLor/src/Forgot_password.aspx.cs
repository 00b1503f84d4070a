/*
 * Password-reset request page. On submit it looks up the account id for the entered email address,
 * gets a reset token, builds a reset link, and emails it using an HTML template read from disk. An
 * unknown address shows the same confirmation as a successful send, so the reply does not reveal
 * whether an account exists. A token or email failure shows an error and re-enables the button for
 * another try.
 */
using System;
using System.Web.UI;
using MelneRex;
using LansaLor.SWSCore;
using StructureMap;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace LansaLor
{
    public partial class ForgotPassword : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // The button is disabled up front. Each failure path turns it back on, while the
            // confirmation path hides it.
            btnSubmit.Enabled = false;

            object accountId = GetAccountId();
            if (accountId == null)
            {
                EmailSentMsg();
                return;
            }
            // The scalar comes back as object, and the cast requires Account_Id to be an int.
            int acct = (int)accountId;

            string emailBody = _GetResetPasswordEmailBody();
            var s = ObjectFactory.GetInstance<IAppSettings>();
            var at = ObjectFactory.GetInstance<IWsAccount>().GetToken(acct);

            if (string.IsNullOrEmpty(at))
            {
                lblError.Text = "Password reset token could not be created.  If this problem continues, please contact support.";
                lblError.Visible = true;
                btnSubmit.Text = "Submit";
                btnSubmit.Enabled = true;
                return;
            }

            Dictionary<string, string> pairs = new Dictionary<string, string>
            {
                {"Url", $"{s.GetString("SiteBaseUrl", $"{Page.Request.Url.Scheme}://{Page.Request.Url.Host}:{Page.Request.Url.Port}").TrimEnd('/')}/ResetPassword.aspx?id={acct}&code={at}"},
                {"Email", txtEmailAddress.Text}
            };

            // The template body and the Url and Email pairs go to the email service together, and
            // the service reports the send result as a bool.
            var sent = ObjectFactory.GetInstance<IEmail>()
                .SendFromService(txtEmailAddress.Text, s.GetString("ForgotPasswordEmailSubject", "LansaLor Password Assistance"),
                    emailBody, pairs, null, s.GetString("PasswordAssistanceEmail", ""), null);

            if (!sent)
            {
                lblError.Text = "Email could not be sent.  If this problem continues, please contact support.";
                lblError.Visible = true;
                btnSubmit.Text = "Submit";
                btnSubmit.Enabled = true;
                return;
            }

            EmailSentMsg();
        }

        private void EmailSentMsg()
        {
            btnSubmit.Visible = false;
            lblError.Visible = false;
            // The address is user input placed into the label, so it is HTML-encoded first.
            lblSuccess.Text = "If an account is registered with email address " + HttpUtility.HtmlEncode(txtEmailAddress.Text) + ", an email with instructions to reset the password has been sent there.  The emailed link will expire in eight hours.";
            lblSuccess.Visible = true;
        }

        private static string _GetResetPasswordEmailBody()
        {
            using (StreamReader reader = File.OpenText(ObjectFactory.GetInstance<HttpServerUtilityBase>().MapPath("~/Customizable/ResetPassword.html")))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns null when no account has that name. The email text travels as a parameter rather
        /// than being spliced into the SQL.
        /// </summary>
        private object GetAccountId()
        {

            using (var conn = new DbConn { ConnectionString = Database.GetConnStrMain() })
            {
                return Db.GetScalarStmt(conn, @"SELECT Account_Id
	                FROM WS_Account
	                WHERE (Account_Name = @Account_Name)", new Dictionary<string, object> { { "Account_Name", txtEmailAddress.Text } });
            }
        }
    }
}
