/*
 * Reads and writes customer credit card rows in SQL Server, mostly through stored procedures, and
 * writes an edit-log entry after each add, update or delete. Each database call opens its own
 * connection and closes it before the method returns, except ReaderByToken, which hands an open
 * reader to its caller and ties the connection's lifetime to that reader. Lookups by customer, by
 * id and by token fill CreditCardInfo objects from fixed column ordinals, so those ordinals must
 * match the procedures and the inline query. Every insert and update passes the card type through
 * NormalizeCardType and sends an empty string for card number and security code. UpdateToken and
 * Delete(int) load the current row with Fetch before changing it.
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
    /// All Payment-related functionality for querying credit cards of a customer, based on that customer's ID.
    /// </summary>
    public class CreditCardHandler : IDataHandler<CreditCardInfo>
    {
        /// <summary>
        /// Used to open every connection in this class, and also handed to the edit log in LogEdit.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// User name recorded on edit-log entries; when null, LogEdit falls back to
        /// EditLog.DefaultUser.
        /// </summary>
        private readonly string _QualelixUser;

        /// <summary>
        /// The user argument is optional, so a handler built with only a connection string logs
        /// edits under the default edit-log user.
        /// </summary>
        public CreditCardHandler(string connectionString, string qualelixUser = null)
        {
            _connectionString = connectionString;
            _QualelixUser = qualelixUser;
        }

        /// <summary>
        /// Returns every card of the given customer that has a token, read from
        /// dbo.Customer_CCs_Get; a customer with no cards, or only tokenless ones, yields an empty
        /// list rather than null.
        /// </summary>
        public IList<CreditCardInfo> GetCustomerCards(string customerNumber)
        {
            var ccList = new List<CreditCardInfo>();

            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand("dbo.Customer_CCs_Get", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // A CommandTimeout of 0 makes ADO.NET wait without limit, the same setting every
                // command in this class uses.
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@Customer_Number", customerNumber);
                conn.Open();

                using(var reader = cmd.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        // Ordinals follow the procedure's result set; column 1 is skipped and
                        // CustomerNumber is taken from the argument instead, so every row is
                        // tagged with the number that was asked for.
                        var info = new CreditCardInfo
                        {
                            Id = reader.GetInt32(0),
                            CustomerNumber = customerNumber,
                            CardType = reader.GetString(2),
                            EncryptedNumber = reader.GetString(3),
                            ExpirationMonth = reader.GetString(4),
                            ExpirationYear = reader.GetString(5),
                            AccountName = reader.GetString(6),
                            PaymentMethod = reader.GetString(7),
                            Address = reader.GetString(8),
                            PostalCode = reader.GetString(9),
                            SecurityCode = reader.GetString(10),
                            UseForAutoProcess = reader.GetYN(11),
                            AutoProcessDay = reader.GetInt32(12),
                            LastFourDigits = reader.GetString(13),
                            Token = reader.GetString(14),
                            UseForNonRecurAuto = reader.GetYN(15),
                            MaxNonRecurAmount = reader.GetDouble(16),
                            DaysPastInvoiceToHold = reader.GetInt32(17),
                            CustomerBillId = reader.GetInt32(18),
                        };

                        if(info.Token.IsNullOrEmpty())
                            continue; // Don't include cards w/o tokens.

                        ccList.Add(info);
                    }
                }
            }

            return ccList;
        }

        /// <summary>
        /// Returns an open reader over every card row whose ACH_Direct_Token equals the given
        /// token, joined to its customer and payment method code; the caller must dispose the
        /// reader, which also closes the connection.
        /// </summary>
        public IDataReader ReaderByToken(string token)
        {
            SqlConnection conn = new SqlConnection(_connectionString);
            // The first nineteen columns are in the order Refresh(IDataRecord, ...) reads them,
            // ordinals 0 to 18; Merchant_Id and Customer_Id come after and are not read there.
            // ISNULL gives the two non-recurring columns 'N' and 0 when the row holds null, so
            // GetYN and GetDouble receive a value.
            using(var comm =
new SqlCommand(
@"SELECT cc.Customer_CC_Id, cu.Customer_Number, cc.Card_Type, cc.Card_Number, cc.Expiration_Month, cc.Expiration_Year, cc.Account_Name,
pm.Payment_Method_Code, cc.Customer_Address, cc.Customer_PostalCode, cc.Security_Code, cc.UsedForAutoProcess, cc.Auto_Process_Day,
cc.Last_Four_Digits, cc.ACH_Direct_Token, UsedForNonRecurAuto = ISNULL(cc.UsedForNonRecurAuto,'N'), MaxNonRecurAmount = ISNULL(cc.MaxNonRecurAmount,0),
Days_Past_Invoice_To_Hold, cc.Customer_Bill_Id, Merchant_Id, cc.Customer_Id
FROM dbo.AR_Customer_CC cc
INNER JOIN AR_Customer cu ON cc.Customer_Id = cu.Customer_Id
INNER JOIN dbo.AR_Payment_Method pm ON cc.Payment_Method_Id = pm.Payment_Method_Id
WHERE cc.ACH_Direct_Token = @token
", conn))
            {
                comm.CommandTimeout = 0;
                comm.Parameters.AddWithValue("@token", token);
                conn.Open();

                // CloseConnection makes disposing the returned reader close the connection too;
                // the using block here disposes only the command, leaving the connection open for
                // the reader.
                return comm.ExecuteReader(CommandBehavior.CloseConnection);
            }
        }

        /// <summary>
        /// Builds one CreditCardInfo per row of ReaderByToken, so several cards sharing a token all
        /// come back and an unknown token gives an empty list. Unlike GetCustomerCards, no row is
        /// dropped for lacking a token.
        /// </summary>
        public IList<CreditCardInfo> FindCardByToken(string token)
        {
            IList<CreditCardInfo> cards = new List<CreditCardInfo>();
            
            using(IDataReader reader = ReaderByToken(token))
            {
                while(reader.Read())
                {
                    CreditCardInfo cc = new CreditCardInfo();
                    Refresh(reader, cc);
                    cards.Add(cc);
                }
            }

            return cards;
        }

        /// <summary>
        /// Sets only the id and lets Refresh(CreditCardInfo) load the rest; for an id of zero or
        /// less, or one with no row, the result carries that id and whatever a new CreditCardInfo
        /// holds elsewhere.
        /// </summary>
        public CreditCardInfo Fetch(int id)
        {
            CreditCardInfo cc = new CreditCardInfo();
            cc.Id = id;
            Refresh(cc);
            return cc;
        }

        /// <summary>
        /// Copies ordinals 0 to 18 of a ReaderByToken row into the item, overwriting every mapped
        /// field including Id and CustomerNumber.
        /// </summary>
        protected void Refresh(IDataRecord record, CreditCardInfo item)
        {
            item.Id = record.GetInt32(0);
            item.CustomerNumber = record.GetString(1);
            item.CardType = record.GetString(2);
            item.EncryptedNumber = record.GetString(3);
            item.ExpirationMonth = record.GetString(4);
            item.ExpirationYear = record.GetString(5);
            item.AccountName = record.GetString(6);
            item.PaymentMethod = record.GetString(7);
            item.Address = record.GetString(8);
            item.PostalCode = record.GetString(9);
            item.SecurityCode = record.GetString(10);
            item.UseForAutoProcess = record.GetYN(11);
            item.AutoProcessDay = record.GetInt32(12);
            item.LastFourDigits = record.GetString(13);
            item.Token = record.GetString(14);
            item.UseForNonRecurAuto = record.GetYN(15);
            item.MaxNonRecurAmount = record.GetDouble(16);
            item.DaysPastInvoiceToHold = record.GetInt32(17);
            item.CustomerBillId = record.GetInt32(18);
        }

        /// <summary>
        /// Reloads an item by its Id from dbo.Customer_CC_Refresh; that procedure returns no id
        /// column, so its ordinals sit one lower than in Refresh(IDataRecord, ...), starting with
        /// the customer number at 0.
        /// </summary>
        public void Refresh(CreditCardInfo item)
        {
            // Ids of zero or less have no stored row, so the item is left untouched without a
            // database call.
            if(item.Id <= 0)
                return;

            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand("dbo.Customer_CC_Refresh", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@Customer_CC_Id", item.Id);
                conn.Open();

                // SingleRow asks for one row only; if no row comes back the item keeps whatever
                // values it already had.
                using(IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if(reader.Read())
                    {
                        item.CustomerNumber = reader.GetString(0);
                        item.CardType = reader.GetString(1);
                        item.EncryptedNumber = reader.GetString(2);
                        item.ExpirationMonth = reader.GetString(3);
                        item.ExpirationYear = reader.GetString(4);
                        item.AccountName = reader.GetString(5);
                        item.PaymentMethod = reader.GetString(6);
                        item.Address = reader.GetString(7);
                        item.PostalCode = reader.GetString(8);
                        item.SecurityCode = reader.GetString(9);
                        item.UseForAutoProcess = reader.GetYN(10);
                        item.AutoProcessDay = reader.GetInt32(11);
                        item.LastFourDigits = reader.GetString(12);
                        item.Token = reader.GetString(13);
                        item.UseForNonRecurAuto = reader.GetYN(14);
                        item.MaxNonRecurAmount = reader.GetDouble(15);
                        item.DaysPastInvoiceToHold = reader.GetInt32(16);
                        item.CustomerBillId = reader.GetInt32(17);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the card through dbo.Customer_CC_Add, copies the generated id back into item.Id,
        /// then logs the addition and returns that id.
        /// </summary>
        public int Add(CreditCardInfo item)
        {
            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand("dbo.Customer_CC_Add", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@Customer_Number", item.CustomerNumber);

                // normalize the card type if we get "long form" card type names
                cmd.Parameters.AddWithValue("@card_type", NormalizeCardType(item.CardType));

                // Card number and security code are sent as empty strings, so the encrypted number
                // and security code on the item are not written; the token and last four digits
                // are what get stored.
                cmd.Parameters.AddWithValue("@card_number", "");
                cmd.Parameters.AddWithValue("@expiration_month", item.ExpirationMonth);
                cmd.Parameters.AddWithValue("@expiration_year", item.ExpirationYear);
                cmd.Parameters.AddWithValue("@account_name", item.AccountName);
                cmd.Parameters.AddWithValue("@payment_method", item.PaymentMethod);
                cmd.Parameters.AddWithValue("@customer_address", item.Address);
                cmd.Parameters.AddWithValue("@customer_postalcode", item.PostalCode);
                cmd.Parameters.AddWithValue("@security_code", string.Empty);
                cmd.Parameters.AddWithValue("@auto_process", item.UseForAutoProcess.ToYN());
                cmd.Parameters.AddWithValue("@auto_day", item.AutoProcessDay);
                cmd.Parameters.AddWithValue("@last_four", item.LastFourDigits);
                cmd.Parameters.AddWithValue("@ach_direct_token", item.Token);
                cmd.Parameters.AddWithValue("@UsedForNonRecurAuto", item.UseForNonRecurAuto.ToYN());
                cmd.Parameters.AddWithValue("@MaxNonRecurAmount", item.MaxNonRecurAmount);
                cmd.Parameters.AddWithValue("@days_past_invoice_to_hold", item.DaysPastInvoiceToHold);
                cmd.Parameters.AddWithValue("@customer_bill_id", item.CustomerBillId);
                // The procedure fills this output parameter with the new row's id; it is read only
                // after ExecuteNonQuery completes.
                cmd.Parameters.Add("@customer_cc_id", SqlDbType.Int).Direction = ParameterDirection.Output;
                
                conn.Open();

                cmd.ExecuteNonQuery();
                item.Id = (int)cmd.Parameters["@customer_cc_id"].Value;
            }

            // Logging runs after the connection is disposed, so an insert that throws leaves no
            // log entry.
            LogEdit(item, Customers.EditType.Add);
            return item.Id;
        }

        /// <summary>
        /// Public updates are logged as ordinary edits; only the token-based overload marks them as
        /// done by the account updater service.
        /// </summary>
        public void Update(CreditCardInfo item)
        {
            Update(item, false);
        }

        /// <summary>
        /// Writes every mapped field of the item over the row with its Id through
        /// dbo.Customer_CC_Upd; updateService only changes the wording of the log entry.
        /// </summary>
        protected void Update(CreditCardInfo item, bool updateService)
        {
            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand("dbo.Customer_CC_Upd", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@customer_cc_id", item.Id);
                cmd.Parameters.AddWithValue("@Customer_Number", item.CustomerNumber);

                // normalize the card type if we get "long form" card type names
                cmd.Parameters.AddWithValue("@card_type", NormalizeCardType(item.CardType));

                // As in Add, card number and security code are sent empty.
                cmd.Parameters.AddWithValue("@card_number", "");
                cmd.Parameters.AddWithValue("@expiration_month", item.ExpirationMonth);
                cmd.Parameters.AddWithValue("@expiration_year", item.ExpirationYear);
                cmd.Parameters.AddWithValue("@account_name", item.AccountName);
                cmd.Parameters.AddWithValue("@payment_method", item.PaymentMethod);
                cmd.Parameters.AddWithValue("@customer_address", item.Address);
                cmd.Parameters.AddWithValue("@customer_postalcode", item.PostalCode);
                cmd.Parameters.AddWithValue("@security_code", string.Empty);
                cmd.Parameters.AddWithValue("@auto_process", item.UseForAutoProcess.ToYN());
                cmd.Parameters.AddWithValue("@auto_day", item.AutoProcessDay);
                cmd.Parameters.AddWithValue("@last_four", item.LastFourDigits);
                cmd.Parameters.AddWithValue("@ach_direct_token", item.Token);
                cmd.Parameters.AddWithValue("@UsedForNonRecurAuto", item.UseForNonRecurAuto.ToYN());
                cmd.Parameters.AddWithValue("@MaxNonRecurAmount", item.MaxNonRecurAmount);
                cmd.Parameters.AddWithValue("@days_past_invoice_to_hold", item.DaysPastInvoiceToHold);
                cmd.Parameters.AddWithValue("@customer_bill_id", item.CustomerBillId);

                conn.Open();
                cmd.ExecuteNonQuery();
            }

            LogEdit(item, Customers.EditType.Update, updateService);
        }

        /// <summary>
        /// Applies new expiration, last four digits and token to every stored card whose token
        /// matches, so one incoming update can change several rows, each logged separately. A token
        /// that still matches nothing after the retry below changes nothing.
        /// </summary>
        public void Update(UpdatedCardInfo item)
        {
            IList<CreditCardInfo> cards = FindCardByToken(item.Token);

            // UpdatedCardInfo should never have mth_ in the Token, but having that prefix can happen
            // and it causes 0 records to be found; the card keeps its stored token without the prefix.
            if(cards.Count == 0 && item.Token.Substring(0, 4) == "mth_")
            {
                // Example: "mth_abc" finds no rows, so the token becomes "abc" and is searched
                // again; item.Token itself is changed, so matched cards are saved with the
                // unprefixed value.
                item.Token = item.Token.Substring(4);
                cards = FindCardByToken(item.Token);
            }

            foreach(CreditCardInfo card in cards)
            {
                card.Token = item.Token;
                card.ExpirationMonth = item.ExpirationMonth;
                // The incoming year goes through Right(2) before saving, while the month is copied
                // as given.
                card.ExpirationYear = item.ExpirationYear.Right(2);
                card.LastFourDigits = item.LastFourDigits;
                // Passing true marks the log entry as coming from the account updater service.
                Update(card, true);
            }
        }

        /// <summary>
        /// Replaces only the token: the card is loaded by Fetch and every other field is written
        /// back as read. Empty tokens and non-positive ids return without any database call.
        /// </summary>
        public void UpdateToken(int creditCardId, string token)
        {
            if(token.IsNullOrEmpty())
                return;

            if(creditCardId <= 0)
                return;


            CreditCardInfo cc = this.Fetch(creditCardId);
            cc.Token = token;
            this.Update(cc);
        }

        /// <summary>
        /// Deletes the row through dbo.Customer_CC_Del and logs it; ids of zero or less return
        /// without a call or log entry.
        /// </summary>
        public void Delete(CreditCardInfo info)
        {
            if(info.Id <= 0)
                return;

            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand("dbo.Customer_CC_Del", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@customer_cc_id", info.Id);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            
            // The log is written before Clear so that its detail and customer number still come
            // from the deleted card.
            LogEdit(info, Customers.EditType.Delete);
            info.Clear();
        }

        /// <summary>
        /// Loads the card first so the log entry for the deletion can name its type and customer.
        /// </summary>
        public void Delete(int creditCardId)
        {
            if(creditCardId <= 0)
                return;

            CreditCardInfo cc = this.Fetch(creditCardId);
            this.Delete(cc);
        }

        /// <summary>
        /// Returns card types from AR_Setup_CC sorted by description, either all of them or only
        /// those whose Inactive flag is not 'Y'.
        /// </summary>
        private IList<LookupItem> GetCardTypes(bool includeInactive)
        {
            string comm;
            // Both queries map Inactive 'Y' to bit 1 and anything else to 0, so GetBoolean(3)
            // reads a bit; they differ only in the WHERE filter.
            if (includeInactive)
                comm = "SELECT Id = cc.Card_Id, Code = cc.Card_Code, [Description] = cc.[Description],Inactive = CAST(CASE cc.Inactive WHEN 'Y' THEN 1 ELSE 0 END AS bit) \n" +
                       "FROM [dbo].[AR_Setup_CC] cc ORDER BY cc.[Description];";
            else
                comm = "SELECT Id = cc.Card_Id, Code = cc.Card_Code, [Description] = cc.[Description],Inactive = CAST(CASE cc.Inactive WHEN 'Y' THEN 1 ELSE 0 END AS bit) \n" +
                       "FROM [dbo].[AR_Setup_CC] cc WHERE cc.Inactive <> 'Y' ORDER BY cc.[Description];";

            var list = new List<LookupItem>();
            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand(comm, conn))
            {
                cmd.CommandTimeout = 0;
                conn.Open();

                using(IDataReader reader = cmd.ExecuteReader())
                {
                    // Each row becomes a LookupItem of id, code, description and inactive flag, in
                    // the query's column order.
                    while (reader.Read())
                        list.Add(new LookupItem(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetBoolean(3)));
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a one-line detail and writes an edit-log entry against the AR_Customer table
        /// keyed by the card's customer number, under _QualelixUser or EditLog.DefaultUser when
        /// that is null.
        /// </summary>
        private void LogEdit(CreditCardInfo info, Customers.EditType editType, bool updateService = false)
        {
            // An edit type other than Add, Delete or Update leaves the detail null.
            string detail = null;
            switch(editType)
            {
                case Customers.EditType.Add:
                    detail = "Added Credit Card " + info.CardType + " - " + info.LastFourDigits;
                    break;
                case Customers.EditType.Delete:
                    // The deletion detail names only the card type, without the last four digits.
                    detail = "Deleted Credit Card " + info.CardType;
                    break;
                case Customers.EditType.Update:
                    // The same Update edit type gets a distinct message when the change came
                    // through the token-based Update overload.
                    if (updateService)
                        detail = "The Account Updater service Updated Credit Card " + info.CardType + " - " + info.LastFourDigits;
                    else
                        detail = "Updated Credit Card " + info.CardType + " - " + info.LastFourDigits;
                    break;
            }

            PaymentProcessing.Data.Customers.EditLog.Add(_connectionString, 
                _QualelixUser ?? PaymentProcessing.Data.Customers.EditLog.DefaultUser,
                "AR_Customer", editType, "Customer_Number", info.CustomerNumber, detail, string.Empty, null, null, null);
        }

        /// <summary>
        /// Takes a card type such as "MasterCard" and normalizes it to "MAST" for example,
        /// which is what SQL expects.
        /// </summary>
        internal static string NormalizeCardType(string ct)
        {
            // Matching is done on the upper-cased input, so "MasterCard", "mastercard" and "MC"
            // all return "MAST"; a null card type throws at ToUpper, so callers must supply one.
            string ct_upper = ct.ToUpper();
            switch(ct_upper)
            {
                case "MC":
                case "MASTERCARD":
                case "MASTER CARD":
                    return "MAST";

                case "DISCOVER":
                case "DISCOVER CARD":
                    return "DISC";

                // "AMER" is accepted as input too, so an already-normalized value maps to itself.
                case "AMER":
                case "AMEX":
                case "AMERICANEXPRESS":
                case "AMERICAN EXPRESS":
                    return "AMER";

                case "DINERS":
                case "DINERS CLUB":
                    return "DINE";

                // "JBC" is accepted alongside "JCB" and both give "JCB".
                case "JBC":
                case "JCB":
                case "JCB CARD":
                    return "JCB";

                // Unlisted types pass through upper-cased, for example "Visa" becomes "VISA".
                default:
                    return ct.ToUpper();
            }
        }
    }
}
