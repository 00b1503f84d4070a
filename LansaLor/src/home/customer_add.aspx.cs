/*
 * Links another customer to the signed-in login. The handler rejects a customer number already
 * linked, then checks the number and registration code against the customer table. Register then
 * calls WS_Account_Register and, on an OK code, adds the customer list row. One connection opened
 * in the handler is passed to Register, so every query shares it. Failures are logged when
 * LogErrors is on.
 */
using Authentication;
using MelneRex;
using LansaLor.SWSCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;
using Log = LansaLor.SWSCore.AppErrors;
using Platform = StructureMap.ObjectFactory;
using Util = LansaLor.SWSCore.Util;

namespace LansaLor.home {
    public class customer_add : AppPageBase {
        /// <summary>
        /// Read once in the constructor and used for the menu check, the contact options and error
        /// logging.
        /// </summary>
        private readonly IAppSettings _Settings;

        protected Label lblCustomerNumber;
        protected TextBox txtCustNum;
        protected RequiredFieldValidator rfvCustNum;
        protected Panel PanelRegistrationCode;
        protected Label LabelRegistrationCode;
        protected Label LabelRegistrationCode2;
        protected TextBox txtRegistrationCode;
        protected RequiredFieldValidator rfvRegistrationCode;
        protected HyperLink hlEmailAuthentication;
        protected Button btnLinkAccount;
        protected Label lblSuccessMessage;
        protected Label lblErrorMessage;

        public customer_add()
            : base() {
            _Settings = Platform.GetInstance<IAppSettings>();
        }

        protected void Page_Load(object sender, EventArgs e) {
            // Follows the same menu setting as nav, which defaults to true; with it off, the page
            // calls RedirectToDefault.
            if (!_Settings.GetBool("ShowNewAndManageCustomerMenuItems", true)) {
                RedirectToDefault(true);
            }
        }

        protected void btnLinkAccount_Click(object sender, EventArgs e) {
            var success = false;
            using (var dbConn = new DbConn { ConnectionString = Database.GetConnStrMain() }) {
                // Clears both labels first so that an earlier error cannot linger beside the new
                // result.
                lblSuccessMessage.Text = "";
                lblErrorMessage.Text = "";
                try {
                    // Counts existing links between this login and the typed customer number
                    // across the account, customer list and customer tables. Any match stops here,
                    // and the values go in as parameters rather than being spliced into the SQL.
                    if ((int)Db.GetScalarStmt(dbConn,
                            "SELECT COUNT(*) FROM WS_Account a INNER JOIN WS_CustomerList cl ON a.Account_Id = cl.Account_Id INNER JOIN AR_Customer c ON cl.Customer_Id = c.Customer_Id WHERE a.Account_Id = @Account_Id AND c.Customer_Number = @Customer_Number;",
                            new Dictionary<string, object>() { { "@Account_Id", AppUser.Account_ID }, { "@Customer_Number", txtCustNum.Text } }) > 0) {
                        lblErrorMessage.Text = "Customer Number is already connected to your account";
                        // Returning here skips the final message, so only the error label shows
                        // text.
                        return;
                    }

                    // Validate
                    var customer = Db.GetDataTableStmt(dbConn,
                        "SELECT Customer_Id FROM AR_Customer WHERE Customer_Number = @Customer_Number AND Registration_Code = @RegCode;",
                        new Dictionary<string, object>() { { "@Customer_Number", txtCustNum.Text }, { "@RegCode", txtRegistrationCode.Text } });

                    // No row means either the number is unknown or the code does not match. The
                    // log names the typed number, but the user sees one message for both cases.
                    if (customer.Rows.Count == 0) { 
                            if (_Settings.GetBool("LogErrors", true)) { Log.LogToFile("Link Account: Entered customer number ('"
                          + txtCustNum.Text + "') not found or registration code does not match."); }
                        lblErrorMessage.Text = "Authentication information could not be verified.";
                        return;
                    }

                    // Takes the first row's id. A null column makes Field<int> throw, and the
                    // catch below handles that.
                    var customerId = customer.Rows[0].Field<int>("Customer_Id");
                    success = Register(dbConn, customerId, txtCustNum.Text, txtRegistrationCode.Text, AppUser);
                }
                catch (Exception ex) {
                    // Exceptions are logged, not shown. success stays false, so the final message
                    // reports a failed verification.
                    if (_Settings.GetBool("LogErrors", true)) Log.LogToFile("Error occurred while linking account: " + Util.GetErrorMsg(ex));
                }
            }
            // Reached after Register or an exception, but not after the early returns. A false
            // result puts the failure text in the success label.
            lblSuccessMessage.Text = success ? "Customer Number linked." : "Authentication information could not be verified.";
        }

        /// <summary>
        /// Links an account to a particular customer, via adding a contact and login
        /// </summary>
        private bool Register(DbConn dbConn, int customerId, string customerNumber, string regCode, IAppUser appUser) {
            // Register returns true only when the procedure's error code reads OK. In that case it
            // inserts a WS_CustomerList row tying the login to the customer and to the returned
            // contact id.
            var resultEnumString = "";

            // The code reads results back from this dictionary after ExecuteProc, so it acts as
            // the output parameter set; the values are placeholders.
            var res = new Dictionary<string, object>() {
                { "@Contact_Id", 0 },
                { "@Bill_Contact_Id", 0 },
                { "@Account_Id", 0 },
                { "@ErrCode", string.Empty }
            };

            // Both default to true, so missing keys pass true for @AddToAllSites and
            // @AddToBillContacts.
            var NewAccountsAsSiteContacts = _Settings.GetBool("NewAccountsAsSiteContacts", true);
            var NewAccountsAsBillContacts = _Settings.GetBool("NewAccountsAsBillContacts", true);
            // Contact details come from the signed-in user, with the login name sent as the email.
            // Fields the page does not collect go as empty strings, and @Notes records the link
            // date as yyyy-MM-dd.
            Db.ExecuteProc(dbConn, "WS_Account_Register", new Dictionary<string, object>() {
                { "@customer_number", customerNumber },
                { "@registration_code", regCode },
                { "@billing_zip_code", string.Empty },
                { "@inactive", "N" },
                { "@account_name", string.Empty },
                { "@contact_name", appUser.Full_Name },
                { "@title", string.Empty },
                { "@phone", appUser.Phone },
                { "@extension", string.Empty },
                { "@fax", string.Empty },
                { "@email", appUser.Account_Name },
                { "@pager", string.Empty },
                { "@all_sites", "Y" },
                { "@salutation", string.Empty },
                { "@first_name", appUser.First_Name },
                { "@middle", string.Empty },
                { "@last_name", appUser.Last_Name },
                { "@suffix", string.Empty },
                { "@mobile", string.Empty },
                { "@collection_contact", "N" },
                { "@invoice_contact", "N" },
                { "@Notes", string.Format("Linked LansaLor account at {0:yyyy-MM-dd}", DateTime.Now) },
                { "@AddToBillContacts", NewAccountsAsBillContacts },
                { "@AddToAllSites", NewAccountsAsSiteContacts }
            }, res);
            // A missing @ErrCode key becomes UnknownErrCode, which falls through to the default
            // log case.
            if (res.TryGetValue("@ErrCode", out var resOut)) { resultEnumString = resOut.ToString(); } else { resultEnumString = "UnknownErrCode"; };

            // Only the exact string OK counts as success; any other value, including an empty one,
            // is a failure.
            if (resultEnumString == "OK") {
                // success
                Db.Insert(dbConn, "WS_CustomerList",
                    new Db.DbCol("Account_Id", appUser.Account_ID),
                    new Db.DbCol("Customer_Id", customerId),
                    new Db.DbCol("Customer_Contact_Id", res["@Contact_Id"])
                );
                return true;
            }

            // failure
            if (_Settings.GetBool("LogErrors", true)) {
                var failStr = "";
                // Turns each known code into a readable reason. For example, CustomerNotFound for
                // number 1001 logs "Link Account: Customer number 1001 not found."
                switch (resultEnumString) {
                    case "NoCustomerNumber": failStr = "Customer number not supplied"; break;
                    case "NoRegistrationCode": failStr = "Registration code not supplied"; break;
                    case "CustomerNotFound": failStr = "Customer number " + customerNumber + " not found"; break;
                    case "RegistrationCodeMismatch": failStr = "Customer registration code on file does not match supplied registration code"; break;
                    case "CustomerCancelled": failStr = "Customer is cancelled"; break;
                    case "AcctExists": failStr = "Account already exists - cannot add a duplicate"; break;
                    case "ContAddFailed": failStr = "Customer contact add failed"; break;
                    case "BillContAddFailed": failStr = "Bill contact add failed"; break;
                    case "AcctAddFailed": failStr = "Login account add failed"; break;
                    default: failStr = "Unknown error - '" + resultEnumString + "'"; break;
                }
                Log.LogToFile("Link Account: " + failStr + ".");
            }
            return false;
        }
    }
}
