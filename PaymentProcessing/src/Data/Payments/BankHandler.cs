/*
 * Reads and writes customer bank-account rows in SQL Server, mostly through stored procedures, and
 * maps reader columns by ordinal onto BankPaymentInfo. Each method opens and disposes its own
 * connection, so the only state shared between calls is the connection string and the optional
 * user name. Fetch creates an item holding just the id and lets Refresh fill it, and Delete(int)
 * relies on Fetch so the delete can be logged with the row's details. Add, Update and Delete write
 * an EditLog entry only after their database call returns. VerifyBank checks the bank table and
 * registers the code when it is missing.
 */
using PaymentProcessing.Data.Customers;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models.Payments;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Data.Payments
{
    public class BankHandler : IDataHandler<BankPaymentInfo>
    {
        private readonly string _connectionString;
        /// <summary>
        /// Name recorded in the edit log; when it is null, LogEdit falls back to
        /// EditLog.DefaultUser.
        /// </summary>
        private readonly string _QualelixUser;

        public BankHandler(string connectionString, string qualelixUser = null)
        {
            _connectionString = connectionString;
            _QualelixUser = qualelixUser;
        }

        /// <summary>
        /// Returns the customer's bank rows that carry a non-empty token, or an empty list when
        /// there are none.
        /// </summary>
        public IList<BankPaymentInfo> GetCustomerBanks(string customerNumber)
        {
            var banks = new List<BankPaymentInfo>();
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("dbo.Customer_Banks_Get", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // A CommandTimeout of 0 makes SqlCommand wait with no time limit.
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@Customer_Number", customerNumber);

                conn.Open();
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Columns are read by ordinal, so the procedure's column order must match.
                        // Ordinal 1 is not read, and CustomerNumber comes from the argument.
                        // GetString, GetInt32 and GetDouble throw on a database null, so any null
                        // in these columns stops the whole read.
                        var bank = new BankPaymentInfo
                        {
                            Id = rd.GetInt32(0),
                            CustomerNumber = customerNumber,
                            BankCode = rd.GetString(2),
                            EncryptedNumber = rd.GetString(3),
                            PrenoteRequired = rd.GetYN(4),
                            PrenoteDone = rd.GetYN(5),
                            AccountType = (rd.GetString(6) == "C" ? BankAccountType.Checking : BankAccountType.Saving),
                            PaymentMethod = rd.GetString(7),
                            AccountName = rd.GetString(8),
                            UseForAutoProcess = rd.GetYN(9),
                            AutoProcessDay = rd.GetInt32(10),
                            LastFourDigits = rd.GetString(11),
                            Scanned = rd.GetYN(12),
                            Token = rd.GetString(13),
                            UseForNonRecurAuto = rd.GetYN(14),
                            MaxNonRecurAmount = rd.GetDouble(15),
                            DaysPastInvoiceToHold = rd.GetInt32(16),
                            CustomerBillId = rd.GetInt32(17)
                        };

                        // Rows without a token are dropped after they are built, so callers only
                        // ever see tokenized accounts.
                        if (bank.Token.IsNullOrEmpty()) continue;

                        banks.Add(bank);
                    }
                }
            }

            return banks;
        }

        /// <summary>
        /// When no row matches, or id is zero or less, the returned item still exists but carries
        /// only the Id it was given.
        /// </summary>
        public BankPaymentInfo Fetch(int id)
        {
            var item = new BankPaymentInfo { Id = id };
            Refresh(item);

            return item;
        }

        public void Refresh(BankPaymentInfo item)
        {
            // A non-positive id marks an item that was never saved, so there is nothing to load.
            if (item.Id <= 0) return;

            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("dbo.Customer_Bank_Refresh", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@Customer_Bank_Id", item.Id);

                conn.Open();
                using (var rd = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // With no row the item is left as it was, and no error is raised.
                    if (!rd.Read()) return;

                    // This procedure's layout differs from Customer_Banks_Get: ordinal 0 is the
                    // customer number and 1 the bank code. Ordinal 2 is skipped.
                    item.CustomerNumber = rd.GetString(0);
                    item.BankCode = rd.GetString(1);
                    item.EncryptedNumber = rd.GetString(3);
                    item.PrenoteRequired = rd.GetYN(4);
                    item.PrenoteDone = rd.GetYN(5);
                    item.AccountType = (rd.GetString(6) == "C" ? BankAccountType.Checking : BankAccountType.Saving);
                    item.PaymentMethod = rd.GetString(7);
                    item.AccountName = rd.GetString(8);
                    item.UseForAutoProcess = rd.GetYN(9);
                    item.AutoProcessDay = rd.GetInt32(10);
                    item.LastFourDigits = rd.GetString(11);
                    item.Scanned = rd.GetYN(12);
                    item.Token = rd.GetString(13);
                    item.UseForNonRecurAuto = rd.GetYN(14);
                    item.MaxNonRecurAmount = rd.GetDouble(15);
                    item.DaysPastInvoiceToHold = rd.GetInt32(16);
                    item.CustomerBillId = rd.GetInt32(17);
                }
            }
        }

        /// <summary>
        /// Inserts the row, writes the new id back onto the item, logs the add and returns the id.
        /// </summary>
        public int Add(BankPaymentInfo item)
        {
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("dbo.Customer_Bank_Add", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@Customer_Number", item.CustomerNumber);
                cmd.Parameters.AddWithValue("@Bank_Code", item.BankCode);
                // The plain account number is always sent as an empty string, so only the token
                // and last four digits identify the account.
                cmd.Parameters.AddWithValue("@account_number", "");
                cmd.Parameters.AddWithValue("@prenote_required", item.PrenoteRequired.ToYN());
                cmd.Parameters.AddWithValue("@prenote_done", item.PrenoteDone.ToYN());
                cmd.Parameters.AddWithValue("@checking_or_savings", item.SavingsOrChecking);
                cmd.Parameters.AddWithValue("@payment_method", item.PaymentMethod);
                cmd.Parameters.AddWithValue("@bank_account_name", item.AccountName);
                cmd.Parameters.AddWithValue("@auto_process", item.UseForAutoProcess.ToYN());
                cmd.Parameters.AddWithValue("@auto_day", item.AutoProcessDay);
                cmd.Parameters.AddWithValue("@last_four", item.LastFourDigits);
                cmd.Parameters.AddWithValue("@scanned", item.Scanned.ToYN());
                cmd.Parameters.AddWithValue("@ach_direct_token", item.Token);
                cmd.Parameters.AddWithValue("@UsedForNonRecurAuto", item.UseForNonRecurAuto.ToYN());
                cmd.Parameters.AddWithValue("@MaxNonRecurAmount", item.MaxNonRecurAmount);
                cmd.Parameters.AddWithValue("@days_past_invoice_to_hold", item.DaysPastInvoiceToHold);
                cmd.Parameters.AddWithValue("@customer_bill_id", item.CustomerBillId);
                // The procedure reports the new key through this output parameter. Its value can
                // only be read after ExecuteNonQuery.
                cmd.Parameters.Add("@customer_bank_id", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();
                item.Id = (int)cmd.Parameters["@customer_bank_id"].Value;
            }

            // Logging runs after the connection is disposed. If the insert throws, nothing is
            // logged.
            LogEdit(item, EditType.Add);

            return item.Id;
        }

        /// <summary>
        /// Sends the same fields as Add except Scanned, which is not among these parameters. Items
        /// with a non-positive id are ignored.
        /// </summary>
        public void Update(BankPaymentInfo item)
        {
            if (item.Id <= 0) return;

            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("dbo.Customer_Bank_Upd", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@customer_bank_id", item.Id);
                cmd.Parameters.AddWithValue("@Customer_Number", item.CustomerNumber);
                cmd.Parameters.AddWithValue("@Bank_Code", item.BankCode);
                cmd.Parameters.AddWithValue("@account_number", "");
                cmd.Parameters.AddWithValue("@prenote_required", item.PrenoteRequired.ToYN());
                cmd.Parameters.AddWithValue("@prenote_done", item.PrenoteDone.ToYN());
                cmd.Parameters.AddWithValue("@checking_or_savings", item.SavingsOrChecking);
                cmd.Parameters.AddWithValue("@payment_method", item.PaymentMethod);
                cmd.Parameters.AddWithValue("@bank_account_name", item.AccountName);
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

            LogEdit(item, EditType.Update);
        }

        /// <summary>
        /// A null or empty token is a no-op. Otherwise the token is stored and Account_Number is
        /// blanked in the same statement. No command timeout is set and no edit log entry is
        /// written.
        /// </summary>
        public void UpdateToken(int bankAccountId, string token)
        {
            if (token.IsNullOrEmpty()) return;
            const string stmt = "update AR_Customer_Bank set ACH_Direct_Token = @token, Account_Number = '' where Customer_Bank_Id = @id";

            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(stmt, conn))
            {
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@token", token);
                cmd.Parameters.AddWithValue("@id", bankAccountId);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes by id, then logs and clears the item. A non-positive id does nothing.
        /// </summary>
        public void Delete(BankPaymentInfo info)
        {
            if (info.Id <= 0) return;

            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("dbo.Customer_Bank_Del", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;

                cmd.Parameters.AddWithValue("@customer_bank_id", info.Id);

                conn.Open();
                cmd.ExecuteNonQuery();
            }

            LogEdit(info, EditType.Delete);
            // Clear has to come after LogEdit, because the log message reads AccountType and
            // CustomerNumber from the item.
            info.Clear();
        }

        /// <summary>
        /// Loads the row first so the log entry gets its customer number and account type. If the
        /// row is missing, Fetch returns an item with only the id, and the delete procedure still
        /// runs with it.
        /// </summary>
        public void Delete(int bankId)
        {
            if (bankId <= 0) return;

            var bank = Fetch(bankId);
            Delete(bank);
        }

        public bool IsBankOnFile(string bankCode)
        {
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM dbo.AR_Bank WHERE [Code] = @bank_code", conn))
            {
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@bank_code", bankCode);

                conn.Open();
                // Only a count of exactly 1 counts as on file. For example, a count of 0 or of 2
                // both return false. A null scalar is treated as 0.
                return (int)(cmd.ExecuteScalar() ?? 0) == 1;
            }
        }

        public bool VerifyBank(string bankCode)
        {
            // The || short-circuits, so RegisterBank runs only when the code is not already on
            // file.
            return IsBankOnFile(bankCode) || RegisterBank(bankCode);
        }

        /// <summary>
        /// The routing number is used as the bank code, description, routing number and account
        /// code alike, with fixed defaults for the other columns.
        /// </summary>
        internal bool RegisterBank(string routingNumber)
        {
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("dbo.Bank_Add", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                
                cmd.Parameters.AddWithValue("@bank_code",         routingNumber);
                cmd.Parameters.AddWithValue("@description",       routingNumber);
                cmd.Parameters.AddWithValue("@routing_number",    routingNumber);
                cmd.Parameters.AddWithValue("@account_code",      routingNumber);
                cmd.Parameters.AddWithValue("@next_check",        0);
                cmd.Parameters.AddWithValue("@customerbank",      "Y");
                cmd.Parameters.AddWithValue("@check_form",        "");
                cmd.Parameters.AddWithValue("@base_currency",     "Base"); 
                cmd.Parameters.Add("@Bank_Id", SqlDbType.Int).Direction = ParameterDirection.Output;
                
                conn.Open();
                cmd.ExecuteNonQuery();
                // Returns true only when the new Bank_Id is greater than 1. An id of 1 reads as
                // false.
                return ((int) cmd.Parameters["@Bank_Id"].Value) > 1;
            }
        }

        /// <summary>
        /// Builds a short message from the account type and last four digits. The delete message
        /// leaves the digits out.
        /// </summary>
        private void LogEdit(BankPaymentInfo info, EditType editType)
        {
            string editInfo = null;

            switch (editType)
            {
                case EditType.Add:
                    editInfo = "Added Bank Account " + info.AccountType + " - " + info.LastFourDigits;
                    break;
                case EditType.Delete:
                    editInfo = "Deleted Bank Account " + info.AccountType;
                    break;
                case EditType.Update:
                    editInfo = "Updated Bank Account " + info.AccountType + " - " + info.LastFourDigits;
                    break;
            }

            // The entry is keyed to the AR_Customer table by Customer_Number. The remaining
            // arguments are passed as empty or null.
            EditLog.Add(_connectionString, _QualelixUser ?? EditLog.DefaultUser, "AR_Customer", editType, "Customer_Number", info.CustomerNumber, editInfo, string.Empty, null, null, null);
        }
    }
}
