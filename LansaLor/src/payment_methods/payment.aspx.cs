using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LansaLor.SWSBill;
using LansaLor.SWSCore;
using Telerik.Web.UI;
using MelneRex;
using StructureMap;
using Authentication;

namespace LansaLor.payment_methods
{
    /// <summary>
    /// Page to process spot payments
    /// </summary>
    public partial class payment : AppPageBase
    {
        /// <summary>
        /// Only used to query existing payment accounts before you create a new payment.
        /// </summary>
        private IPayments _Payments;

        // --------------------------------------------------------------------
        const string _MakePaymentSessionKey = "makePayment";
        /// <summary>
        /// Session key for the InvoiceItem[] being paid. Both setup paths write it on first load,
        /// and the validation and confirm handlers read it back on postbacks.
        /// </summary>
        const string _InvoiceItemsSessionKey = "SelectedInvoiceNumbers";
        /// <summary>
        /// Separator between invoice numbers in the posted SelectedInvoices field, for example
        /// "1001~1002". Empty entries are dropped when the field is split.
        /// </summary>
        const string _Delimiter = "~";
        // --------------------------------------------------------------------


        /// <summary>
        /// Constructor for the .aspx page.
        /// </summary>
        public payment() 
        {
            // Resolved once per page instance, so a new instance is taken from the container on
            // every request.
            _Payments = ObjectFactory.GetInstance<IPayments>();
        }


        // --------------------------------------------------------------------
        /// <summary>
        /// Every page of WebApp has a Page_Load event which is triggered when 
        /// the page loads in the browser. This fires every time you click a 
        /// link or a button regardless if the postback will reload the page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // skip all this stuff below if this is a button click on this page
            if (Page.IsPostBack) return;

            // Get the invoice number from the query string parameter
            // --------------------------------------------------------------------
            var invoiceNumber = Uri.UnescapeDataString((Request.QueryString["invoice"]).ToStringOrDefault());

            // If it is set, make sure user owns the invoice
            _TestCustomerCanViewInvoice(invoiceNumber);

            // The single invoice from the query string takes priority. Posted selections are only
            // tried when there is no usable invoice parameter.
            if (_TrySetupSingleInvoice(invoiceNumber)) return;
            if (_SetupMultipleInvoices()) return;

            // Passing false lets the current request finish instead of aborting the thread.
            Response.Redirect("~/Invoices/default.aspx", false);
        }    


        void _TestCustomerCanViewInvoice(string invoiceNumber)
        {
            // With no invoice number there is nothing to check, so this passes silently and
            // ownership is not tested.
            if (string.IsNullOrEmpty(invoiceNumber)) return;

            int parsedInvoiceNumber;
            // A number that does not parse is checked as invoice 0 instead of being rejected here,
            // so the outcome depends on what the authorizer does with 0.
            var invoiceInt = int.TryParse(invoiceNumber, out parsedInvoiceNumber)
                ? parsedInvoiceNumber
                : 0;

            var service = ObjectFactory.GetInstance<ICustomerDataAuthorizer>();
            // Employees skip the ownership check entirely.
            if (AppUser.Is_Employee || service.CanViewInvoice(AppUser.Account_ID, invoiceInt)) return;

            AppErrors.TryWriteErrorMessageForUser($"You are not authorized to view Invoice #{invoiceNumber}.");
            // The user-facing message is written before the throw, because the throw ends normal
            // page handling.
            throw new LansaLorException("Customer is not authorized to view the requested Invoice Number.")
                .AddData("invoiceNumber", invoiceNumber);
        }


        /// <summary>
        /// Checks which invoices were selected, then sets up the page to pay them.
        /// </summary>
        bool _SetupMultipleInvoices()
        {
            // Any exception, including an authorization failure from a selected invoice, makes
            // this return false, and Page_Load then redirects to the invoice list.
            try {
                var invoiceNumberArray = _GetSelectedInvoicesFromForm();
                if (invoiceNumberArray == null) return false;

                // Make sure user owns every selected invoice
                foreach (var invoiceNumber in invoiceNumberArray) {
                    // Every invoice is checked before anything is bound, so one invoice the user
                    // does not own fails the whole selection.
                    _TestCustomerCanViewInvoice(invoiceNumber);
                }

                // This creates invoiceItems from just the list of invoice numbers.
                var invoiceItemsArray = invoiceNumberArray
                    .Select(invoiceNumber => new InvoiceItem(Invoices.FetchInvoice(invoiceNumber)))
                    .ToArray();

                // Now do basically the same thing as in _TrySetupSingleInvoice
                _BindInvoicesGrid(invoiceItemsArray);
                // Total due is the sum of the net due on each invoice. For example, 40.00 + 60.50
                // gives 100.50.
                _SetPayAmount(_GetNetDueAmount(invoiceItemsArray));

                //viewing the payment amount for multiple invoices should be read only for now. The process may be adjusted in the future.
                txtPayAmount.ReadOnly = true;

                // Load list of available payment methods: credit cards and bank accounts.
                _LoadPaymentMethods();

                // During the postback there is no form data available
                Session[_InvoiceItemsSessionKey] = invoiceItemsArray;

                // Reaching here means the grid, the amount, the payment methods and the session
                // are all set up.
                return true;
            }
            catch (Exception) {
                // The exception is swallowed, so the user sees a redirect rather than an error.
                return false;
            }
        }


        /// <summary>
        /// Helper method to determine how much money is owed for all the invoices combined
        /// </summary>
        static decimal _GetNetDueAmount(IEnumerable<InvoiceItem> invoiceItems)
        {
            // An empty sequence sums to 0.
            return invoiceItems.Sum(item => item.GetNetDueDecimal());
        }


        /// <summary>
        /// Helper method to get the invoice items stored in session memory.
        /// You need all the amounts and all the invoice numbers.
        /// </summary>
        decimal _GetNetDueFromSession()
        {
            // A missing or wrong-typed session value becomes null and yields 0. Downstream checks
            // treat 0 as "no invoice total known".
            var invoiceItems = Session[_InvoiceItemsSessionKey] as InvoiceItem[];
            // Returns 0 both when nothing is stored and when the invoices really total 0.
            return invoiceItems != null ? _GetNetDueAmount(invoiceItems) : decimal.Zero;
        }


        /// <summary>
        /// Helper method to extract selected invoice numbers from form.
        /// </summary>
        string[] _GetSelectedInvoicesFromForm()
        {
            // When checkbox is clicked, postback returns a few keys
            // but only one in this scenario. This grabs the value if it exists.
            if (Request.Form.AllKeys.Length == 0) return null;
            // Tries the exact master-page control key first. If it is absent, the last posted key
            // is used when it ends in "SelectedInvoices".
            const string partialKey = "ctl00$cphContent$SelectedInvoices";
            var invoiceNumberFormKey = Request.Form.AllKeys.Contains(partialKey)
                ? partialKey
                : Request.Form.AllKeys[Request.Form.AllKeys.Length - 1].EndsWith("SelectedInvoices")
                    ? Request.Form.AllKeys[Request.Form.AllKeys.Length - 1]
                    : null;

            // If neither key matches, there is no selection and this returns null.
            if (string.IsNullOrEmpty(invoiceNumberFormKey)) return null;

            // Whitespace-only values are treated as no selection.
            var rawValue = Request.Form[invoiceNumberFormKey].ToStringOrDefault(string.Empty).Trim();
            // Splitting "1001~~1002" gives ["1001","1002"] because empty entries are removed.
            return string.IsNullOrEmpty(rawValue) ? null : rawValue.Split(new[] { _Delimiter }, StringSplitOptions.RemoveEmptyEntries);
        }
        // --------------------------------------------------------------------


        // --------------------------------------------------------------------
        /// <summary>
        /// Fetches data for a single invoice.
        /// </summary>
        bool _TrySetupSingleInvoice(string invoiceNumber)
        {
            // Only LansaLorException is caught below. Any other exception propagates out of
            // Page_Load.
            try {
                // An empty number hands control to the multiple-invoice path.
                if (string.IsNullOrEmpty(invoiceNumber)) return false;

                // This is the only difference in _SetupMultipleInvoices versus the SetupSingleInvoice:
                var invoice = Invoices.FetchInvoice(Uri.UnescapeDataString(invoiceNumber));
                // An invoice that is not found also falls through to the multiple-invoice path.
                if (invoice == null) return false;

                var invoiceItem = new InvoiceItem(invoice);
                // The grid takes an array even for a single invoice, so both paths share one
                // binder.
                _BindInvoicesGrid(new[] { invoiceItem });

                // Now set up the page the same way as in _SetupMultipleInvoices
                _SetPayAmount(invoiceItem.GetNetDueDecimal());

                // Load list of available payment methods
                _LoadPaymentMethods();

                // During the postback there is no form data available
                Session[_InvoiceItemsSessionKey] = new[] { invoiceItem };

                // Unlike the multiple-invoice path, the amount box stays editable here.
                return true;
            }
            catch (LansaLorException) {
                // invalid invoice number, return false
                return false;
            }
        }
        // --------------------------------------------------------------------


        // --------------------------------------------------------------------
        /// <summary>
        /// Binds the invoice data to the RadGrid for displaying the invoice
        /// number(s), description, and amount to pay.
        /// </summary>
        /// <param name="items">List of invoices to pay.</param>
        private void _BindInvoicesGrid(IEnumerable<InvoiceItem> items)
        {
            // The skin comes straight from AppSettings each time the grid is bound.
            InvoicesToPayGrid.Skin = ConfigurationManager.AppSettings["Skin"];
            InvoicesToPayGrid.DataSource = items;
            // DataBind must follow the DataSource assignment, or the grid renders nothing.
            InvoicesToPayGrid.DataBind();
        }


        /// <summary>
        /// Sets the amount in the "amount to pay" field. Also sets the warning labels for maximum payment amounts
        /// </summary>
        /// <param name="amount">Amount to pay.</param>
        void _SetPayAmount(decimal amount)
        {
            // N2 uses group separators, for example 1,234.50. CheckErrors parses this text back
            // with decimal.TryParse.
            txtPayAmount.Text = $"{amount:N2}";

            // Set Max Payments.
            var maxPaymentBank = _GetDecimalSettingValue("MaxPaymentBank");
            // A limit of 0 or less means no limit, so no label text is shown for it.
            lblMaxAmount.Text = (maxPaymentBank > decimal.Zero)
                ? $"Maximum Bank Payment: {maxPaymentBank:c}<br />"
                : string.Empty;

            var maxPaymentCreditCard = _GetDecimalSettingValue("MaxPaymentCreditCard");
            if (maxPaymentCreditCard > decimal.Zero) {
                // The text is appended so both limits can show. The bank line ends with <br /> to
                // separate them.
                lblMaxAmount.Text += $"Maximum Credit Card Payment: {maxPaymentCreditCard:c}";
            }
        }
        // --------------------------------------------------------------------


        // --------------------------------------------------------------------
        /// <summary>
        /// Load Payment Method lists.  This is called only when the page is loaded.
        /// </summary>
        void _LoadPaymentMethods()
        {
            // Fetch credit cards.
            var dt = _Payments.FetchAccounts("CustomerCreditCards", AppUser.Customer_Number, "", "", false);
            // An empty table shows the "No Credit Cards on File" placeholder.
            if (dt.Rows.Count > 0) {
                int expired = 0, validCards = 0;
                DateTime now = DateTime.Now;
                // Builds a comparable year-month value, for example March 2025 gives 202503.
                int nowValue = (now.Year * 100) + now.Month;
                foreach (DataRow dr in dt.Rows) {
                    // Expiration_Year is a two-digit year with 2000 added, so 27 becomes 2027. A
                    // card still counts as valid during its expiry month. int.Parse throws if
                    // either column is not numeric.
                    if (((int.Parse(dr["Expiration_Year"].ToString()) + 2000) * 100) + int.Parse(dr["Expiration_Month"].ToString()) >= nowValue) {
                        // The value is "C" plus Card_Id. _GetMakePay splits off the first
                        // character as the payment type. Masking X's are stripped from the card
                        // number shown.
                        lbCreditCard.Items.Add(new ListItem(dr["Card_Description"] + " - " + dr["Card_Number"].ToString().Replace("X", ""), "C" + dr["Card_Id"]));
                        ++validCards;
                    }
                    else {
                        // Expired cards are counted for the warning but are not listed.
                        ++expired;
                    }
                }

                // Warning on expired cards
                if (expired > 0) {
                    // The text goes into InnerHtml, so its markup is rendered.
                    lblExpiredCreditCardsMsg.InnerHtml = $"Warning: There are {expired} expired card(s) which may not be charged. They have been removed from the credit card list.<br/>If all cards are expired, you can add one by clicking the &quot;Add Credit Card&quot; link.";
                }

                // Add cards to list
                if (validCards > 0) {
                    // The first valid card is preselected. This makes _GetMakePay use the card
                    // when no bank account is selected.
                    lbCreditCard.SelectedIndex = 0;
                }
                else {
                    // This placeholder has no "C" prefix in its value. The list is disabled so it
                    // cannot be submitted.
                    lbCreditCard.Items.Add(new ListItem("No Credit Cards on File"));
                    lbCreditCard.Enabled = false;
                }
            }
            else {
                // Same placeholder and disabling as above, for when there are no card rows at all.
                lbCreditCard.Items.Add(new ListItem("No Credit Cards on File"));
                lbCreditCard.Enabled = false;
            }

            // Fetch bank accounts
            var dtBA = _Payments.FetchAccounts("CustomerBanks", AppUser.Customer_Number, "", "", false);
            // Bank accounts are not preselected. A card stays the default method unless the user
            // picks a bank.
            if (dtBA.Rows.Count > 0) {
                foreach (DataRow dr in dtBA.Rows) {
                    // The value is "B" plus Bank_Id. The text "Description - LastFour" is split on
                    // " - " to get the AccountNumber.
                    lbBankAccount.Items.Add(new ListItem(dr["Bank_Description"] + " - " + dr["Last_Four"], "B" + dr["Bank_Id"]));
                }
            }
            else {
                // This disabled placeholder is used when the customer has no bank accounts.
                lbBankAccount.Items.Add(new ListItem("No Bank Accounts on File"));
                lbBankAccount.Enabled = false;
            }
        }
        // --------------------------------------------------------------------

        // --------------------------------------------------------------------
        /// <summary>
        /// Button event handler for the "Cancel" button.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Returns to the invoice list without aborting the request thread.
            Response.Redirect("~/Invoices/default.aspx", false);
        }


        /// <summary>
        /// Button event handler for the "Submit" button.  
        /// Shows the Confirm Panel.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // Clearing first keeps errors from earlier clicks from building up.
            lblSubmitErrorMsg.InnerHtml = "";  // First clear the error message.

            // Check for errors before showing Confirm Panel
            var errors = CheckErrors();
            if (errors.Count > 0) {
                // Each error becomes its own paragraph in InnerHtml.
                foreach (var s in errors) lblSubmitErrorMsg.InnerHtml += "<p>" + s + "</p>";
                // The pay panel stays visible so the user can correct the input.
                return;
            }

            // --------------------------------------------------------------------
            // Build the payment from the selected account and amount
            decimal.TryParse(txtPayAmount.Text, out var pay);
            // Validation has already passed, so pay is a positive amount here.
            var makePayment = _GetMakePay(pay);

            // Bring Payment to next step
            Session[_MakePaymentSessionKey] = makePayment;

            // This swaps to the confirm step. Nothing is charged until btnConfirmSubmit.
            pnlConfirm.Visible = true;
            pnlPay.Visible = false;

            // PaymentType is the first character of the selected list value: "B" for a bank
            // account, otherwise a card.
            if (makePayment.PaymentType == "B") {
                var thebank = ObjectFactory.GetInstance<ICustomerBank>();

                // AccountID is the list value without its prefix. int.Parse throws if it is not
                // numeric.
                thebank.Load(int.Parse(makePayment.AccountID));
                lblConfirmPayment.Text = thebank.Bank_Name;
                // Any value other than "C" is shown as Savings.
                lblConfirmPayment.Text += (thebank.Checking_or_Savings == "C" ? "(Checking)" : "(Savings)");
                lblConfirmMessage.Text = $"Press Confirm below to submit your payment of <span class=\"confirm-amount\">{makePayment.Amount:c}</span>. Please note electronic payments may take up to 4 business days to post to your account. Thank you for your payment.";
            }
            else {
                var creditCard = ObjectFactory.GetInstance<ICreditCard>();
                creditCard.Load(int.Parse(makePayment.AccountID));
                lblConfirmPayment.Text = creditCard.CardTypeCode;
                lblConfirmMessage.Text = $"Press Confirm below to submit your payment of <span class=\"confirm-amount\">{makePayment.Amount:c}</span>. Please note electronic credit card payments may take up to 1 business day to post to your account. Thank you for your payment.";
            }

            // Shows the part of the list text after " - ", which is the last four digits or the
            // card number.
            lblConfirmAccount.Text = makePayment.AccountNumber;
            lblConfirmAmount.Text = $"{makePayment.Amount:c}";

            // Lists the invoice numbers from the session, comma separated.
            _SetConfirmInvoiceLabel();
        }


        /// <summary>
        /// Leaves the label unchanged when the session holds no invoices.
        /// </summary>
        void _SetConfirmInvoiceLabel()
        {
            var invoiceItems = Session[_InvoiceItemsSessionKey] as InvoiceItem[];
            if (invoiceItems == null) return;

            var invoiceNumbers = invoiceItems.Select(i => i.Invoice_Number);
            lblConfirmInvoice.Text = invoiceNumbers.ToStringList(", ", includeSpaceInDelimiter: true);
        }


        /// <summary>
        /// Helper function to aggregate makePayment object
        /// </summary>
        makePay _GetMakePay(decimal amount)
        {
            // A bank account wins when both lists have a selection, because the card list is only
            // read otherwise.
            var makePayment = new makePay();
            if (lbBankAccount.SelectedIndex > -1) {
                // Strips the "B" or "C" prefix, for example "B42" gives "42".
                makePayment.AccountID = lbBankAccount.SelectedValue.Substring(1);
                // Remove(1) keeps only the first character, for example "B42" gives "B".
                makePayment.PaymentType = lbBankAccount.SelectedValue.Remove(1);
                // If " - " is missing, IndexOf returns -1, and adding 3 starts the substring at
                // index 2.
                makePayment.AccountNumber = lbBankAccount.SelectedItem.ToString().Substring(lbBankAccount.SelectedItem.ToString().IndexOf(" - ") + 3);
            }
            else {
                makePayment.AccountID = lbCreditCard.SelectedValue.Substring(1);
                makePayment.PaymentType = lbCreditCard.SelectedValue.Remove(1);
                makePayment.AccountNumber = lbCreditCard.SelectedItem.ToString().Substring(lbCreditCard.SelectedItem.ToString().IndexOf(" - ") + 3);
            }

            makePayment.Amount = amount;
            return makePayment;
        }


        /// <summary>
        /// Performs the charge, using the payment and invoices stored by btnSubmit and the setup
        /// methods.
        /// </summary>
        protected void btnConfirmSubmit_Click(object sender, EventArgs e)
        {
            // Get Payment Object
            var makePayment = (makePay)Session[_MakePaymentSessionKey];

            // Retrieve the Invoices to see if they are mutliple invoices
            var invoiceItems = Session[_InvoiceItemsSessionKey] as InvoiceItem[];

            // There needs to be _some_ cooresponding invoice objects to the payment
            if (invoiceItems == null) return;

            // Resolves the concrete Payments type, not the IPayments field, to make the charge.
            var thePayment = ObjectFactory.GetInstance<Payments>();

            // Determine whether to make payment via bank or credit card
            var acctID = int.Parse(makePayment.AccountID);
            // The payment type from the session picks the bank or card route. The amount has
            // already been checked against the invoice total.
            PaymentResult result;
            try {
                result = makePayment.PaymentType == "B"
                    ? thePayment.MakePaymentBank(acctID, invoiceItems, makePayment.Amount, false, AppUser)
                    : thePayment.MakePaymentCard(acctID, invoiceItems, makePayment.Amount, false, AppUser);
            }
            catch (InvalidOperationException ex) {
                // PaymentClient refuses every payment while the EFT licence is off: the user is told so.
                _SetConfirmError(ex.Message);
                return;
            }
            catch (PaymentProcessing.Processors.Exceptions.QualelixEftException) {
                // A declined payment has no response code, so the failure branch below tells the user.
                result = new PaymentResult();
            }

            // Succeeded
            if (result.Success) {
                // On success only Confirm is hidden and Cancel is relabelled, so the user can
                // leave but not pay again.
                Session.Remove(_MakePaymentSessionKey);
                Session.Remove(_InvoiceItemsSessionKey);
                _SetConfirmSuccess(result.GetResultMessage());
            }
            // Failed
            else {
                // On failure only Go Back is left, so the user cannot retry from this panel.
                _SetConfirmError(result.GetResultMessage());
            }
        }


        /// <summary>
        /// Replaces the confirmation prompt with the result message.
        /// </summary>
        void _SetConfirmSuccess(string message)
        {
            lblConfirmMessage.Text = message;
            btnConfirmCancel.Text = "View Invoices";
            btnConfirmSubmit.Visible = false;
        }


        /// <summary>
        /// Hides every confirm action except Go Back.
        /// </summary>
        void _SetConfirmError(string message)
        {
            lblConfirmErrorMsg.Text = message;
            lblConfirmMessage.Visible = false;
            btnConfirmSubmit.Visible = false;
            btnConfirmCancel.Visible = false;
            btnConfirmGoBack.Visible = true;
        }


        /// <summary>
        /// Reloading the URL starts over with a non-postback load, so the page and session are set
        /// up again.
        /// </summary>
        protected void btnConfirmGoBack_Click(object sender, EventArgs e)
        {
            // The current request finishes because false is passed.
            Response.Redirect(Request.Url.ToString(), false);
        }


        /// <summary>
        /// Accumulates the input errors on the payment form.
        /// </summary>
        /// <returns>The list of errors.</returns>
        List<string> CheckErrors()
        {
            // All errors are gathered, so the user sees every problem at once.
            var result = new List<string>();

            // Check for empty payment Method
            if (lbBankAccount.SelectedIndex < 0 && lbCreditCard.SelectedIndex < 0) result.Add("Please Select a Payment Method. ");

            // Check for empty payment Amount
            if (string.IsNullOrEmpty(txtPayAmount.Text)) result.Add("Please Enter an Amount. ");

            // Check for payment amount greater then 0
            if (!decimal.TryParse(txtPayAmount.Text, out var amount) || amount <= 0.0M)
                result.Add("Amount Must be Greater Then 0.");

            // Check for payment greater than max payment
            var maxPaymentError = _TestMaxPaymentLimit(amount);
            // This still runs when the amount did not parse, with amount as 0, so it can add a
            // second message.
            if (!string.IsNullOrEmpty(maxPaymentError)) result.Add(maxPaymentError);

            // An empty list lets the submit go ahead.
            return result;
        }
        // --------------------------------------------------------------------


        // --------------------------------------------------------------------
        /// <summary>
        /// Error checking to make sure amount is not too big.
        /// This key is available on invoice listing page when you select 
        /// one or multiple invoices to pay.
        /// </summary>
        /// <param name="actualAmount">the amount entered in the form text.</param>
        /// <returns>an empty string which requires no user to show warning OR a string
        /// with an error message for the user to see.</returns>
        string _TestMaxPaymentLimit(decimal actualAmount)
        {
            // check against total of invoices from Session
            var totalDueFromSession = _GetNetDueFromSession();
            // This applies only when a session total is known and positive.
            if (totalDueFromSession > decimal.Zero && actualAmount > totalDueFromSession) {
                // Overpaying is reported before the exact-match check.
                return $"Payments for this invoice may not exceed {totalDueFromSession:c}.";
            }

            // check for exact amount
            if (totalDueFromSession > decimal.Zero && $"{actualAmount:#0.0000}" != $"{totalDueFromSession:#0.0000}") {
                // Since the amount must match, partial payments are rejected whenever an invoice
                // total exists.
                return $"Payment amount must match invoice amount: {totalDueFromSession:c}.";
            }

            // bank max
            if (lbBankAccount.SelectedIndex >= 0) {
                // A limit of 0 or less disables this check.
                var maxPaymentBank = _GetDecimalSettingValue("MaxPaymentBank");
                if (maxPaymentBank > decimal.Zero && actualAmount > maxPaymentBank) {
                    // Only a selected bank account is checked against the bank limit.
                    return $"Bank payments may not exceed {maxPaymentBank:c}.";
                }
            }

            // credit card max
            if (lbBankAccount.SelectedIndex < 0 && lbCreditCard.SelectedIndex >= 0) {
                // The card list is usually preselected, so this check runs in most cases.
                var maxPaymentCreditCard = _GetDecimalSettingValue("MaxPaymentCreditCard");
                if (maxPaymentCreditCard > decimal.Zero && actualAmount > maxPaymentCreditCard) {
                    return $"Credit card payments may not exceed {maxPaymentCreditCard:c}.";
                }
            }

            // An empty string tells CheckErrors there is no error.
            return string.Empty;
        }
        // --------------------------------------------------------------------


        // --------------------------------------------------------------------
        // Many other pages have their own methods for fetching this.
        // Rewriting them to use this helper method would eliminate a lot
        // of duplication of code.
        /// <summary>
        /// Gets a string from AppSettings. Parses the result to decimal.
        /// </summary>
        /// <param name="key">Key to get the value for in AppSettings</param>
        /// <param name="defaultValue">Value to use if the result is empty (defaults to '0')</param>
        /// <returns>Value from AppSettings</returns>
        public decimal _GetDecimalSettingValue(string key, string defaultValue = "0")
        {
            // decimal.Parse throws on a setting value that is not numeric. The default "0" means
            // no limit.
            return decimal.Parse(ObjectFactory.GetInstance<IAppSettings>().GetString(key, defaultValue));
        }
    }


    // --------------------------------------------------------------------------
    public class makePay
    {
        /// <summary>
        /// "B" for a bank account, "C" for a card, taken from the list-value prefix.
        /// </summary>
        public string PaymentType { get; set; }
        /// <summary>
        /// Numeric id as a string, parsed with int.Parse before each use.
        /// </summary>
        public string AccountID { get; set; }
        public decimal Amount { get; set; }
        public string AccountNumber { get; set; }
    }
    // --------------------------------------------------------------------
}
