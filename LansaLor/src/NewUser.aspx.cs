/*
 * Self-registration page. A valid submit calls the WS_Account_Register stored procedure with the
 * form fields and reads back the new contact, bill contact and account ids, plus an error code,
 * through output parameters. Any code other than OK becomes a message that is only logged, while
 * the user sees one generic failure text. On OK, the password is stored for the new account and a
 * verification email is sent from an HTML template. The success panel appears only after that
 * email is sent.
 */
using System;
using System.IO;
using System.Web.UI;
using MelneRex;
using MelneRex.Data;
using LansaLor.SWSCore;
using StructureMap;
using System.Collections.Generic;
using System.Linq;

namespace LansaLor
{
    public partial class NewUser : Page
    {
        protected void btnCreate_Click(object sender, EventArgs e)
        {
            // IsValid reflects the page validators; invalid input leaves the form as posted.
            if (!IsValid)
                return;

            // These values only seed the output parameters; the real results are assigned inside
            // the command callback.
            int contactId = 0;
            int billContactId = 0;
            int accountId = 0;
            string errCode = string.Empty;

            var contactParam = Database.SetParam("@Contact_Id", contactId, System.Data.ParameterDirection.Output, 4);
            var billParam = Database.SetParam("@Bill_Contact_Id", billContactId, System.Data.ParameterDirection.Output, 4);
            var accountParam = Database.SetParam("@Account_Id", accountId, System.Data.ParameterDirection.Output, 4);
            // The three id outputs use size 4 and the error-code output uses 32000, so the
            // procedure's code text has room.
            var errParam = Database.SetParam("@ErrCode", errCode, System.Data.ParameterDirection.Output, 32000);

            var s = ObjectFactory.GetInstance<IAppSettings>();
            // Both settings default to true and are sent as @AddToAllSites and @AddToBillContacts
            // respectively.
            var addSiteContact = s.GetBool("NewAccountsAsSiteContacts", true);
            var addBillContact = s.GetBool("NewAccountsAsBillContacts", true);

            string err = string.Empty;
            var conn = Database.GetConnMain();

            // The account is registered with @inactive set to Y and the first email as account
            // name. Phone, fax and mobile are reduced to digits first.
            conn.ExecuteCommandWhileOpen(System.Data.CommandType.StoredProcedure, new[] {
                Database.SetParam("@customer_number", txtCustNum.Text),
                Database.SetParam("@registration_code", txtRegistrationCode.Text),
                Database.SetParam("@billing_zip_code", string.Empty),
                Database.SetParam("@inactive", "Y"),
                Database.SetParam("@account_name", txtEmail1.Text),
                Database.SetParam("@contact_name", txtNameFirst.Text + " " + txtNameLast.Text),
                Database.SetParam("@title", string.Empty),
                Database.SetParam("@phone", _GetPhoneNumber(txtPhoneNum.Text)),
                Database.SetParam("@extension", txtPhoneExt.Text),
                Database.SetParam("@fax", _GetPhoneNumber(txtPhoneNumFax.Text)),
                Database.SetParam("@email", txtEmail1.Text),
                Database.SetParam("@pager",string.Empty),
                Database.SetParam("@all_sites","Y"),
                Database.SetParam("@salutation",string.Empty),
                Database.SetParam("@first_name", txtNameFirst.Text),
                Database.SetParam("@middle",string.Empty),
                Database.SetParam("@last_name",txtNameLast.Text),
                Database.SetParam("@suffix",string.Empty),
                Database.SetParam("@mobile",_GetPhoneNumber(txtPhoneNumMobile.Text)),
                Database.SetParam("@collection_contact","N"),
                Database.SetParam("@invoice_contact","N"),
                Database.SetParam("@Notes","Created via LansaLor at " + DateTime.Now.ToString()),
                Database.SetParam("@AddToBillContacts", addBillContact),
                Database.SetParam("@AddToAllSites", addSiteContact),
                contactParam,
                billParam,
                accountParam,
                errParam
            },
            cmd =>
            {
                cmd.CommandText = "WS_Account_Register";
                // Output parameters are read only after the retried execution returns; if it
                // throws, none are read.
                RetryCode.ExecuteVoid(() => cmd.ExecuteNonQuery());
                // Each cast requires the procedure to have set that output to an int.
                contactId = (int)contactParam.Value;
                billContactId = (int)billParam.Value;
                accountId = (int)accountParam.Value;
                errCode = errParam.Value.ToString();
            });

            // Maps each known code to a log message. An unrecognized code such as 'Timeout'
            // becomes "Unknown error - 'Timeout'".
            switch (errCode)
            {
                case "NoCustomerNumber":
                    err = "Customer number not supplied";
                    break;
                case "NoRegistrationCode":
                    err = "Registration code not supplied";
                    break;
                case "CustomerNotFound":
                    err = "Customer number " + txtCustNum.Text + " not found";
                    break;
                case "RegistrationCodeMismatch":
                    err = "Customer registration code on file does not match supplied registration code (" + txtRegistrationCode.Text + ")";
                    break;
                case "CustomerCancelled":
                    err = "Customer is cancelled";
                    break;
                case "AcctExists":
                    err = "Account already exists - cannot add a duplicate";
                    break;
                case "ContAddFailed":
                    err = "Customer contact add failed";
                    break;
                case "BillContAddFailed":
                    err = "Bill contact add failed";
                    break;
                case "AcctAddFailed":
                    err = "Login account add failed";
                    break;
                case "OK":
                    break;
                default:
                    err = "Unknown error - '" + errCode + "'";
                    break;
            }

            // Detailed reasons go only to the log file, when LogErrors is on (the default); the
            // page shows the same generic text for every failure.
            if (errCode != "OK")
            {
                if (s.GetBool("LogErrors", true))
                    AppErrors.LogToFile("Register Account: " + err + ".");

                txtError.Text = "<p>Authentication information could not be verified.</p>";
                btnCreate.Enabled = true;
                btnCreate.Text = "Create Login";
                return;
            }

            // This runs only after registration returned OK, so accountId holds the id the
            // procedure created.
            ObjectFactory.GetInstance<IWsAccount>().AddPassword(accountId, txtPassword1.Text);

            string emailBody = _GetNewUserEmailBody();
            Dictionary<string, string> pairs = new Dictionary<string, string>
            {
                {"Url", $"{Page.Request.Url.Scheme}://{Page.Request.Url.Host}:{Page.Request.Url.Port}/EmailVerify.aspx?id={Encrypt.Scramble(accountId)}"},
                {"CustomerNumber", txtCustNum.Text},
                {"CustomerEmail", txtEmail1.Text},
                {"CustomerFirstName", txtNameFirst.Text},
                {"CustomerLastName", txtNameLast.Text},
                {"CustomerPhoneNumber", txtPhoneNum.Text},
                {"CustomerPhoneExtension", txtPhoneExt.Text},
                {"CustomerFaxNumber", txtPhoneNumFax.Text},
                {"CustomerCellNumber", txtPhoneNumMobile.Text}
            };

            var sent = ObjectFactory.GetInstance<IEmail>()
                .SendFromService(txtEmail1.Text, s.GetString("NewUserEmailSubject", "Account creation verification email"),
                    emailBody, pairs, null,
                    s.GetString("AccountCreatedEmail", ""));

            // The account and password already exist at this point, so a failed send only shows an
            // error and re-enables the button.
            if (!sent)
            {
                txtError.Text = "Email could not be sent, contact support";
                btnCreate.Enabled = true;
                btnCreate.Text = "Create Login";
                return;
            }

            btnCreate.Visible = false;
            txtError.Visible = false;
            SuccessPanel.Visible = true;
        }

        private string _GetNewUserEmailBody()
        {
            var bodyPath = Server.MapPath("~/Customizable/NewUser.html");

            using (StreamReader reader = File.OpenText(bodyPath))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Keeps only digits, so '(555) 123-4567' becomes '5551234567', while blank or whitespace
        /// input gives an empty string.
        /// </summary>
        private string _GetPhoneNumber(string formattedPhoneNum)
        {
            if (string.IsNullOrWhiteSpace(formattedPhoneNum))
                return string.Empty;

            var numbers = formattedPhoneNum.Trim();
            // After the whitespace check, Trim leaves at least one character, so index 0 always
            // exists.
            if (numbers[0] == '(')
                numbers = numbers.Substring(1);

            numbers = new string(numbers.Where(char.IsDigit).ToArray());

            return numbers;
        }
    }
}
