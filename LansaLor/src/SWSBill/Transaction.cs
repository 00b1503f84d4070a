/*
 * Holds one payment transaction, either a credit card or a bank account charge, and saves it to
 * and loads it from SQL Server through stored procedures. A new object starts cleared with DbRef
 * 0. SetCreditCard or SetBankAccount then copies in the account details and the Manager, and
 * Insert, called directly or through InvoicePayment, creates the row and keeps the returned id in
 * DbRef. Once DbRef is nonzero, Refresh reloads the fields from the row, using a positional or a
 * named-column reader chosen by Manager.DbVersion, and Update writes them back. The CreditCard
 * flag decides which card or bank fields are sent or read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using LansaLor.SWSCore;
using PaymentProcessing;
namespace LansaLor.SWSBill
{
    /// <summary>
    /// Mutable record whose properties carry the values of one transaction row. The class itself
    /// moves them to and from the database with the ACH_Add, ACH_Upd, ACH_Refresh and
    /// ACH_Invoice_Add procedures.
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Calls Clear so a new object starts with DbRef 0 and null, false or minimum values. DbRef
        /// 0 is the state that SetCreditCard, SetBankAccount and InvoicePayment test for.
        /// </summary>
        public Transaction()
        {
            Clear();
        }


        /// <summary>
        /// Supplies DbVersion, which Refresh, Insert and Update read. Insert and Update dereference
        /// it without a null check, so it must be set before saving; SetCreditCard and
        /// SetBankAccount both set it. Refresh returns false while it is null.
        /// </summary>
        public IAchManager Manager { get; set; }
        /// <summary>
        /// Row id of the transaction, where 0 means not yet stored. Insert fills it from the ach_id
        /// output parameter. The two Set methods act only while it is 0, and Refresh acts only
        /// while it is nonzero.
        /// </summary>
        public int DbRef { get; set; }

        public bool Submitted { get; set; }
        public DateTime SubmitDate { get; set; }
        public bool ReadyToPost { get; set; }
        public bool Posted { get; set; }
        public bool Voided { get; set; }
        public string VoidMessage { get; set; }

        /// <summary>
        /// Insert and Update write it as "L" or "B" to batch_or_live. RefreshV5 reads it back as
        /// true when that column is "L", while RefreshV4 compares column 21 to "Y".
        /// </summary>
        public bool LiveTransaction { get; set; }
        public string AuthorizationCode { get; set; }
        public string TraceNumber { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseType { get; set; }
        public string BatchCode { get; set; }
        public string UserCode { get; set; }

        public string SecondResponseCode { get; set; }
        public string SecondResponseType { get; set; }
        public DateTime SecondResponseDate { get; set; }

        public int AvsResponse { get; set; }

        public int DepositCheckId { get; set; }
        public DateTime HoldDate { get; set; }

        public string Description { get; set; }
        public string TypeUaim { get; set; }
        public string MiscAccountCode { get; set; }
        public string CategoryCode { get; set; }

        public decimal Amount { get; set; }
        /// <summary>
        /// Set to true by SetCreditCard and SetBankAccount, and back to false by Clear.
        /// </summary>
        public bool Initialized { get; set; }
        /// <summary>
        /// Filled by the output parameter of ACH_Invoice_Add in InvoicePayment. A value above 0 is
        /// the only thing that makes InvoicePayment report success.
        /// </summary>
        public int ACH_Invoice_Id { get; set; }

        private string _CustomerNumber;
        public string CustomerNumber { get { return _CustomerNumber; } set { _CustomerNumber = value; } }

        private bool _CreditCard;
        /// <summary>
        /// Selects the card branch or the bank branch in Insert, Update and both Refresh readers,
        /// so it decides which account fields are sent or loaded.
        /// </summary>
        public bool CreditCard { get { return _CreditCard; } set { _CreditCard = value; } }

        private string _AccountName;
        public string AccountName { get { return _AccountName; } set { _AccountName = value; } }

        private string _AccountNumber;
        public string AccountNumber { get { return _AccountNumber; } set { _AccountNumber = value; } }

        private string _AccountType;
        public string AccountType { get { return _AccountType; } set { _AccountType = value; } }

        private string _LastFourDigits;
        public string LastFourDigits { get { return _LastFourDigits; } set { _LastFourDigits = value; } }

        private string _Token;
        public string Token { get { return _Token; } set { _Token = value; } }

        private string _PaymentMethod;
        public string PaymentMethod { get { return _PaymentMethod; } set { _PaymentMethod = value; } }

        private string _BankCode;
        public string BankCode { get { return _BankCode; } set { _BankCode = value; } }

        private string _CheckNumber;
        public string CheckNumber { get { return _CheckNumber; } set { _CheckNumber = value; } }

        private DateTime _Expires;
        public DateTime Expires { get { return _Expires; } set { _Expires = value; } }

        private string _SecurityCode;
        public string SecurityCode { get { return _SecurityCode; } set { _SecurityCode = value; } }

        private string _BillingAddress;
        public string BillingAddress { get { return _BillingAddress; } set { _BillingAddress = value; } }

        private string _BillingPostalCode;
        public string BillingPostalCode { get { return _BillingPostalCode; } set { _BillingPostalCode = value; } }

        /// <summary>
        /// Copies card details from cc only while DbRef is 0, so a stored transaction keeps its
        /// account and later calls are ignored without error. AccountNumber, SecurityCode and
        /// PaymentMethod are not taken from cc, so they keep whatever values they already had.
        /// </summary>
        public void SetCreditCard(ICreditCard cc)
        {
            if (DbRef == 0)
            {
                _CreditCard = true;

                _CustomerNumber = cc.CustomerNumber;
                _AccountName = cc.AccountName;
                _AccountType = cc.CardTypeCode;
                _LastFourDigits = cc.LastFour;
                // Stores the last day of the expiry month: month "2" and year "2024" give
                // DaysInMonth 29 and the string "2/29/2024". The string is month/day/year, so
                // DateTime.Parse relies on a culture that reads the month first. A non-numeric
                // month or year makes int.Parse throw, and a month outside 1 to 12 makes
                // DaysInMonth throw.
                _Expires = DateTime.Parse(cc.ExpirationMonth + "/" + DateTime.DaysInMonth(int.Parse(cc.ExpirationYear), int.Parse(cc.ExpirationMonth)).ToString() + "/" + cc.ExpirationYear);
                _BillingAddress = cc.BillingAddress;
                _BillingPostalCode = cc.BillingPostalCode;
                _Token = cc.Token;

                Manager = cc.Manager;

                // Clearing the bank code means a card transaction carries no bank value left over
                // from an earlier SetBankAccount call.
                _BankCode = null;
                Initialized = true;
            }
        }

        /// <summary>
        /// Copies bank account details from cb under the same DbRef == 0 gate as SetCreditCard.
        /// Expires is set to DateTime.MinValue and the billing fields to null, so the bank branch
        /// of Insert sends null address and postal values. SecurityCode and CheckNumber are left as
        /// they were.
        /// </summary>
        public void SetBankAccount(ICustomerBank cb)
        {
            if (DbRef == 0)
            {
                _CreditCard = false;

                _CustomerNumber = cb.Customer_Number;
                _AccountName = cb.Bank_Account_Name;
                _AccountNumber = cb.Account_Number;
                _AccountType = cb.Checking_or_Savings;
                _LastFourDigits = cb.Last_Four;
                _BankCode = cb.Routing_Number;
                _Token = cb.Token;

                Manager = cb.Manager;

                _PaymentMethod = cb.Payment_Method;
                // The bank branch of Insert and Update never reads Expires, so this minimum value
                // is never formatted into a two-digit year there.
                _Expires = DateTime.MinValue;
                _BillingAddress = null;
                _BillingPostalCode = null;

                Initialized = true;
            }
        }

        /// <summary>
        /// Records a payment against one invoice. The fields are set for an invoice-type row ("I")
        /// and the row is inserted with totalAmount if it is not stored yet. ACH_Invoice_Add then
        /// links invoiceNumber and invoiceAmount to DbRef. Returns true only when that procedure
        /// hands back a positive ACH_Invoice_Id.
        /// </summary>
        public bool InvoicePayment(int invoiceNumber, decimal invoiceAmount, decimal totalAmount)
        {
            var ret = false;

            TypeUaim = "I";
            // The inserted row records the total, not this invoice's share. For example, with
            // total 150 and invoice 100, the row is written with 150, and afterwards Amount in
            // memory holds 100.
            Amount = totalAmount;
            MiscAccountCode = "";
            CategoryCode = "";
            BatchCode = "";

            // Inserts only when the object is not stored yet, so a second call for another invoice
            // links to the same row instead of creating a new one. Exceptions from Insert happen
            // outside the try below and reach the caller.
            if (DbRef == 0)
            {
                Insert();
            }

            // From here on the in-memory Amount is the invoice amount, which differs from the
            // stored amount whenever the total is larger.
            Amount = invoiceAmount;

            // Any exception while linking the invoice is caught and turned into false. A row
            // already created by Insert above stays in the database.
            try
            {
                using (var sq = new SqlCommand())
                {
                    sq.CommandText = "ACH_Invoice_Add";
                    sq.CommandType = CommandType.StoredProcedure;
                    sq.Connection = Database.GetConnMain();
                    sq.Parameters.Add(Database.SetParam("ACH_Id", DbRef, ParameterDirection.Input, DbType.AnsiString));
                    sq.Parameters.Add(Database.SetParam("Invoice_Number", invoiceNumber, ParameterDirection.Input, DbType.AnsiString));
                    sq.Parameters.Add(Database.SetParam("Amount", invoiceAmount, ParameterDirection.Input, DbType.Double));
                    sq.Parameters.Add(Database.SetParam("ACH_Invoice_Id", ACH_Invoice_Id, ParameterDirection.Output, DbType.AnsiString));
                    sq.Connection = Database.GetConnMain();
                    sq.Connection.Open();
                    sq.ExecuteNonQuery();
                    // GetRowValue converts the output value to int. A zero or negative id leaves
                    // ret false even though the procedure ran.
                    ACH_Invoice_Id = (int)Database.GetRowValue(sq.Parameters["ACH_Invoice_Id"].Value, typeof(int));
                    if (ACH_Invoice_Id > 0)
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Reloads the object from its row. It needs both a stored DbRef and a Manager, and returns
        /// false without touching the database if either is missing. DbVersion picks the reader:
        /// 4.9 uses RefreshV4, while 5.0 and above use RefreshV5. It also returns false when
        /// ACH_Refresh yields no row.
        /// </summary>
        public bool Refresh()
        {
            if (DbRef != 0 && Manager != null)
            {
                if (Manager.DbVersion < 5.0)
                {
                    return RefreshV4();
                }
                else
                {
                    return RefreshV5();
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the ACH_Refresh result by column position, so the procedure's column order must
        /// match these indexes exactly. Exceptions from opening, reading or casting reach the
        /// caller after the finally block closes the connection.
        /// </summary>
        private bool RefreshV4()
        {
            var ret = false;
            var sq = new SqlCommand();
            sq.CommandText = "ACH_Refresh";
            sq.CommandType = CommandType.StoredProcedure;
            sq.Parameters.Add(Database.SetParam("ACHId", DbRef, ParameterDirection.Input, DbType.AnsiString));
            sq.Connection = Database.GetConnMain();
            try
            {
                sq.Connection.Open();
                var dr = sq.ExecuteReader();
                if (dr.Read())
                {
                    _CustomerNumber = dr[0].ToString();
                    Description = dr[2].ToString();
                    _CreditCard = (dr[3].ToString() == "Y");
                    TypeUaim = dr[4].ToString();
                    MiscAccountCode = dr[7].ToString();
                    // Only Amount is guarded against DBNull, falling back to 0. The direct casts
                    // of SubmitDate, HoldDate, SecondResponseDate and AvsResponse throw
                    // InvalidCastException if their column is DBNull.
                    Amount = (dr[9] == DBNull.Value) ? 0 : (decimal)dr[9];

                    Submitted = (dr[10].ToString() == "Y");
                    SubmitDate = (DateTime)dr[11];
                    BatchCode = dr[12].ToString();
                    UserCode = dr[13].ToString();
                    ReadyToPost = (dr[14].ToString() == "Y");
                    ResponseType = dr[15].ToString();
                    ResponseCode = dr[16].ToString();
                    Posted = (dr[17].ToString() == "Y");

                    DepositCheckId = (dr[18] == null) ? 0 : (int)dr[18];
                    HoldDate = (DateTime)dr[19];
                    CategoryCode = dr[20].ToString();
                    LiveTransaction = (dr[21].ToString() == "Y");
                    AuthorizationCode = dr[22].ToString();
                    TraceNumber = dr[23].ToString();

                    // The card branch reads columns 28 to 33, 35 and 36, and the bank branch reads
                    // 25 to 27 and 37. Each branch leaves the other type's fields at their
                    // previous values.
                    if (_CreditCard)
                    {
                        _AccountType = dr[28].ToString();
                        _AccountNumber = dr[29].ToString();
                        // Builds the date text as "1/", then column 30, then "/", then column 31.
                        // DateTime.Parse interprets it in the current culture.
                        _Expires = DateTime.Parse("1/" + ((dr[30] == null) ? "1" : dr[30].ToString()) + "/" + ((dr[31] == null) ? "0001" : dr[31].ToString()));
                        _AccountName = dr[32].ToString();
                        _SecurityCode = dr[33].ToString();
                        _BillingAddress = dr[35].ToString();
                        _BillingPostalCode = dr[36].ToString();
                    }
                    else
                    {
                        _AccountNumber = dr[25].ToString();
                        _AccountName = dr[26].ToString();
                        _AccountType = dr[27].ToString();
                        _BankCode = dr[37].ToString();
                    }
                    // These columns are read for both card and bank rows.
                    _PaymentMethod = dr[34].ToString();
                    Voided = (dr[38].ToString() == "Y");
                    VoidMessage = dr[39].ToString();
                    _LastFourDigits = dr[40].ToString();
                    _CheckNumber = dr[41].ToString();
                    SecondResponseCode = dr[42].ToString();
                    SecondResponseType = dr[43].ToString();
                    SecondResponseDate = (DateTime)dr[44];
                    AvsResponse = (int)dr[45];
                    ret = true;
                }
            }
            finally
            {
                sq.Connection.Close();
            }

            return ret;
        }


        /// <summary>
        /// Reads the same ACH_Refresh result by column name, so column order does not matter, but
        /// each named column must exist or the reader throws IndexOutOfRangeException. The early
        /// return on an empty result still runs the finally block that closes the connection.
        /// </summary>
        private bool RefreshV5()
        {
            var ret = false;
            var sq = new SqlCommand();
            sq.CommandText = "ACH_Refresh";
            sq.CommandType = CommandType.StoredProcedure;
            sq.Parameters.Add(Database.SetParam("ACHId", DbRef, ParameterDirection.Input, DbType.AnsiString));
            sq.Connection = Database.GetConnMain();
            try
            {
                sq.Connection.Open();
                var dr = sq.ExecuteReader();
                if (!dr.Read()) return ret;

                _CustomerNumber = dr["customer_number"].ToString();
                Description = dr["ach_description"].ToString();
                TypeUaim = dr["type_uaim"].ToString();
                MiscAccountCode = dr["account_code"].ToString();
                // Unlike RefreshV4, amount is cast without a DBNull check, so a null amount throws
                // InvalidCastException.
                Amount = (decimal)dr["amount"];

                Submitted = (dr["submitted"].ToString() == "Y");
                SubmitDate = (DateTime)dr["submit_date"];
                BatchCode = dr["batch_code"].ToString();
                UserCode = dr["usercode"].ToString();
                ReadyToPost = (dr["ready_to_post"].ToString() == "Y");
                ResponseType = dr["response_type"].ToString();
                ResponseCode = dr["response_code"].ToString();
                Posted = (dr["posted"].ToString() == "Y");

                DepositCheckId = (int)dr["deposit_check_id"];
                CategoryCode = dr["category_code"].ToString();
                // "L" marks a live transaction, matching the value Insert writes when
                // LiveTransaction is true.
                LiveTransaction = (dr["batch_or_live"].ToString() == "L");
                AuthorizationCode = dr["authorization_code"].ToString();
                TraceNumber = dr["trace_number"].ToString();

                // The type flag is read before the branch because it decides which columns supply
                // the account fields and HoldDate.
                _CreditCard = (dr["credit_card"].ToString() == "Y");
                if (_CreditCard)
                {
                    HoldDate = (DateTime)dr["hold_date"];
                    _AccountType = dr["card_type"].ToString();
                    _AccountNumber = dr["card_number"].ToString();
                    _AccountName = dr["name_on_card"].ToString();
                    // Stores the first day of the expiry month, while SetCreditCard stores the
                    // last day. For example, exp_month 7 and exp_year 2026 give "7/1/2026".
                    _Expires = DateTime.Parse(dr["exp_month"].ToString() + "/1/" + dr["exp_year"].ToString());
                    _SecurityCode = dr["security_code"].ToString();
                    _BillingAddress = dr["customer_address"].ToString();
                    _BillingPostalCode = dr["postal_code"].ToString();
                    _BankCode = dr["bankname"].ToString();
                } else
                {
                    // "01/01/0001" parses to 1 January of year 1, the same instant as
                    // DateTime.MinValue, whether the culture reads day or month first. Bank rows
                    // therefore always get the minimum HoldDate and Expires.
                    HoldDate = DateTime.Parse("01/01/0001");
                    _AccountType = dr["checking_or_saving"].ToString();
                    _AccountNumber = dr["bank_account"].ToString();
                    _AccountName = dr["bank_account_name"].ToString();
                    _Expires = DateTime.Parse("01/01/0001");
                    _SecurityCode = dr["security_code"].ToString();
                    _BillingAddress = dr["customer_address"].ToString();
                    _BillingPostalCode = dr["postal_code"].ToString();
                    _BankCode = dr["bankname"].ToString();
                }
                _PaymentMethod = dr["payment_method"].ToString();
                // Read here as a bit column cast to bool, whereas RefreshV4 compares column 38 to
                // "Y" and Update sends "Y" or "N".
                Voided = (bool)dr["voided"];
                VoidMessage = dr["void_reason"].ToString();
                _LastFourDigits = dr["last_four"].ToString();
                _CheckNumber = dr["check_number"].ToString();
                SecondResponseCode = dr["sd_response_code"].ToString();
                SecondResponseType = dr["sd_response_type"].ToString();
                SecondResponseDate = (DateTime)dr["sd_response_date"];
                AvsResponse = (int)dr["avs_response"];
                // Only this reader loads the token, and it requires the ach_direct_token column in
                // the result.
                _Token = dr["ach_direct_token"].ToString();

                ret = true;
            }
            finally
            {
                sq.Connection.Close();
            }

            return ret;
        }

        /// <summary>
        /// Creates a new row through ACH_Add from the current fields and stores the returned id in
        /// DbRef. It never returns false: it either returns true or lets the exception through
        /// after the finally block closes the connection. DbRef is not checked first, so each call
        /// sends another ACH_Add.
        /// </summary>
        public bool Insert()
        {
            var ret = false;
            var sq = new SqlCommand();
            sq.CommandText = "ACH_Add";
            sq.CommandType = CommandType.StoredProcedure;
            sq.Parameters.Add(Database.SetParam("customer_number", _CustomerNumber, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("description", Description, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("credit_card", _CreditCard ? "Y" : "N", ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("type_uaim", TypeUaim, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("misc_account_code", MiscAccountCode, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("amount", Amount, ParameterDirection.Input, DbType.AnsiString));

            sq.Parameters.Add(Database.SetParam("submitted", Submitted ? "Y" : "N", ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("submit_date", SubmitDate, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("batch_code", BatchCode, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("usercode", UserCode, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("ready_to_post", ReadyToPost ? "Y" : "N", ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("response_type", ResponseType, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("response_code", ResponseCode, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("posted", Posted ? "Y" : "N", ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("category_code", CategoryCode, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("batch_or_live", LiveTransaction ? "L" : "B", ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("authorization_code", AuthorizationCode, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("trace_number", TraceNumber, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("hold_date", HoldDate, ParameterDirection.Input, DbType.AnsiString));

            // Card rows send the card fields and blank bank fields, and bank rows send blank card
            // fields and the bank fields, so the procedure always receives the full parameter set.
            if (_CreditCard)
            {
                sq.Parameters.Add(Database.SetParam("Card_Number", _AccountNumber, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("Card_Type", _AccountType, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("expiration_month", _Expires.Month, ParameterDirection.Input, DbType.AnsiString));
                // Sends a two-digit year, so 2027 becomes "27". This needs a year of at least
                // three digits; with Expires left at DateTime.MinValue, year 1, Substring(2)
                // throws ArgumentOutOfRangeException.
                sq.Parameters.Add(Database.SetParam("expiration_year", _Expires.Year.ToString().Substring(2), ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("name_on_card", _AccountName, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("security_code", _SecurityCode, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("customer_address", _BillingAddress, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("customer_postal", _BillingPostalCode, ParameterDirection.Input, DbType.AnsiString));

                sq.Parameters.Add(Database.SetParam("checking_or_savings", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bankname", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account_name", "", ParameterDirection.Input, DbType.AnsiString));

            } else {
                sq.Parameters.Add(Database.SetParam("Card_Number", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("Card_Type", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("expiration_month", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("expiration_year", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("name_on_card", "", ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("security_code", "", ParameterDirection.Input, DbType.AnsiString));
                // Address and postal code are sent for bank rows as well. After SetBankAccount
                // they are null.
                sq.Parameters.Add(Database.SetParam("customer_address", _BillingAddress, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("customer_postal", _BillingPostalCode, ParameterDirection.Input, DbType.AnsiString));

                sq.Parameters.Add(Database.SetParam("checking_or_savings", _AccountType, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bankname", _BankCode, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account", _AccountNumber, ParameterDirection.Input, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account_name", _AccountName, ParameterDirection.Input, DbType.AnsiString));
            }

            sq.Parameters.Add(Database.SetParam("payment_method", _PaymentMethod, ParameterDirection.Input, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("last_four", _LastFourDigits, ParameterDirection.Input, DbType.AnsiString));

            sq.Parameters.Add(Database.SetParam("check_number", _CheckNumber, ParameterDirection.Input, DbType.AnsiString));

            // The token parameter is added only when DbVersion is above 5.3: 5.3 omits it and 5.4
            // includes it. Manager must be non-null here.
            if (Manager.DbVersion > 5.3)
            {
                sq.Parameters.Add(Database.SetParam("ach_direct_token", _Token, ParameterDirection.Input, DbType.AnsiString));
            }

            sq.Parameters.Add(Database.SetParam("ach_id", DbRef, ParameterDirection.Output, DbType.AnsiString));
            sq.Connection = Database.GetConnMain();
            try
            {
                sq.Connection.Open();
                sq.ExecuteNonQuery();
                // Storing the new id switches the object to stored: Refresh and Update now act on
                // it, and the Set methods no longer change it.
                DbRef = (int)Database.GetRowValue(sq.Parameters["ach_id"].Value, typeof(int));
                ret = true;
            }
            finally
            {
                sq.Connection.Close();
            }

            return ret;
        }

        /// <summary>
        /// Writes every field back to the row identified by DbRef through ACH_Upd. Besides the
        /// Insert fields, it also sends the void state, AVS response and second-response values. It
        /// returns true whenever ExecuteNonQuery completes, without checking how many rows changed,
        /// and exceptions reach the caller after the connection is closed.
        /// </summary>
        public bool Update()
        {
            var ret = false;

            var sq = new SqlCommand();
            sq.CommandText = "ACH_Upd";
            sq.CommandType = CommandType.StoredProcedure;

            // parms
            sq.Parameters.Add(Database.SetParam("ach_id", DbRef, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("customer_number", _CustomerNumber, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("description", Description, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("credit_card", _CreditCard ? "Y" : "N", ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("type_uaim", TypeUaim, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("misc_account_code", MiscAccountCode, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("amount", Amount, ParameterDirection.Output, DbType.AnsiString));

            sq.Parameters.Add(Database.SetParam("submitted", Submitted ? "Y" : "N", ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("submit_date", SubmitDate, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("batch_code", BatchCode, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("usercode", UserCode, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("ready_to_post", ReadyToPost ? "Y" : "N", ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("response_type", ResponseType, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("response_code", ResponseCode, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("posted", Posted ? "Y" : "N", ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("category_code", CategoryCode, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("batch_or_live", LiveTransaction ? "L" : "B", ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("authorization_code", AuthorizationCode, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("trace_number", TraceNumber, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("hold_date", HoldDate, ParameterDirection.Output, DbType.AnsiString));

            // Uses the same card or bank split as Insert, chosen by CreditCard.
            if (_CreditCard)
            {
                sq.Parameters.Add(Database.SetParam("Card_Number", _AccountNumber, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("Card_Type", _AccountType, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("expiration_month", _Expires.Month, ParameterDirection.Output, DbType.AnsiString));
                // Same two-digit year rule as Insert: a card row whose Expires is still year 1
                // makes Substring(2) throw.
                sq.Parameters.Add(Database.SetParam("expiration_year", _Expires.Year.ToString().Substring(2), ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("name_on_card", _AccountName, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("security_code", _SecurityCode, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("customer_address", _BillingAddress, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("customer_postal", _BillingPostalCode, ParameterDirection.Output, DbType.AnsiString));

                sq.Parameters.Add(Database.SetParam("checking_or_savings", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bankname", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account_name", "", ParameterDirection.Output, DbType.AnsiString));
            }
            else
            {
                sq.Parameters.Add(Database.SetParam("Card_Number", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("Card_Type", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("expiration_month", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("expiration_year", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("name_on_card", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("security_code", "", ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("customer_address", _BillingAddress, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("customer_postal", _BillingPostalCode, ParameterDirection.Output, DbType.AnsiString));

                sq.Parameters.Add(Database.SetParam("checking_or_savings", _AccountType, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bankname", _BankCode, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account", _AccountNumber, ParameterDirection.Output, DbType.AnsiString));
                sq.Parameters.Add(Database.SetParam("bank_account_name", _AccountName, ParameterDirection.Output, DbType.AnsiString));
            }

            sq.Parameters.Add(Database.SetParam("payment_method", _PaymentMethod, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("last_four", _LastFourDigits, ParameterDirection.Output, DbType.AnsiString));

            // Voided is sent as "Y" or "N", and the void message travels under the name
            // void_message, while RefreshV5 reads it from void_reason.
            sq.Parameters.Add(Database.SetParam("voided", Voided ? "Y" : "N", ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("void_message", VoidMessage, ParameterDirection.Output, DbType.AnsiString));

            sq.Parameters.Add(Database.SetParam("avs_response", AvsResponse, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("second_code", SecondResponseCode, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("second_type", SecondResponseType, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("second_date", SecondResponseDate, ParameterDirection.Output, DbType.AnsiString));
            sq.Parameters.Add(Database.SetParam("check_number", _CheckNumber, ParameterDirection.Output, DbType.AnsiString));

            // Uses the same version gate as Insert: the token is sent only when DbVersion is above
            // 5.3.
            if (Manager.DbVersion > 5.3)
            {
                sq.Parameters.Add(Database.SetParam("ach_direct_token", _Token, ParameterDirection.Output, DbType.AnsiString));
            }

            sq.Connection = Database.GetConnMain();

            try
            {
                sq.Connection.Open();
                sq.ExecuteNonQuery();
                ret = true;
            }
            finally
            {
                sq.Connection.Close();
            }

            return ret;
        }


        /// <summary>
        /// Resets every property and backing field to null, 0, false or DateTime.MinValue,
        /// including DbRef and Manager. Afterwards the object acts as new and unsaved: the Set
        /// methods apply again, Refresh returns false, and Insert would need a Manager again. The
        /// constructor relies on it for the initial state.
        /// </summary>
        public void Clear()
        {
            Manager = null;
            // DbRef 0 is the value that the Set methods, InvoicePayment and Refresh branch on.
            DbRef = 0;
            Submitted = false;
            SubmitDate = DateTime.MinValue;
            ReadyToPost = false;
            Posted = false;
            Voided = false;
            VoidMessage = null;
            LiveTransaction = false;
            AuthorizationCode = null;
            TraceNumber = null;
            ResponseCode = null;
            ResponseType = null;
            BatchCode = null;
            UserCode = null;
            SecondResponseCode = null;
            SecondResponseType = null;
            SecondResponseDate = DateTime.MinValue;
            AvsResponse = 0;

            DepositCheckId = 0;
            HoldDate = DateTime.MinValue;
            Description = null;
            TypeUaim = null;
            MiscAccountCode = null;
            CategoryCode = null;
            Amount = .0M;
            Initialized = false;
            ACH_Invoice_Id = 0;

            _CustomerNumber = null;
            _CreditCard = false;
            _AccountName = null;
            _AccountNumber = null;
            _AccountType = null;
            _LastFourDigits = null;
            _Token = null;
            _PaymentMethod = null;
            _BankCode = null;
            _CheckNumber = null;
            // With Expires back at DateTime.MinValue, a card Insert or Update before a new
            // SetCreditCard would fail on the two-digit year.
            _Expires = DateTime.MinValue;
            _SecurityCode = null;
            _BillingAddress = null;
            _BillingPostalCode = null;
        }
    }
}
