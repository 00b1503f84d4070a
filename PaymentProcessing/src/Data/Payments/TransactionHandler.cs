/*
 * Reads and writes payment transactions (bank account or credit card) in a SQL Server database,
 * turning result-set rows into Transaction objects and pushing each lifecycle change back through
 * stored procedures. Rows come in through FetchList, which calls Refresh once per row to copy
 * columns by position and to build either a BankPaymentInfo or a CreditCardInfo. The write path
 * follows the transaction's life. Add inserts it and gets back its new id, Submit records the
 * batch it went out in, Response records the gateway's answer, and Post writes it to AR. Smaller
 * methods handle invoice lines, tokens, voids, settlement and refunds. The only shared state is
 * the connection string. Every method that touches the database opens and disposes its own
 * connection, so a sequence of calls does not share one database transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Data.Payments
{
    /// <summary>
    /// Holds nothing but the connection string, so one instance can serve many calls; the only
    /// objects it changes in memory are the Transaction instances callers pass in.
    /// </summary>
    public class TransactionHandler
    {
        // Instance members
        private readonly string _ConnectionString;

        public TransactionHandler(string connectionString)
        {
            // A null connection string fails here at construction, while an empty or malformed one
            // is only detected later when a method calls Open.
            _ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        #region Create Transaction Objects from DataReader

        /// <summary>
        /// Consumes the reader from its current position to the end of the current result set,
        /// without moving to a next result set or disposing it, so the caller keeps ownership of
        /// the reader; an empty result set gives an empty list rather than null.
        /// </summary>
        protected IList<Transaction> FetchList(IDataReader reader)
        {
            // Extract IList<> of Transaction objects from the current data reader.

            var list = new List<Transaction>();

            while (reader.Read())
            {
                // A fresh Transaction is created for every row so that Refresh, which overwrites
                // fields in place, never alters an object already added to the list.
                var item = new Transaction();
                Refresh(reader, item);
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Columns are read by fixed position, so the result set must keep this exact column order.
        /// Positions 2, 7, 9, 38 and 47 are never read. Columns 35, 41 and 48 (payment method, last
        /// four and token) are shared by the bank and card layouts. The typed getters and the GetYN extension run
        /// with no DBNull checks here, so any null handling has to come from those extensions or
        /// from the query.
        /// </summary>
        protected void Refresh(IDataRecord record, Transaction item)
        {
            // Extract details of the currently read Transaction
            item.Id = record.GetInt32(0);
            item.CustomerNumber = record.GetString(1);
            item.Description = record.GetString(3);

            // The flag is read here but used only after the common fields, where it decides which
            // PaymentInfo subtype gets built from the shared column block.
            var isCreditCard = record.GetYN(4);

            // The stored character is cast straight to the enum, so DetailType members must have
            // the character codes as their values; a character with no matching member still
            // converts, giving an unnamed enum value rather than an error. Add and Update reverse
            // this by casting back to char.
            item.TypeUIAM = (DetailType) record.GetChar(5);
            item.InvoiceNumber = record.GetInt32(6);
            item.MiscellaneousAccount = record.GetString(8);
            item.Amount = record.GetDecimal(10);
            item.Submitted = record.GetYN(11);
            item.SubmittedDate = record.GetDateTime(12);
            item.BatchCode = record.GetString(13);
            item.UserCode = record.GetString(14);
            item.ReadyToPost = record.GetYN(15);
            // Only Type and Code come from the row; Date on the first response is left at its
            // default because no column for it is read.
            item.Response = new TransactionResponse
            {
                Type = record.GetString(16),
                Code = record.GetString(17)
            };

            item.Posted = record.GetYN(18);
            item.DepositCheckId = record.GetInt32(19);
            item.HoldDate = record.GetDateTime(20);
            item.Category = record.GetString(21);
            item.BatchOrLive = record.GetString(22);
            item.AuthorizationCode = record.GetString(23);
            item.TraceNumber = record.GetString(24);

            // If NOT credit card (that is, if bank), define banking details
            if (!isCreditCard)
            {
                // We are a bank account
                var bankPaymentInfo = new BankPaymentInfo();
                // Bank layout: columns 25 to 28 carry bank code, encrypted account number, account
                // name and savings/checking; card columns 29 to 34, 36 and 37 are skipped in this
                // branch.
                bankPaymentInfo.BankCode = record.GetString(25);
                bankPaymentInfo.EncryptedNumber = record.GetString(26);
                bankPaymentInfo.AccountName = record.GetString(27);
                bankPaymentInfo.SavingsOrChecking = record.GetString(28);
                bankPaymentInfo.PaymentMethod = record.GetString(35);
                bankPaymentInfo.LastFourDigits = record.GetString(41);
                bankPaymentInfo.Token = record.GetString(48);
                item.PaymentInfo = bankPaymentInfo;
            }
            else
            {
                // We are Credit Card / VISA/MC
                var cardPaymentInfo = new CreditCardInfo
                {
                    // Create new & fill details
                    CardType = record.GetString(29),
                    EncryptedNumber = record.GetString(30),
                    ExpirationMonth = record.GetString(31),
                    ExpirationYear = record.GetString(32),
                    AccountName = record.GetString(33),
                    SecurityCode = record.GetString(34),
                    PaymentMethod = record.GetString(35),
                    Address = record.GetString(36),
                    PostalCode = record.GetString(37),
                    LastFourDigits = record.GetString(41),
                    Token = record.GetString(48)
                };
                // Add and Update later choose their branch from item.CreditCard and cast
                // PaymentInfo with as, so the subtype built here and that flag must agree when the
                // object is written back.
                item.PaymentInfo = cardPaymentInfo;
            }

            // Add void/cancel details
            item.Voided = record.GetYN(39);
            // Void status is read for both payment types, outside the bank/card branch.
            item.VoidReason = record.GetString(40);

            // Cheque deposit number is added if EFT processor allocates an account of their own
            item.CheckNumber = record.GetString(42);

            // A second response is send in the case of Voided/Cancelled CC transactions
            item.SecondResponse = new TransactionResponse
            {
                Code = record.GetString(43),
                Type = record.GetString(44),
                Date = record.GetDateTime(45)
            };

            // Note that the second response reads code before type (43 then 44), the reverse of
            // the first response's 16 then 17.
            item.AvsResponse = record.GetString(46);
            item.MerchantId = record.GetString(49);

            // Sale and credit flags and the reversed transaction id close the fixed layout at
            // column 52.
            item.IsSale = record.GetYN(50);
            item.IsCredit = record.GetYN(51);
            item.ReversedAchId = record.GetInt32(52);

        }
        #endregion

        #region Submission of Transaction

        /// <summary>
        /// The in-memory object is updated before the database call, so if the stored procedure
        /// fails the Transaction still shows the new submit date, batch and user.
        /// </summary>
        public void Submit(Transaction trans, DateTime submitDate, string batchCode, string user)
        {
            // Submission is where we mark transaction as officially sent
            // and set the transaction forward to the EFT gateway for processing.
            trans.SubmittedDate = submitDate;
            trans.BatchCode = batchCode;
            trans.UserCode = user;
            // Delegates to the id-based overload with the values just stored, so both overloads
            // send identical parameters.
            Submit(trans.Id, trans.SubmittedDate, trans.BatchCode, trans.UserCode);
        }

        /// <summary>
        /// Works on the id alone, so callers without a loaded Transaction can submit; nothing about
        /// the in-memory object changes here.
        /// </summary>
        public void Submit(int achId, DateTime submitDate, string batchCode, string user)
        {
            // Submission is where we mark transaction as officially sent
            // and set the transaction forward to the EFT gateway for processing.
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Submit", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // A timeout of zero tells ADO.NET to wait indefinitely, so a blocked procedure
                // holds the calling thread until the server returns.
                cmd.CommandTimeout = 0;

                // AddWithValue infers each SQL type from the .NET value, so the argument types
                // (int, DateTime, string) determine what the procedure receives.
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@submit_date", submitDate);
                cmd.Parameters.AddWithValue("@batch_code", batchCode);
                cmd.Parameters.AddWithValue("@user_code", user);

                // The connection is opened only after the command is fully built and is closed
                // when the using blocks end, even if ExecuteNonQuery throws.
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Posting of Transactions to AR


        /// <summary>
        /// No result or row count is read back, so a call with an unknown id or an already posted
        /// transaction returns normally unless the procedure raises an error.
        /// </summary>
        public void Post(int achId, int depositCheckId)
        {
            // Post this completed transaction to the AR module.
            // This will run the store procedure which writes the credit
            // in AR for this (now hopefully) successful transaction.
            // Once this happens the transaction is consider 100% complete
            // and nothing else happens to it again.
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Post", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@ach_id", achId);
                // The deposit check id ties the posted transaction to the AR deposit record that
                // Refresh later reads back from column 19.
                cmd.Parameters.AddWithValue("@deposit_check_id", depositCheckId);

                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion


        #region Responses


        /// <summary>
        /// Keeps the in-memory Transaction in step with what the ten-argument overload writes, and
        /// picks the first or second response slot from the object's current state.
        /// </summary>
        public void Response(Transaction trans, char responseType, string responseCode, bool readyToPost, string authCode, string traceNumber,
            string cardType = null, string lastFour = null, string expMonth = null, string expYear = null)
        {
            // Update the specified transaction with its response from the EFT
            // Payment gateway. If this transaction has already been
            // responded (is that a word?) once, then we'll assign the
            // response details as the 'secondary' response, which is
            // known to happen in rare cases, particularly when the payment
            // is cancelled or refunded.

            if (trans.Response == null) trans.Response = new TransactionResponse();

            // The first slot is used while its Code is null or empty, otherwise the second slot,
            // which is created on first use. Example: a new transaction with Code "" takes the
            // first reply; once Code holds a value, the next reply goes to SecondResponse, and any
            // later reply overwrites SecondResponse again. A reply whose code is empty leaves the
            // first slot empty, so the next reply still lands there.
            var r = string.IsNullOrEmpty(trans.Response.Code) ? trans.Response : (trans.SecondResponse ?? (trans.SecondResponse = new TransactionResponse()));
            
            // Update response details
            r.Code = responseCode;
            r.Type = responseType.ToString();
            // The date is local and date-only. It exists only in memory, because the stored
            // procedure called below takes no date, and second-response values reach the database
            // only when Update is run with this object.
            r.Date = DateTime.Today;

            // Causes PUT to be submitted
            trans.ReadyToPost = readyToPost;

            // Add remaining details to transaction as it will be persisted in
            // the following update
            trans.AuthorizationCode = authCode;
            // Authorization and trace values are set on the object as well as sent below, so a
            // later Update re-sends the same values instead of overwriting them with stale ones.
            trans.TraceNumber = traceNumber;

            // Update transaction status in database
            Response(trans.Id, responseType, responseCode, readyToPost, authCode, traceNumber, cardType ?? string.Empty, lastFour ?? string.Empty, expMonth ?? string.Empty, expYear ?? string.Empty);
        }


        /// <summary>
        /// Calls the same procedure as the ten-argument overload but without the card parameters,
        /// for callers that have no card details to record.
        /// </summary>
        public void Response(int achId, char responseType, string responseCode, bool readyToPost, string authCode, string traceNumber)
        {
            // Update the specified transaction with its response from the EFT
            // Payment gateway.
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Response", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@ach_id", achId);
                // The char is passed as a one-character string. Callers that only hold a string
                // type use its first character.
                cmd.Parameters.AddWithValue("@response_type", responseType.ToString());
                cmd.Parameters.AddWithValue("@response_code", responseCode);
                // The boolean is sent through the ToYN extension, the same form Add and Update use
                // for every flag column.
                cmd.Parameters.AddWithValue("@readytopost", readyToPost.ToYN());
                cmd.Parameters.AddWithValue("@authcode", authCode);
                cmd.Parameters.AddWithValue("@trace_number", traceNumber);

                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Passes the card fields straight to AddWithValue without replacing nulls; the Transaction
        /// overload substitutes empty strings before calling, but UpdateTransactionResponse by id
        /// passes its arguments unchanged.
        /// </summary>
        public void Response(int achId, char responseType, string responseCode, bool readyToPost, string authCode, string traceNumber,
            string cardType, string lastFour, string expMonth, string expYear)
        {
            // Update the specified transaction with its response from the EFT
            // Payment gateway.
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Response", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@ach_id", achId);
                // The response type character becomes a one-character string, matching how Refresh
                // reads the type column back with GetString.
                cmd.Parameters.AddWithValue("@response_type", responseType.ToString());
                cmd.Parameters.AddWithValue("@response_code", responseCode);
                cmd.Parameters.AddWithValue("@readytopost", readyToPost.ToYN());
                cmd.Parameters.AddWithValue("@authcode", authCode);
                cmd.Parameters.AddWithValue("@trace_number", traceNumber);
                cmd.Parameters.AddWithValue("@card_type", cardType);
                cmd.Parameters.AddWithValue("@last_four", lastFour);
                cmd.Parameters.AddWithValue("@exp_month", expMonth);
                cmd.Parameters.AddWithValue("@exp_year", expYear);

                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion


        /// <summary>
        /// Inserts the transaction, copies the id produced by the procedure into item.Id and
        /// returns it. Card or bank fields come from PaymentInfo according to item.CreditCard.
        /// </summary>
        public int Add(Transaction item)
        {
            // Check for zero-date
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Add", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@customer_number", item.CustomerNumber);
                // Several optional text fields are replaced with empty strings when null.
                // BatchOrLive, AuthorizationCode and TraceNumber further down are passed as they
                // stand.
                cmd.Parameters.AddWithValue("@description", item.Description ?? string.Empty);
                cmd.Parameters.AddWithValue("@credit_card", item.CreditCard.ToYN());
                // The enum is converted back to its character code, the reverse of the cast in
                // Refresh.
                cmd.Parameters.AddWithValue("@type_uaim", ((char) item.TypeUIAM).ToString());
                cmd.Parameters.AddWithValue("@misc_account_code", item.MiscellaneousAccount ?? string.Empty);
                cmd.Parameters.AddWithValue("@amount", item.Amount);
                cmd.Parameters.AddWithValue("@submitted", item.Submitted.ToYN());
                // Both dates go through the MinDate extension before binding, as the hold date
                // does below.
                cmd.Parameters.AddWithValue("@submit_Date", item.SubmittedDate.MinDate());
                cmd.Parameters.AddWithValue("@batch_code", item.BatchCode ?? string.Empty);
                // A null user code is replaced with a fixed default user code, so the inserted row
                // always has one.
                cmd.Parameters.AddWithValue("@usercode", item.UserCode ?? "QualelixEFT");
                cmd.Parameters.AddWithValue("@ready_to_post", item.ReadyToPost.ToYN());
                cmd.Parameters.AddWithValue("@response_type", item.Response?.Type ?? string.Empty);
                cmd.Parameters.AddWithValue("@response_code", item.Response?.Code ?? string.Empty);
                cmd.Parameters.AddWithValue("@posted", item.Posted.ToYN());
                cmd.Parameters.AddWithValue("@hold_date", item.HoldDate.MinDate());
                cmd.Parameters.AddWithValue("@category_code", item.Category ?? string.Empty);
                cmd.Parameters.AddWithValue("@batch_or_live", item.BatchOrLive);
                cmd.Parameters.AddWithValue("@authorization_code", item.AuthorizationCode);
                cmd.Parameters.AddWithValue("@trace_number", item.TraceNumber);

                // Deal with cc/bank details
                if (item.CreditCard)
                {
                    // PaymentInfo must be a CreditCardInfo here; as yields null for any other
                    // type, and the following member access then throws NullReferenceException
                    // before anything is sent.
                    var creditCard = item.PaymentInfo as CreditCardInfo;
                    // Each bank parameter is still bound, with a fixed placeholder or empty
                    // strings, so the procedure receives the same parameter set in both branches.
                    cmd.Parameters.AddWithValue("@bankname", "N/A");
                    cmd.Parameters.AddWithValue("@bank_account", string.Empty);
                    cmd.Parameters.AddWithValue("@bank_account_name", string.Empty);
                    cmd.Parameters.AddWithValue("@checking_or_savings", string.Empty);
                    cmd.Parameters.AddWithValue("@card_type", creditCard.CardType);
                    cmd.Parameters.AddWithValue("@card_number", creditCard.EncryptedNumber ?? string.Empty);
                    cmd.Parameters.AddWithValue("@expiration_month", creditCard.ExpirationMonth);
                    cmd.Parameters.AddWithValue("@expiration_year", creditCard.ExpirationYear);
                    cmd.Parameters.AddWithValue("@name_on_Card", creditCard.AccountName);
                    // The security code is bound as an empty string in both branches; the
                    // SecurityCode property is not sent.
                    cmd.Parameters.AddWithValue("@security_code", string.Empty);
                    cmd.Parameters.AddWithValue("@payment_method", creditCard.PaymentMethod ?? string.Empty);
                    cmd.Parameters.AddWithValue("@customer_address", creditCard.Address ?? string.Empty);
                    cmd.Parameters.AddWithValue("@customer_postal", creditCard.PostalCode ?? string.Empty);
                    cmd.Parameters.AddWithValue("@last_four", creditCard.LastFourDigits);
                    // A check number is sent only for bank payments; card inserts bind an empty
                    // string.
                    cmd.Parameters.AddWithValue("@check_number", string.Empty);
                    cmd.Parameters.AddWithValue("@ach_direct_token", creditCard.Token);
                }
                else
                {
                    // PaymentInfo must be a BankPaymentInfo in this branch, for the same reason as
                    // the card cast above.
                    var bankAccount = item.PaymentInfo as BankPaymentInfo;
                    cmd.Parameters.AddWithValue("@bankname", bankAccount.BankCode);
                    cmd.Parameters.AddWithValue("@bank_account", bankAccount.EncryptedNumber ?? string.Empty);
                    cmd.Parameters.AddWithValue("@bank_account_name", bankAccount.AccountName);
                    cmd.Parameters.AddWithValue("@checking_or_savings", bankAccount.SavingsOrChecking);
                    cmd.Parameters.AddWithValue("@card_type", string.Empty);
                    cmd.Parameters.AddWithValue("@card_number", string.Empty);
                    cmd.Parameters.AddWithValue("@expiration_month", string.Empty);
                    cmd.Parameters.AddWithValue("@expiration_year", string.Empty);
                    cmd.Parameters.AddWithValue("@name_on_Card", string.Empty);
                    cmd.Parameters.AddWithValue("@security_code", string.Empty);
                    cmd.Parameters.AddWithValue("@payment_method", bankAccount.PaymentMethod);
                    cmd.Parameters.AddWithValue("@customer_address", string.Empty);
                    cmd.Parameters.AddWithValue("@customer_postal", string.Empty);
                    cmd.Parameters.AddWithValue("@last_four", string.Empty);
                    cmd.Parameters.AddWithValue("@check_number", item.CheckNumber ?? string.Empty);
                    cmd.Parameters.AddWithValue("@ach_direct_token", bankAccount.Token ?? string.Empty);
                }

                cmd.Parameters.AddWithValue("@merchant_id", item.MerchantId);
                cmd.Parameters.AddWithValue("@is_Sale", item.IsSale.ToYN());
                cmd.Parameters.AddWithValue("@is_credit", item.IsCredit.ToYN());

                // The new id comes back through an output parameter, which gets no value until
                // ExecuteNonQuery has run.
                var p = cmd.Parameters.Add("@ach_id", SqlDbType.Int);
                p.Direction = ParameterDirection.Output;

                cn.Open();
                cmd.ExecuteNonQuery();
                // The direct cast requires the procedure to set the id; a DBNull result would
                // throw InvalidCastException here, unlike AddAchInvoice, which maps it to -1.
                item.Id = (int)cmd.Parameters["@ach_id"].Value;
            }

            return item.Id;
        }

        /// <summary>
        /// Rewrites every stored column of an existing row, matched by item.Id. Unlike Add, it also
        /// sends void details, the AVS response and the second response.
        /// </summary>
        public void Update(Transaction item)
        {
            // We need to check the dates for the minDate condition
            // as SQL server will redefined the value if any date is 0 or minDate.
            // minDate cannot be used.
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Upd", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@ach_id", item.Id);
                cmd.Parameters.AddWithValue("@customer_number", item.CustomerNumber);
                cmd.Parameters.AddWithValue("@description", item.Description ?? string.Empty);
                cmd.Parameters.AddWithValue("@credit_card", item.CreditCard.ToYN());
                cmd.Parameters.AddWithValue("@type_uaim", ((char) item.TypeUIAM).ToString());
                // Here the misc account and category codes are passed without null replacement,
                // where Add replaces them with empty strings.
                cmd.Parameters.AddWithValue("@misc_account_code", item.MiscellaneousAccount);
                cmd.Parameters.AddWithValue("@amount", item.Amount);
                cmd.Parameters.AddWithValue("@submitted", item.Submitted.ToYN());
                cmd.Parameters.AddWithValue("@submit_Date", item.SubmittedDate.MinDate());
                cmd.Parameters.AddWithValue("@batch_code", item.BatchCode ?? string.Empty);
                cmd.Parameters.AddWithValue("@usercode", item.UserCode ?? "QualelixEFT");
                cmd.Parameters.AddWithValue("@ready_to_post", item.ReadyToPost.ToYN());
                cmd.Parameters.AddWithValue("@response_type", item.Response?.Type ?? string.Empty);
                cmd.Parameters.AddWithValue("@response_code", item.Response?.Code ?? string.Empty);
                cmd.Parameters.AddWithValue("@posted", item.Posted.ToYN());
                cmd.Parameters.AddWithValue("@hold_date", item.HoldDate.MinDate());
                cmd.Parameters.AddWithValue("@category_code", item.Category);

                // Description codes
                cmd.Parameters.AddWithValue("@batch_or_live", item.BatchOrLive);

                // Store processor's response details
                cmd.Parameters.AddWithValue("@authorization_code", item.AuthorizationCode);
                cmd.Parameters.AddWithValue("@trace_number", item.TraceNumber);

                // Deal with cc/bank details
                if (item.CreditCard)
                {
                    // The same as-cast rule as in Add applies: the CreditCard flag must match the
                    // PaymentInfo subtype.
                    var creditCard = item.PaymentInfo as CreditCardInfo;
                    cmd.Parameters.AddWithValue("@bankname", "N/A");
                    cmd.Parameters.AddWithValue("@bank_account", string.Empty);
                    cmd.Parameters.AddWithValue("@bank_account_name", string.Empty);
                    cmd.Parameters.AddWithValue("@checking_or_savings", string.Empty);
                    cmd.Parameters.AddWithValue("@card_type", creditCard.CardType);
                    cmd.Parameters.AddWithValue("@card_number", creditCard.EncryptedNumber);
                    cmd.Parameters.AddWithValue("@expiration_month", creditCard.ExpirationMonth);
                    cmd.Parameters.AddWithValue("@expiration_year", creditCard.ExpirationYear);
                    cmd.Parameters.AddWithValue("@name_on_Card", creditCard.AccountName);
                    cmd.Parameters.AddWithValue("@security_code", string.Empty);
                    cmd.Parameters.AddWithValue("@payment_method", creditCard.PaymentMethod);
                    cmd.Parameters.AddWithValue("@customer_address", creditCard.Address);
                    cmd.Parameters.AddWithValue("@customer_postal", creditCard.PostalCode);
                    // Void flag and message are bound inside each branch. The card branch passes
                    // VoidReason as is, while the bank branch replaces null with an empty string.
                    cmd.Parameters.AddWithValue("@voided", item.Voided.ToYN());
                    cmd.Parameters.AddWithValue("@void_message", item.VoidReason);
                    cmd.Parameters.AddWithValue("@last_four", creditCard.LastFourDigits);
                    cmd.Parameters.AddWithValue("@check_number", string.Empty);
                }
                else
                {
                    var bankAccount = item.PaymentInfo as BankPaymentInfo;
                    cmd.Parameters.AddWithValue("@bankname", bankAccount.BankCode);
                    cmd.Parameters.AddWithValue("@bank_account", bankAccount.EncryptedNumber);
                    cmd.Parameters.AddWithValue("@bank_account_name", bankAccount.AccountName);
                    cmd.Parameters.AddWithValue("@checking_or_savings", bankAccount.SavingsOrChecking);
                    cmd.Parameters.AddWithValue("@card_type", string.Empty);
                    cmd.Parameters.AddWithValue("@card_number", string.Empty);
                    cmd.Parameters.AddWithValue("@expiration_month", string.Empty);
                    cmd.Parameters.AddWithValue("@expiration_year", string.Empty);
                    cmd.Parameters.AddWithValue("@name_on_Card", string.Empty);
                    cmd.Parameters.AddWithValue("@security_code", string.Empty);
                    cmd.Parameters.AddWithValue("@payment_method", bankAccount.PaymentMethod);
                    cmd.Parameters.AddWithValue("@customer_address", string.Empty);
                    cmd.Parameters.AddWithValue("@customer_postal", string.Empty);
                    cmd.Parameters.AddWithValue("@voided", item.Voided.ToYN());
                    cmd.Parameters.AddWithValue("@void_message", item.VoidReason ?? string.Empty);
                    // Bank updates send the account's last four digits, while Add sends an empty
                    // string for bank rows.
                    cmd.Parameters.AddWithValue("@last_four", bankAccount.LastFourDigits);
                    cmd.Parameters.AddWithValue("@check_number", item.CheckNumber);
                }

                cmd.Parameters.AddWithValue("@avs_response", item.AvsResponse);
                cmd.Parameters.AddWithValue("@second_response_code", item.SecondResponse?.Code ?? string.Empty);
                cmd.Parameters.AddWithValue("@second_response_type", item.SecondResponse?.Type ?? string.Empty);
                // The cast to object gives both sides of ?? a common type. A missing
                // SecondResponse then sends DBNull, while an existing one sends its Date,
                // including the default value when no date was assigned.
                cmd.Parameters.AddWithValue("@second_response_date", (object) item.SecondResponse?.Date ?? DBNull.Value);
                // The token is read from the PaymentInfo base type, so PaymentInfo must not be
                // null even though the branch above already used it.
                cmd.Parameters.AddWithValue("@ach_direct_token", item.PaymentInfo.Token);
                cmd.Parameters.AddWithValue("@merchant_id", item.MerchantId);

                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        #region Invoice line items

        /// <summary>
        /// Adds an invoice line to the given transaction and returns the new line id, or -1 when
        /// the output parameter comes back null or DBNull. Example: a procedure that inserts
        /// nothing and leaves the id unset gives -1 rather than an exception.
        /// </summary>
        public int AddAchInvoice(int achId, int invoiceNumber, decimal invoiceAmount)
        {
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Invoice_Add", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@invoice_number", invoiceNumber);
                cmd.Parameters.AddWithValue("@amount", invoiceAmount);

                var p = cmd.Parameters.Add("@ach_invoice_id", SqlDbType.Int);
                p.Direction = ParameterDirection.Output;

                cn.Open();
                cmd.ExecuteNonQuery();

                // Each of the two null checks maps to -1, so callers can test one sentinel value.
                return cmd.Parameters["@ach_invoice_id"].Value == null
                    ? -1
                    : cmd.Parameters["@ach_invoice_id"].Value == DBNull.Value
                        ? -1
                        : (int) cmd.Parameters["@ach_invoice_id"].Value;
            }
        }

        /// <summary>
        /// Replaces all fields of an existing invoice line, found by its own id, including the
        /// deposit check detail link that ties it to the deposit record.
        /// </summary>
        public void UpdateAchInvoice(int achInvoiceId, int achId, int invoiceNumber, decimal invoiceAmount, int depositCheckDetailId)
        {
            // Update the QUALELIX deposit check detail with the id
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Invoice_Upd", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@ach_invoice_id", achInvoiceId);
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@invoice_number", invoiceNumber);
                cmd.Parameters.AddWithValue("@amount", invoiceAmount);
                cmd.Parameters.AddWithValue("@deposit_check_detail_id", depositCheckDetailId);

                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes one invoice line by id. No row count is checked, so an unknown id returns
        /// quietly.
        /// </summary>
        public void DeleteAchInvoice(int achInvoiceId)
        {
            // Remove it from the database
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Invoice_Del", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@ach_invoice_id", achInvoiceId);

                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Acut update/misc function

        /// <summary>
        /// The true result does not depend on the outcome; a failure surfaces only as an exception
        /// from Open or ExecuteNonQuery. The same applies to the other bool-returning methods in
        /// this region.
        /// </summary>
        public bool UpdateToken(int achId, string token)
        {
            // Update previous, incorrect or otherwise invalid token
            // with new one.
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_Update_Token", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@new_token", token);
                cn.Open();
                cmd.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Records the void in the database only, with the given user code; the in-memory
        /// Transaction and its Voided flag are not touched.
        /// </summary>
        public bool VoidTransaction(int achId, string userCode)
        {
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_VoidTransaction", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@user_code", userCode);
                cn.Open();
                cmd.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// Marks the transaction inactive by id through its own procedure, separate from voiding;
        /// like the others it returns true once the call completes.
        /// </summary>
        public bool InactivateTransaction(int achId)
        {
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_AchTransactionInactivate", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cn.Open();
                cmd.ExecuteNonQuery();
            }

            return true;
        }


        /// <summary>
        /// Only the first character of ResponseType is sent, so a null or empty ResponseType throws
        /// before the database is reached. The readyToPost comparison is exact and case-sensitive:
        /// "Y" gives true, while "y" or "Yes" give false.
        /// </summary>
        public void UpdateTransactionResponse(int achId, TransactionResult result, string readyToPost, string cardType, string traceNumber, string lastFour, string expMonth, string expYear)
        {
            // Update response with authorisation
            Response(achId, result.ResponseType[0], result.ResponseCode, readyToPost == "Y", result.AuthCode, traceNumber, cardType, lastFour, expMonth, expYear);

        }
        /// <summary>
        /// Goes through the Transaction overload of Response, so the object's first or second
        /// response slot is updated and null card fields become empty strings.
        /// </summary>
        public void UpdateTransactionResponse(Transaction trans, TransactionResult result, string readyToPost, string cardType, string traceNumber, string lastFour, string expMonth, string expYear)
        {
            // Update response with authorisation
            Response(trans, result.ResponseType[0], result.ResponseCode, readyToPost == "Y", result.AuthCode, traceNumber, cardType, lastFour, expMonth, expYear);

        }

        /// <summary>
        /// Uses inline parameterized SQL instead of a stored procedure and sets the status text to
        /// SETTLED along with the date. An id with no matching row updates nothing and raises no
        /// error.
        /// </summary>
        public void UpdateTransactionSettled(int achId, DateTime settledDate)
        {
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("UPDATE dbo.AR_ACH SET SettledDate = @Settled_Date, Trans_Status = 'SETTLED' WHERE ACH_Id = @ACH_Id;", cn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ACH_Id", achId);
                cmd.Parameters.AddWithValue("@Settled_Date", settledDate);
                cn.Open();
                cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// The submitted flag arrives as a string and is passed as given, without the ToYN
        /// conversion used for boolean flags elsewhere.
        /// </summary>
        public void UpdateTransactionSubmitted(int achId, string submitted, string transReference, string transStatus, string transMessage)
        {
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_Trans_Submitted", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@Submitted", submitted);
                cmd.Parameters.AddWithValue("@trans_reference", transReference);
                cmd.Parameters.AddWithValue("@trans_status", transStatus);
                cmd.Parameters.AddWithValue("@trans_message", transMessage);
                cn.Open();
                cmd.ExecuteNonQuery();
            }

        }

        // Update card details in 'Qs' pending.transaction when orig. transaction that spawned it changes (cc/hold date)
        public bool UpdateCreditCardDetails(int achId, int creditCardId, string description, DateTime holdDate)
        {
            // Sends the card record id, description and hold date to a dedicated procedure, keyed
            // by the transaction id; no other transaction fields are written.
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_Transaction_CC_Update", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@customerCCId", creditCardId);
                cmd.Parameters.AddWithValue("@description", description);
                cmd.Parameters.AddWithValue("@holdDate", holdDate);
                cn.Open();
                cmd.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// The bank counterpart of UpdateCreditCardDetails, with the same parameters apart from the
        /// bank record id.
        /// </summary>
        public bool UpdateBankDetails(int achId, int bankId, string description, DateTime holdDate)
        {
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_Transaction_Bank_Update", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@customerBankId", bankId);
                cmd.Parameters.AddWithValue("@description", description);
                cmd.Parameters.AddWithValue("@holdDate", holdDate);
                cn.Open();
                cmd.ExecuteNonQuery();
            }

            return true;
        }


        #endregion

        #region Refunded transactions

        /// <summary>
        /// Records a refund and returns the procedure's message, which is read from an output
        /// parameter sized to 200 characters.
        /// </summary>
        public string RefundTransaction(int achId, decimal refundAmount, string authCode, string status, string reference, string message, string userCode)
        {
            using (var cn = new SqlConnection(_ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_Trans_Refund", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@achId", achId);
                cmd.Parameters.AddWithValue("@refundAmt", refundAmount);
                cmd.Parameters.AddWithValue("@authCode", authCode);
                cmd.Parameters.AddWithValue("@tranStatus", status);
                cmd.Parameters.AddWithValue("@tranRef", reference);
                cmd.Parameters.AddWithValue("@tranMsg", message);
                cmd.Parameters.AddWithValue("@userCode", userCode);
                // The output parameter is added with an explicit type and size because
                // AddWithValue cannot declare an output parameter.
                cmd.Parameters.Add("@returnMsg", SqlDbType.NVarChar, 200).Direction = ParameterDirection.Output;

                cn.Open();
                cmd.ExecuteNonQuery();

                // A null or DBNull message becomes an empty string, so callers can test for an
                // empty message instead of checking for null.
                return cmd.Parameters["@returnMsg"].Value == null
                    ? string.Empty
                    : cmd.Parameters["@returnMsg"].Value == DBNull.Value
                        ? String.Empty
                        : (string) cmd.Parameters["@returnMsg"].Value;
            }
        }

        #endregion
    }
}
