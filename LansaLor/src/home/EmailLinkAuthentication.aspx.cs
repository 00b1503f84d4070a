/*
 * Emails a customer's registration code to the signed-in user's account name once the entered
 * customer number checks out. Submit validates the page, trims and tests the number, looks up the
 * registration code, and checks CustomerHasEmailAddr with the customer id and the user's account
 * name before sending through the IEmail service. Every failure path goes through FormError, which
 * picks the message and re-enables the submit button. Success hides the entry panel and shows the
 * success panel.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using MelneRex;
using LansaLor.SWSCore;
using StructureMap;


namespace LansaLor.home
{
    public partial class EmailLinkAuthentication : AppPageBase
    {
        protected void Submit(object sender, EventArgs e)
        {
            // When validators fail, FormError(None) sets no message but still resets the submit
            // button.
            if (!Page.IsValid) {
                FormError(FormErrorType.None);
                return;
            }

            // The trimmed value is written back to the text box, so a whitespace-only entry
            // becomes empty and fails the next check.
            txtCustNum.Text = txtCustNum.Text.Trim();

            if (string.IsNullOrEmpty(txtCustNum.Text)) {
                FormError(FormErrorType.Invalid);
                return;
            }

            var customerRegInfo = CustomerQueries.GetRegistrationCode(txtCustNum.Text);

            // The code is sent only when a lookup row exists, its code is non-empty and the
            // customer is linked to the user's account name. All three failures share the BadInfo
            // message.
            if (customerRegInfo == null || string.IsNullOrEmpty(customerRegInfo.Registration_Code) || !CustomerQueries.CustomerHasEmailAddr(customerRegInfo.Customer_Id, AppUser.Account_Name)) {
                FormError(FormErrorType.BadInfo);
                return;
            }

            try {
                string body = $"The registration code is: {customerRegInfo.Registration_Code}";
                var headers = new Dictionary<string, string>();
                
                var email = ObjectFactory.GetInstance<IEmail>();
                // A false return from SendFromService and a thrown exception get different
                // messages, and only the exception is logged.
                if (!email.SendFromService(AppUser.Account_Name, "Authentication Information", body, headers))
                {
                    FormError(FormErrorType.EmailError);
                    return;
                }
            }
            catch (Exception err) {
                AppErrors.LogToFile("Error occurred sending authentication information to " + AppUser.Account_Name + ": " + Util.GetErrorMsg(err));
                FormError(FormErrorType.Error);
                return;
            }

            // success - hide the panels and show the success panel
            EntryPanel.Visible = false;
            SuccessPanel.Visible = true;
        }

        /// <summary>
        /// Sets txtError to the message for errType. For any type but None it also wraps the text
        /// in a paragraph, adds a period and shows the label.
        /// </summary>
        private void FormError(FormErrorType errType)
        {
            switch (errType) {
                case FormErrorType.BadInfo:
                    txtError.Text = "Customer number is invalid or your email is not associated with the customer - authentication information cannot be sent";
                    break;

                case FormErrorType.EmailError:
                    txtError.Text = "Email could not be sent, please contact support if problems continue";
                    break;

                case FormErrorType.Error:
                    txtError.Text = "A problem occurred sending your Authentication Information email, please try again";
                    break;

                case FormErrorType.Invalid:
                    txtError.Text = "Customer Number is required";
                    break;

                case FormErrorType.None:
                default:
                    break;
            }

            // if there is an error - show the message
            if (errType != FormErrorType.None) {
                // For example, Invalid yields "<p>Customer Number is required.</p>". The period is
                // added here, so the messages above end without one.
                txtError.Text = "<p>" + txtError.Text + ".</p>";
                txtError.Visible = true;
            }

            // Runs on every error path, including None.
            btnSubmit.Text = "Submit";
            btnSubmit.Enabled = true;
        }

        private enum FormErrorType
        {
            None,
            Invalid,
            BadInfo,
            EmailError,
            Error
        }
    }
}
