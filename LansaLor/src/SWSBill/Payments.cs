using Authentication;
using Newtonsoft.Json;
using LansaLor.QualelixEFT;
using LansaLor.SWSCore;
using StructureMap;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using MelneRex.Data;

namespace LansaLor.SWSBill
{
    /// <summary>
    /// Summary description for Payments
    /// </summary>
    public class Payments : IPayments
    {
        private readonly IAchTransaction _AchTransaction;
        private bool _usingNewEFTAPI = false;
        private readonly PaymentProcessing.PaymentClient _paymentClient;

        public Payments(IAchTransaction achTransaction)
        {
            _AchTransaction = achTransaction;

            // The PaymentProcessor setting is checked only when the company uses the new EFT API.
            // Otherwise any value, or none, is accepted.
            _usingNewEFTAPI = LansaLor.QualelixEFT.QualelixEFTCommon.CheckCompanyUsingNewEFTAPI();
            if (_usingNewEFTAPI)
            {
                var _processor = string.Empty;
                // The value is upper-cased before the comparison, so "forte" and "Forte" both
                // pass. A missing setting becomes an empty string and is rejected below, which
                // makes construction fail.
                if (ConfigurationManager.AppSettings["PaymentProcessor"] != null)
                    _processor = ConfigurationManager.AppSettings["PaymentProcessor"].ToUpper();

                if (_processor != "FORTE" &&
                    _processor != "INTEGRAPAY")
                {
                    throw new Exception(string.Format("Unknown value for setting {0} found in web.config!", "PaymentProcessor"));
                }
            }

            // The payment client is created whichever EFT API is in use, and both MakePayment
            // methods depend on it.
            _paymentClient = new PaymentProcessing.PaymentClient(Database.GetConnStrMain());
        }

        /// <summary>
        /// Returns filled datatable comprised of rows from relevant customer-view fetched from the database.
        /// </summary>
        /// <param name="viewName">The view to get data from.</param>
        /// <param name="customerNumber">The customer number.</param>
        /// <param name="orderBy">Determines the sorting of the dataset.  If left empty string or null, the dataset will be sorted by whatever the instance view's default sorting is.</param>
        /// <param name="filter">Conditionals to filter this dataset's results by.</param>
        /// <returns>System.Data.DataTable</returns>
        public DataTable FetchAccounts(
          string viewName,
          string customerNumber = "",
          string orderBy = "",
          string filter = "",
          bool showDisableType = false)
        {
            return Database.GetDataTable(GetSql(viewName, customerNumber, orderBy, filter, showDisableType));

        }

        /// <summary>
        /// Gets the card types.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetCardTypes()
        {
            var ret = new ArrayList();
            SqlConnection Connection = Database.GetConnMain();
            Connection.ExecuteCommandWhileOpen(CommandType.Text, null, (cmd) => {
                // A card type is returned only if it is active and its Description matches the
                // Payment_Method_Code of a web-enabled payment method.
                cmd.CommandText = @"Select C.Card_Code, C.Description FROM AR_Setup_CC C Inner join AR_Payment_Method P on P.Payment_Method_Code = C.Description WHERE C.Inactive <> 'Y' and P.Web_Enabled = 'Y' ORDER BY Card_ID";
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Each entry is a two-element string array of code and description, in
                        // Card_ID order.
                        ret.Add(new string[] { rd[0].ToString(), rd[1].ToString() });
                    }
                }
            });
            return ret;
        }

        /// <summary>
        /// Add Credit Card information to the database
        /// </summary>
        /// <param name="traceCode">Trace Code sent with the web transaction</param>
        /// <param name="cardNumber">Unencripted card number to be saved</param>
        /// <param name="cardType">Card type/description to be saved</param>
        /// <param name="accountName">Account Name or Owner Name for the credit card</param>
        /// <param name="expMonth">Expiration month.  Passed in as MM</param>
        /// <param name="expYear">Expiration Year.  Passed in as YYYY</param>
        /// <param name="billAdress">Billing address for payment information</param>
        /// <param name="billPostal">Billing Postal Code</param>
        /// <param name="autoUse">True if for auto pay.  False if not specified</param>
        /// <param name="customerNumber">Customer number if known</param>
        /// <param name="userTrace">Trace code for checking</param>
        /// <param name="usercode">Usercode for tracking usage. Passed into database</param>
        /// <param name="customerId">Customer id if known. -1 if unknown</param>
        /// <returns></returns>
        public string AddCreditCard(string traceCode, string cardNumber, string cardType, string accountName, string expMonth,
                                    string expYear, string billAdress, string billPostal, bool autoUse, string customerNumber, string userTrace, string usercode, int customerId)
        {
            var cObj = ObjectFactory.GetInstance<ICreditCard>();

            // The trace code must match before anything is stored. On a mismatch no card is added,
            // and callers receive a message string instead of "Correct".
            if (traceCode != userTrace)
            {
                return "Invalid Web Transaction.";
            }
            else
            {
                cObj.AccountName = accountName;
                cObj.BillingAddress = billAdress;
                cObj.BillingPostalCode = billPostal;
                cObj.CardNumber = cardNumber;
                cObj.CardTypeCode = cardType;
                cObj.CustomerNumber = customerNumber;
                cObj.ExpirationMonth = expMonth;
                cObj.ExpirationYear = expYear;
                cObj.UseForAutoPay = autoUse;
                // The card is saved with the given usercode and customerId. Per the parameter
                // notes, customerId is -1 when the customer is not known.
                cObj.Add(usercode, customerId);

                return "Correct";
            }
        }

        /// <summary>
        /// Gets the sql.
        /// </summary>
        /// <param name="viewName">Name of the view.</param>
        /// <param name="customerNumber">The customer number.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        private static string GetSql(
          string viewName,
          string customerNumber = "",
          string orderBy = "",
          string filter = "",
          bool   showDisableType = false)
        {
            var sqlString = "";
            var sqlFields = "";
            var sqlTables = "";
            var sqlWhere = "";
            switch (viewName)
            {
                case "ActiveCardTypes":
                    sqlFields = " Card_Code, Description AS Card_Description";
                    sqlTables = " AR_Setup_CC";
                    // Card_ID is the default sort only when the caller gives no orderBy of its
                    // own.
                    if (string.IsNullOrEmpty(orderBy))
                        orderBy = " Card_ID";
                    break;

                case "CustomerCreditCards":
                    sqlFields = " cu.Customer_Number, cc.Customer_CC_Id AS Card_Id, ";
                    if (showDisableType)
                    {
                        // With showDisableType, cards whose payment method is not web-enabled stay
                        // in the result with " - Disabled" appended to Card_Type. Without it, they
                        // are removed by the Web_Enabled condition added below.
                        sqlFields = sqlFields + "case when AR_Payment_Method.Web_Enabled != 'Y' then cc.Card_Type + ' - Disabled' else cc.Card_Type end as Card_Type,";
                    }
                    else
                    {
                        sqlFields = sqlFields + "cc.Card_Type,";
                    }
                    // Cards are shown masked, with one X for every digit except the last four,
                    // e.g. a 16-digit number shows as 12 X's followed by Last_Four_Digits. If
                    // Card_Number is null or shorter than four characters, REPLICATE yields NULL
                    // and ISNULL falls back to a fixed 12 X's.
                    sqlFields = sqlFields + " ISNULL(REPLICATE('X', LEN(cc.Card_Number) - 4),'XXXXXXXXXXXX')   + cc.Last_Four_Digits AS Card_Number,cc.Last_Four_Digits AS Last_Four, cc.Expiration_Month, cc.Expiration_Year, cc.UsedForAutoProcess,   AR_Setup_CC.Description AS Card_Description, AR_Payment_Method.Payment_Method_Code AS Payment_Method_Code,   AR_Payment_Method.Description AS Payment_Method_Description, cc.Account_Name AS Account_Name,  cc.Customer_Address AS Customer_Address, cc.Customer_PostalCode AS Customer_PostalCode";
                    sqlTables = " AR_Customer_CC cc INNER JOIN  AR_Customer cu ON cc.Customer_Id = cu.Customer_Id INNER JOIN  AR_Setup_CC ON cc.Card_Type = AR_Setup_CC.Card_Code INNER JOIN  AR_Payment_Method ON cc.Payment_Method_Id = AR_Payment_Method.Payment_Method_Id";
                    // Single quotes in the customer number are doubled so the value stays inside
                    // the SQL string literal, e.g. O'Neil becomes O''Neil. A null customer number
                    // is treated as an empty string.
                    sqlWhere = "(cu.customer_number = '" + (customerNumber ?? string.Empty).Replace("'", "''") + "')";
                    if (!showDisableType)
                        sqlWhere = sqlWhere + " and AR_Payment_Method.Web_Enabled = 'Y'";

                    break;

                case "CustomerBanks":
                    // Unlike the card query, this masking has no ISNULL fallback, so a null
                    // Account_Number column gives a null masked Account_Number.
                    sqlFields = " cb.Customer_Bank_Id AS Bank_Id, cu.Customer_Number, REPLICATE('X', LEN(cb.Account_Number) - 4) + cb.Last_Four_Digits AS Account_Number,  cb.UsedForAutoProcess,cb.Last_Four_Digits AS Last_Four, pm.Payment_Method_Code AS Payment_Method_Code,   pm.Description AS Payment_Method_Description, cb.Checking_Or_Savings, cb.Bank_Account_Name AS Account_Name, b.Code AS Bank_Code,   b.Description AS Bank_Description, b.Routing_Number ";
                    sqlTables = " AR_Customer_Bank cb INNER JOIN  AR_Bank b ON cb.Bank_Id = b.Bank_Id INNER JOIN  AR_Payment_Method pm ON cb.Payment_Method_Id = pm.Payment_Method_Id INNER JOIN  AR_Customer cu ON cb.Customer_Id = cu.Customer_Id";
                    sqlWhere = " (cu.customer_number = '" + (customerNumber ?? string.Empty).Replace("'", "''") + "') AND (cb.Scanned = 'N')";                    
                    if (!showDisableType)
                        sqlWhere = sqlWhere + " and pm.Web_Enabled = 'Y'";

                    break;
            }

            // Add additional conditions to the query.
            if (!string.IsNullOrEmpty(filter))
                sqlWhere = sqlWhere + " AND " + filter;
            // The WHERE keyword is added only when some condition exists, so a view with no
            // customer condition and no filter gets a plain SELECT.
            if (!string.IsNullOrEmpty(sqlWhere))
                sqlWhere = " WHERE " + sqlWhere;

            // Generate resulting SQL.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sqlString = "SELECT " + sqlFields + "  FROM " + sqlTables + sqlWhere + " ORDER BY " + orderBy;
            }
            else
            {
                sqlString = "SELECT " + sqlFields + "  FROM " + sqlTables + sqlWhere;
            }

            return sqlString;
        }

        /// <summary>
        /// Make a payment using a stored credit card
        /// </summary>
        /// <param name="cardId">The credit ID.</param>
        /// <param name="invoiceItems">The invoice items.</param>
        /// <param name="totalAmount">The total amount.</param>
        /// <param name="autoProcess">if set to <c>true</c> [automatic process].</param>
        /// <param name="u">The u.</param>
        /// <returns></returns>
        public PaymentResult MakePaymentCard(int cardId, InvoiceItem[] invoiceItems, decimal totalAmount, bool autoProcess, IAppUser u)
        {
            var pResult = new PaymentResult();
            // The response code stays empty when no stored card is found for cardId. In that case
            // no payment is attempted.
            pResult.ActualResponseCode = "";
            PaymentProcessing.Models.Payments.CreditCardInfo cardPayment = _paymentClient.GetCreditCardInfo(cardId);
            if (cardPayment != null)
            {
                var payResult = _paymentClient.MakePayment(cardPayment, invoiceItems);
                pResult.ActualResponseCode = payResult.Response.Code;
            }
            return pResult;

        }


        /// <summary>
        /// Make a payment using a stored bank account
        /// </summary>
        /// <param name="bankId">The bank account ID.</param>
        /// <param name="invoiceItems">The invoice items.</param>
        /// <param name="totalAmount">The total amount.</param>
        /// <param name="autoProcess">if set to <c>true</c> [automatic process].</param>
        /// <param name="u">The u.</param>
        /// <returns></returns>
        public PaymentResult MakePaymentBank(int bankId, InvoiceItem[] invoiceItems, decimal totalAmount, bool autoProcess, IAppUser u)
        {
            var pResult = new PaymentResult();
            // The response code stays empty when no stored bank account is found for bankId. In
            // that case no payment is attempted.
            pResult.ActualResponseCode = "";
            PaymentProcessing.Models.Payments.BankPaymentInfo cardPayment = _paymentClient.GetBankPaymentInfo(bankId);
            if (cardPayment != null)
            {
                var payResult = _paymentClient.MakePayment(cardPayment, invoiceItems);
                pResult.ActualResponseCode = payResult.Response.Code;
            }
            return pResult;
        }


        public static void PaymentsAndCredits(
          string invoiceId = "",
          Action<IDataReader> doWithMeWhatYouWill = null)
        {
            // The callback is checked before a connection is opened, so a null action costs no
            // database work.
            if (doWithMeWhatYouWill == null)
                throw new ArgumentNullException("doWithMeWhatYouWill", "FetchView requires a non-null action to execute.");
            SqlConnection conn = Database.GetConnMain();
            conn.ExecuteCommandWhileOpen(CommandType.StoredProcedure, new [] { Database.SetParam("Invoice_ID", invoiceId, ParameterDirection.Input) }, (cmd) => {

                cmd.CommandText = "Invoice_Payments_Get";
                // CloseConnection closes the connection once the reader is disposed. The reader is
                // valid only inside the callback, so the callback must not keep it.
                using (var rd = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    doWithMeWhatYouWill(rd);
                }
            });
        }

        private void WriteCollectionEvent(string custNum, string amount)
        {
            int id = 0;
            try
            {
                AppPrincipal user = ObjectFactory.GetInstance<IPrincipalSource>().CurrentAppUser;
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "Collection_Event_ADD";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = Database.GetConnMain();

                    cmd.Parameters.Add(Database.SetParam("customer_number", custNum, ParameterDirection.Input));
                    cmd.Parameters.Add(Database.SetParam("collection_status_code", string.Empty, ParameterDirection.Input));
                    cmd.Parameters.Add(Database.SetParam("collection_activity_code", "Posted Payment", ParameterDirection.Input));
                    cmd.Parameters.Add(Database.SetParam("collection_activity_id", 16, ParameterDirection.Input));
                    // The posting date is the server's local time at the moment the event is
                    // written.
                    cmd.Parameters.Add(Database.SetParam("posting_date", DateTime.Now, ParameterDirection.Input));
                    cmd.Parameters.Add(Database.SetParam("description", "EFT Payment Entered (LansaLor)", ParameterDirection.Input));
                    // The usercode is cut to at most 15 characters, e.g. a 22-character full name
                    // sends only its first 15.
                    cmd.Parameters.Add(Database.SetParam("usercode", user.Full_Name.Substring(0, Math.Min(user.Full_Name.Length, 15)), ParameterDirection.Input));
                    cmd.Parameters.Add(Database.SetParam("payment", amount, ParameterDirection.Input));
                    cmd.Parameters.Add(Database.SetParam("balance", 0, ParameterDirection.Input));
                    cmd.Parameters.Add(Database.SetParam("collection_event_id", id, ParameterDirection.Output));

                    cmd.Connection = Database.GetConnMain();
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
