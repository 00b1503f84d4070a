/*
 * Reads and writes ACH and card payment rows in the AR_ACH table, along with the invoice links
 * attached to them. Every method is a self-contained database round trip. The only shared state is
 * the connection factory in _db. Reads and the simpler updates build queries through that factory,
 * while the add, update, refund and invoice calls open their own SqlConnection from its
 * ConnectionString. Rows come back mapped onto AchTransaction, AchTransactionDetail or AchInvoice
 * objects. Failure handling differs by method: some report to QualelixEftExceptions.TryEmailError
 * and return an empty, null or false result, one records a problem on a ProcessResult, and the
 * rest let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using PaymentProcessing.Extensions;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Processors;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Properties;
using PaymentProcessing.Utility;
using MelneRex.DalroNia;
using MelneRex.Data;

namespace PaymentProcessing.Data.Processors
{
    /// <summary>
    /// Holds no state besides _db, and no method here relies on another having been called first,
    /// so methods can be called in any order on one instance.
    /// </summary>
    public class ACHTransactionHandler
    {
        /// <summary>
        /// Set only by the constructors and used by every method, either to create queries or, for
        /// the SqlClient-based calls, just to supply ConnectionString.
        /// </summary>
        private readonly IQualelixConnectionFactory _db;

        /// <summary>
        /// Stores the supplied factory as given, with no null check, so a null argument only
        /// surfaces as a NullReferenceException on the first data call. Any exception raised during
        /// the assignment is handed to TryEmailError rather than thrown.
        /// </summary>
        public ACHTransactionHandler(IQualelixConnectionFactory db)
        {
            try
            {
                _db = db;
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex, "", false);
            }
        }

        /// <summary>
        /// Builds a factory from a raw connection string. A null or empty string throws
        /// ArgumentNullException at once, so an instance created this way always has a non-null
        /// _db.
        /// </summary>
        public ACHTransactionHandler(string connectionString)
        {
            if (!String.IsNullOrEmpty(connectionString))
                _db = new QualelixConnectionFactory(connectionString);
            else
                throw new ArgumentNullException("Missing Connection String!");
        }

        /// <summary>
        /// The stored procedure does the filtering and paging; this method passes the filter values
        /// through and then adds a payment method code to each row. It also writes the overall row
        /// count and amount back onto the same filters object, so callers read those totals from
        /// filters after the call. Any exception, whether from the procedure or from a per-row
        /// lookup, is reported to TryEmailError and yields an empty list, which the caller cannot
        /// tell apart from "no matches".
        /// </summary>
        public IList<AchTransaction> GetAchTransactions(AchTransactionFilters filters)
        {
            try
            {
                // Assigned inside the query's using block and returned after it, so
                // ReadTransactions must hand back a fully built list rather than one that still
                // reads from the disposed reader.
                IList<AchTransaction> transactions;
                using (var spGetTransactions = _db.CreateQuery("SEFT_Get_ACHTransactions", CommandType.StoredProcedure))
                {
                    spGetTransactions.AddParameter("BranchID", filters.BranchId, DbType.Int32, ParameterDirection.Input);
                    spGetTransactions.AddParameter("HoldDate", filters.HoldDate, DbType.DateTime, ParameterDirection.Input);
                    spGetTransactions.AddParameter("CreditCard", filters.CreditCard, DbType.String, ParameterDirection.Input);
                    spGetTransactions.AddParameter("MerchantId", filters.MerchantId, DbType.String, ParameterDirection.Input);
                    spGetTransactions.AddParameter("Status", filters.TransactionStatus, DbType.String, ParameterDirection.Input);
                    // ApplyPaging and IncludeInactive reach the procedure as the text 'Y' or 'N'.
                    // IsOrderByDateField, a few lines down, is the only flag passed as a Boolean.
                    spGetTransactions.AddParameter("ApplyPaging", filters.ApplyPaging ? "Y" : "N", DbType.String, ParameterDirection.Input);
                    spGetTransactions.AddParameter("PageNum", filters.PageNum, DbType.Int32, ParameterDirection.Input);
                    spGetTransactions.AddParameter("PageRows", filters.PageRows, DbType.Int32, ParameterDirection.Input);
                    spGetTransactions.AddParameter("IncludeInactive", filters.IncludeInactive ? "Y" : "N", DbType.String, ParameterDirection.Input);
                    // Null where and order-by clauses are sent as empty strings, so the procedure
                    // always receives a value; for example, a WhereClause of null is sent as "".
                    spGetTransactions.AddParameter("FilterWhere", filters.WhereClause ?? "", DbType.String, ParameterDirection.Input);
                    spGetTransactions.AddParameter("OrderByClause", filters.OrderByClause ?? "", DbType.String, ParameterDirection.Input);
                    spGetTransactions.AddParameter("IsOrderByDateField", filters.IsOrderByDateField, DbType.Boolean, ParameterDirection.Input);
                    // The two output parameters are raw SqlParameter objects added straight to
                    // Parameters, beside those created through AddParameter. TotalRows is a 4-byte
                    // int and TotalAmount is a money value.
                    var totalRowsParam = new SqlParameter("TotalRows", SqlDbType.Int, 4) { Direction = ParameterDirection.Output };
                    spGetTransactions.Parameters.Add(totalRowsParam);
                    var totalAmountParam = new SqlParameter("TotalAmount", SqlDbType.Money) { Direction = ParameterDirection.Output };
                    spGetTransactions.Parameters.Add(totalAmountParam);
                    using (var rdr = spGetTransactions.ExecuteReader())
                    {
                        // The whole result set is consumed here. The AchId and IsCreditCard values
                        // on each mapped item drive the lookups further down.
                        transactions = AchTransaction.ReadTransactions(rdr);
                    }
                    // Output values are read only after the inner using block has closed the
                    // reader, because SQL Server fills output parameters only once the result set
                    // is closed. Read inside that block, they would still be empty. A null
                    // TotalRows becomes 0.
                    filters.TotalRows = (int)(totalRowsParam.Value ?? 0);
                    // A DBNull or null amount becomes 0m. Any other value is unboxed as decimal,
                    // which is the type a SqlDbType.Money parameter returns.
                    filters.TotalAmount = totalAmountParam.Value == DBNull.Value ? 0m : (decimal)(totalAmountParam.Value ?? 0m);
                }
                // Bank transactions reach their payment method code through the customer bank row:
                // AR_ACH.Bank_Id joins AR_Customer_Bank, which joins AR_Payment_Method.
                var achPaymentMethodQueryByBank =
                    "select Payment_Method_Code " +
                    "from AR_Payment_Method m " +
                    "join AR_Customer_Bank b on b.Payment_Method_Id = m.Payment_Method_Id " +
                    "join AR_ACH ach on ach.Bank_Id = b.Bank_Id " +
                    "where ACH_Id = @achId";
                // Card transactions instead join the customer card row on the shared
                // ACH_Direct_Token, because no bank id links them.
                var achPaymentMethodQueryByCC =
                     "select Payment_Method_Code " +
                     "from AR_Payment_Method m " +
                     "join AR_Customer_CC b on b.Payment_Method_Id = m.Payment_Method_Id " +
                     "join AR_ACH ach on ach.ACH_Direct_Token = b.ACH_Direct_Token " +
                     "where ACH_Id = @achId";
                // Each returned row costs one extra query; for example, a page of 50 rows means 50
                // lookups after the procedure call.
                foreach (var ach in transactions)
                {
                    // The IsCreditCard value set by ReadTransactions decides which join path is
                    // used for this row.
                    var achPaymentMethodQuery = ach.IsCreditCard ? achPaymentMethodQueryByCC : achPaymentMethodQueryByBank;
                    using (var query = _db.CreateQuery(achPaymentMethodQuery, CommandType.Text))
                    {
                        // Both query texts use the same @achId name, so one AddParameter call
                        // serves either path.
                        query.AddParameter("@achId", ach.AchId, DbType.Int32, ParameterDirection.Input);
                        using (var rdr = query.ExecuteReader())
                        {
                            // When no row comes back, the code is "N/A", which is also the default
                            // handed to ReadString for the column. If several payment methods
                            // match, only the first row read is used.
                            ach.PaymentMethodCode = rdr.Read() ? rdr.ReadString("Payment_Method_Code", "N/A") : "N/A";
                        }
                    }
                }
                return transactions;
            }
            catch (Exception ex)
            {
                // Because TotalRows and TotalAmount are written only after the procedure succeeds,
                // a failure there leaves whatever values the filters object already held.
                QualelixEftExceptions.TryEmailError(ex, "", false);
                return new List<AchTransaction>();
            }
        }

        /// <summary>
        /// Loads one transaction by id through SEFT_Get_ACHTransactionByID and maps every column by
        /// hand. It returns null when no row comes back. Exceptions are not caught here and reach
        /// the caller, unlike in GetAchTransactions.
        /// </summary>
        public AchTransaction GetTransaction(int achId)
        {
            using (var spGetTransaction = _db.CreateQuery("SEFT_Get_ACHTransactionByID", CommandType.StoredProcedure))
            {
                spGetTransaction.AddParameter("achId", achId, DbType.Int32, ParameterDirection.Input);
                using (var dataReader = spGetTransaction.ExecuteReader())
                {
                    // Only the first row is mapped; any further rows are ignored.
                    if (dataReader.Read())
                    {
                        // Null columns fall back to the second argument of each read. Most strings
                        // become "" and flag columns mostly become "N", but Inactive defaults to
                        // "Y", so a row with no Inactive value loads as inactive.
                        var ach = new AchTransaction();
                        ach.AchId = dataReader.ReadInt("ACH_Id") ?? 0;
                        ach.BranchName = dataReader.ReadString("BranchName", "");
                        ach.BranchCode = dataReader.ReadString("Branch_Code", "");
                        ach.CustomerNumber = dataReader.ReadString("Customer_Number", "");
                        ach.CustomerName = dataReader.ReadString("Customer_Name", "");
                        ach.InvoiceAmount = dataReader.ReadDecimal("Amount") ?? 0m;
                        ach.TypeUAIM = dataReader.ReadString("Type_UAIM", "");
                        ach.InvoiceNumber = dataReader.ReadString("Invoice_Number", "");
                        ach.ResponseCode = dataReader.ReadString("Response_Code", "");
                        ach.ResponseType = dataReader.ReadString("Response_Type", "");
                        // Posted falls back to "N" both when the column is null and when it holds
                        // an empty string, so callers never see "" here.
                        ach.Posted = dataReader.ReadString("Posted", "N").IsNullOrEmpty() ? "N" : dataReader.ReadString("Posted", "N");
                        ach.LastFourDigits = dataReader.ReadString("Last_Four_Digits", "");
                        // The masked account number is built from the last four digits; for
                        // example, "1234" gives "****1234", and with no digits stored it is just
                        // "****".
                        ach.AccountNumber = "****" + dataReader.ReadString("Last_Four_Digits", "");
                        ach.AchToken = dataReader.ReadString("ACH_Direct_Token", "");
                        // A missing payment method id defaults to 1, not 0, unlike the other
                        // integer columns.
                        ach.PaymentMethodId = dataReader.ReadInt("Payment_Method_Id") ?? 1;
                        ach.CardType = dataReader.ReadString("Card_Type", "");
                        ach.MerchantId = dataReader.ReadString("Merchant_Id", "");
                        ach.CreditCardExpirationMonth = dataReader.ReadString("Expiration_Month", "");
                        ach.CreditCardExpirationYear = dataReader.ReadString("Expiration_Year", "").ToFourDigitYear();
                        ach.NameOnCreditCard = dataReader.ReadString("Name_On_Card", "");
                        ach.CardNumber = dataReader.ReadString("Card_Number", "");
                        ach.Submitted = dataReader.ReadString("Submitted", "N");
                        ach.SubmittedDate = dataReader.ReadDate("Submit_Date");
                        ach.HoldDate = dataReader.ReadDate("Hold_Date");
                        ach.Voided = dataReader.ReadString("Voided", "N");
                        ach.VoidReason = dataReader.ReadString("Void_Reason", "");
                        // The authorization code, status, checking/savings flag, description and
                        // Inactive are upper-cased on load, so code that compares them must use
                        // upper-case values.
                        ach.AuthorizationCode = dataReader.ReadString("Authorization_Code", "").ToUpper();
                        ach.TransStatus = dataReader.ReadString("Trans_Status", "").ToUpper();
                        ach.TransMessage = dataReader.ReadString("Trans_Message", "");
                        ach.TransactionReference = dataReader.ReadString("Trans_Reference", "");
                        ach.TraceNumber = dataReader.ReadString("Trace_Number", "");
                        ach.ReadyToPost = dataReader.ReadString("Ready_To_Post", "");
                        ach.IsCredit = dataReader.ReadString("Is_Credit", "N");
                        ach.SettledDate = dataReader.ReadDate("SettledDate");
                        ach.Inactive = dataReader.ReadString("Inactive", "Y").ToUpper();
                        ach.CategoryCode = dataReader.ReadString("Category_Code", "");
                        ach.AccountCode = dataReader.ReadString("Account_Code", "");
                        ach.InvNetDue = dataReader.ReadDecimal("Net_Due") ?? 0m;
                        ach.CheckingOrSavings = dataReader.ReadString("Checking_Or_Savings", "").ToUpper();
                        ach.BankAccountName = dataReader.ReadString("Bank_Account_Name", "");
                        ach.BankRoutingNumber = dataReader.ReadString("Routing_Number", "");
                        ach.BatchOrLive = dataReader.ReadString("Batch_Or_Live", "");
                        ach.Description = dataReader.ReadString("TransDesc", "").ToUpper();
                        // MiscAccountCode and AccountCode are both filled from the Account_Code
                        // column, so after a load they hold the same value.
                        ach.MiscAccountCode = dataReader.ReadString("Account_Code", "");
                        ach.BatchCode = dataReader.ReadString("Batch_Code", "");
                        ach.UserCode = dataReader.ReadString("UserCode", "");
                        // IsCreditCard and IsSale are true only for an exact "Y"; "y", "N", an
                        // empty string or null all give false.
                        ach.IsCreditCard = dataReader.ReadString("Credit_Card", "") == "Y";
                        ach.BankName = dataReader.ReadString("BankName", "");
                        ach.BankAccount = dataReader.ReadString("Bank_Account", "");
                        ach.SecurityCode = dataReader.ReadString("Security_Code", "");
                        ach.CustomerAddress = dataReader.ReadString("Customer_Address", "");
                        ach.CustomerPostalCode = dataReader.ReadString("Customer_PostalCode", "");
                        ach.CheckNumber = dataReader.ReadString("Check_Number", "");
                        ach.IsSale = dataReader.ReadString("Is_Sale", "") == "Y";
                        ach.AvsResponse = dataReader.ReadInt("AVS_Response") ?? 0;
                        ach.SecondCode = dataReader.ReadString("Second_Response_Code", "");
                        ach.SecondType = dataReader.ReadString("Second_Response_Type", "");
                        ach.SecondDate = dataReader.ReadDate("Second_Response_Date");
                        ach.ZDepositCheckId = dataReader.ReadInt("ZDeposit_Check_Id") ?? 0;
                        ach.JobNumber = dataReader.ReadString("JobNumber", "");
                        // An invoice number of "0" is cleared to "". This mirrors AddTransaction,
                        // which saves an empty or non-numeric invoice number as 0, so such a value
                        // round-trips back to "".
                        if (ach.InvoiceNumber == "0")
                            ach.InvoiceNumber = "";
                        return ach;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as the id overload, but finds the row through
        /// SEFT_Get_ACHTransactionByTraceNumber. The reference is bound to the traceNumber
        /// parameter, which lines up with AddTransaction and UpdateTransactionOnSubmission writing
        /// the transaction reference into Trace_Number. Returns null when nothing matches, and
        /// exceptions propagate.
        /// </summary>
        public AchTransaction GetTransaction(string transactionReference)
        {
            using (var spGetTransaction = _db.CreateQuery("SEFT_Get_ACHTransactionByTraceNumber", CommandType.StoredProcedure))
            {
                spGetTransaction.AddParameter("traceNumber", transactionReference, DbType.String, ParameterDirection.Input);
                using (var dataReader = spGetTransaction.ExecuteReader())
                {
                    if (dataReader.Read())
                    {
                        // This field-by-field mapping repeats the one in the id overload, so a
                        // column rename has to be made in both places.
                        var ach = new AchTransaction();
                        ach.AchId = dataReader.ReadInt("ACH_Id") ?? 0;
                        ach.BranchName = dataReader.ReadString("BranchName", "");
                        ach.BranchCode = dataReader.ReadString("Branch_Code", "");
                        ach.CustomerNumber = dataReader.ReadString("Customer_Number", "");
                        ach.CustomerName = dataReader.ReadString("Customer_Name", "");
                        ach.InvoiceAmount = dataReader.ReadDecimal("Amount") ?? 0m;
                        ach.TypeUAIM = dataReader.ReadString("Type_UAIM", "");
                        ach.InvoiceNumber = dataReader.ReadString("Invoice_Number", "");
                        ach.ResponseType = dataReader.ReadString("Response_Type", "");
                        ach.ResponseCode = dataReader.ReadString("Response_Code", "");
                        ach.Posted = dataReader.ReadString("Posted", "N").IsNullOrEmpty() ? "N" : dataReader.ReadString("Posted", "N");
                        ach.LastFourDigits = dataReader.ReadString("Last_Four_Digits", "");
                        ach.AccountNumber = "****" + dataReader.ReadString("Last_Four_Digits", "");
                        ach.AchToken = dataReader.ReadString("ACH_Direct_Token", "");
                        ach.PaymentMethodId = dataReader.ReadInt("Payment_Method_Id") ?? 1;
                        ach.CardType = dataReader.ReadString("Card_Type", "");
                        ach.MerchantId = dataReader.ReadString("Merchant_Id", "");
                        ach.CreditCardExpirationMonth = dataReader.ReadString("Expiration_Month", "");
                        ach.CreditCardExpirationYear = dataReader.ReadString("Expiration_Year", "").ToFourDigitYear();
                        ach.NameOnCreditCard = dataReader.ReadString("Name_On_Card", "");
                        ach.CardNumber = dataReader.ReadString("Card_Number", "");
                        ach.Submitted = dataReader.ReadString("Submitted", "N");
                        ach.SubmittedDate = dataReader.ReadDate("Submit_Date");
                        ach.HoldDate = dataReader.ReadDate("Hold_Date");
                        ach.Voided = dataReader.ReadString("Voided", "N");
                        ach.VoidReason = dataReader.ReadString("Void_Reason", "");
                        ach.AuthorizationCode = dataReader.ReadString("Authorization_Code", "").ToUpper();
                        ach.TransStatus = dataReader.ReadString("Trans_Status", "").ToUpper();
                        ach.TransMessage = dataReader.ReadString("Trans_Message", "");
                        ach.TransactionReference = dataReader.ReadString("Trans_Reference", "");
                        ach.TraceNumber = dataReader.ReadString("Trace_Number", "");
                        ach.ReadyToPost = dataReader.ReadString("Ready_To_Post", "");
                        ach.IsCredit = dataReader.ReadString("Is_Credit", "N");
                        ach.SettledDate = dataReader.ReadDate("SettledDate");
                        ach.Inactive = dataReader.ReadString("Inactive", "Y").ToUpper();
                        ach.CategoryCode = dataReader.ReadString("Category_Code", "");
                        ach.AccountCode = dataReader.ReadString("Account_Code", "");
                        ach.InvNetDue = dataReader.ReadDecimal("Net_Due") ?? 0m;
                        ach.CheckingOrSavings = dataReader.ReadString("Checking_Or_Savings", "").ToUpper();
                        ach.BankAccountName = dataReader.ReadString("Bank_Account_Name", "");
                        ach.BankRoutingNumber = dataReader.ReadString("Routing_Number", "");
                        ach.BatchOrLive = dataReader.ReadString("Batch_Or_Live", "");
                        ach.Description = dataReader.ReadString("TransDesc", "").ToUpper();
                        ach.MiscAccountCode = dataReader.ReadString("Account_Code", "");
                        ach.BatchCode = dataReader.ReadString("Batch_Code", "");
                        ach.UserCode = dataReader.ReadString("UserCode", "");
                        ach.IsCreditCard = dataReader.ReadString("Credit_Card", "") == "Y";
                        ach.BankName = dataReader.ReadString("BankName", "");
                        ach.BankAccount = dataReader.ReadString("Bank_Account", "");
                        ach.SecurityCode = dataReader.ReadString("Security_Code", "");
                        ach.CustomerAddress = dataReader.ReadString("Customer_Address", "");
                        ach.CustomerPostalCode = dataReader.ReadString("Customer_PostalCode", "");
                        ach.CheckNumber = dataReader.ReadString("Check_Number", "");
                        ach.IsSale = dataReader.ReadString("Is_Sale", "") == "Y";
                        ach.AvsResponse = dataReader.ReadInt("AVS_Response") ?? 0;
                        ach.SecondCode = dataReader.ReadString("Second_Response_Code", "");
                        ach.SecondType = dataReader.ReadString("Second_Response_Type", "");
                        ach.SecondDate = dataReader.ReadDate("Second_Response_Date");
                        ach.ZDepositCheckId = dataReader.ReadInt("ZDeposit_Check_Id") ?? 0;
                        // Same rule as the id overload: an invoice number of "0" becomes "".
                        if (ach.InvoiceNumber == "0")
                            ach.InvoiceNumber = "";
                        return ach;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Loads the detail view for one id and leaves the mapping to
        /// AchTransactionDetail.ReadAchTransactionDetail. On any exception it reports through
        /// TryEmailError and returns null, so a null result can mean either an error or whatever
        /// that reader method returns when there is no row.
        /// </summary>
        public AchTransactionDetail GetTransactionDetail(int achId)
        {
            try
            {

                using (var spGetAchTransaction = _db.CreateQuery("SEFT_Get_ACHTransactionDetail", CommandType.StoredProcedure))
                {
                    spGetAchTransaction.AddParameter("ach_id ", achId, DbType.Int32, ParameterDirection.Input);
                    using (var rdr = spGetAchTransaction.ExecuteReader())
                    {
                        // Returning from inside both using blocks still disposes the reader and
                        // the query before the value leaves the method.
                        return AchTransactionDetail.ReadAchTransactionDetail(rdr);
                    }
                }

            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex, "", false);
            }

            return null;
        }

        /// <summary>
        /// Replaces the stored token on one ACH row through SEFT_ACH_Update_Token. The result is
        /// always true; a failed call shows up only as an exception.
        /// </summary>
        public Boolean UpdateToken(Int32 achId, String paymethodToken)
        {
            using (var spUpdateAchTokn = _db.CreateQuery("SEFT_ACH_Update_Token", CommandType.StoredProcedure))
            {
                spUpdateAchTokn.AddParameter("ach_id", achId, DbType.Int32, ParameterDirection.Input);
                spUpdateAchTokn.AddParameter("new_token", paymethodToken, DbType.String, ParameterDirection.Input);
                spUpdateAchTokn.ExecuteVoid();
            }
            return true;
        }
        
        /// <summary>
        /// Voids a row through SEFT_ACH_VoidTransaction and records the user code. It returns true
        /// whenever it returns at all, with errors thrown. The overload taking an AchTransaction
        /// writes the void fields with inline SQL instead.
        /// </summary>
        public bool VoidTransaction(int achId, string userCode)
        {
            using (var spUpdateAchTokn = _db.CreateQuery("SEFT_ACH_VoidTransaction", CommandType.StoredProcedure))
            {
                spUpdateAchTokn.AddParameter("ach_id", achId, DbType.Int32, ParameterDirection.Input);
                spUpdateAchTokn.AddParameter("user_code", userCode, DbType.String, ParameterDirection.Input);
                spUpdateAchTokn.ExecuteVoid();
            }
            return true;
        }

        /// <summary>
        /// Marks a transaction voided directly in AR_ACH. Failures are recorded on the returned
        /// ProcessResult rather than thrown, so callers must inspect that result; on success this
        /// method adds no problem to it.
        /// </summary>
        public ProcessResult VoidTransaction(AchTransaction transaction, string userCode)
        {
            var result = new ProcessResult();
            try
            {
                // A single statement sets the status, response type, Voided = 'Y', reason and
                // settled date on the row matching ACH_Id.
                using (var voidTran = _db.CreateQuery("update AR_ACH " +
                    "set Trans_Status = @status, Response_Type = @responseType, Voided = 'Y', Void_Reason = @reason, SettledDate = @settledDate " +
                    "where ACH_Id = @achId", CommandType.Text))
                {
                    // The enum name is upper-cased, so Voided is stored as "VOIDED", and the
                    // response type is stored as the enum name "V".
                    voidTran.AddParameter("status", TransactionStatus.Voided.ToString().ToUpper(), DbType.String, ParameterDirection.Input);
                    voidTran.AddParameter("responseType", TransactionResponseType.V.ToString(), DbType.String, ParameterDirection.Input);
                    // The reason text comes from the VoidTransactionReason resource format, with
                    // the user code as its first argument.
                    voidTran.AddParameter("reason", string.Format(Resources.VoidTransactionReason, userCode), DbType.String, ParameterDirection.Input);
                    // The settled date is local server time from DateTime.Now, not UTC.
                    voidTran.AddParameter("settledDate", DateTime.Now, DbType.DateTime, ParameterDirection.Input);
                    voidTran.AddParameter("achId", transaction.AchId, DbType.Int32, ParameterDirection.Input);
                    voidTran.ExecuteVoid();
                }
            }
            catch (Exception e)
            {
                // The message is built from the VoidTransactionException resource using the row's
                // AchId. It is recorded under ExceptionThrownNonProcessEnding, together with the
                // caught exception.
                var problemMessage = string.Format(Resources.VoidTransactionException, transaction.AchId);
                result.AddProblem(ProcessProblem.ExceptionThrownNonProcessEnding, problemMessage, false, e, false);
            }
            return result;
        }

        /// <summary>
        /// Sets Inactive on one row to "Y" or "N" (for example, true gives "Y") with inline SQL. It
        /// returns true unless the update throws.
        /// </summary>
        public bool SetInactiveFieldOnTransaction(int achId, bool isInactive)
        {
            var strIsInactive = isInactive ? "Y" : "N";
            using (var voidTran = _db.CreateQuery("update AR_ACH set Inactive = @inactive where ACH_Id = @achId", CommandType.Text))
            {
                voidTran.AddParameter("@inactive", strIsInactive, DbType.String, ParameterDirection.Input);
                voidTran.AddParameter("@achId", achId, DbType.Int32, ParameterDirection.Input);
                voidTran.ExecuteVoid();
            }

            return true;
        }

        /// <summary>
        /// Stores a processor response for one row through ACH_Response. The response type,
        /// response code and auth code come from the TransactionResult; the ready-to-post flag,
        /// trace number and card fields come from the arguments. Nothing is returned, and failures
        /// throw.
        /// </summary>
        public void UpdateTransactionResponse(int achId, TransactionResult result, string readyToPost, string cardType, string traceNumber, string lastFour, string expMonth, string expYear)
        {
            using (var spAchResp = _db.CreateQuery("ACH_Response", CommandType.StoredProcedure))
            {
                spAchResp.AddParameter("ach_id", achId, DbType.Int32, ParameterDirection.Input);
                spAchResp.AddParameter("response_type", result.ResponseType, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("response_code", result.ResponseCode, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("readytopost", readyToPost, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("authcode", result.AuthCode, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("trace_number ", traceNumber, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("card_type ", cardType, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("last_four ", lastFour, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("exp_month ", expMonth, DbType.String, ParameterDirection.Input);
                spAchResp.AddParameter("exp_year ", expYear, DbType.String, ParameterDirection.Input);
                spAchResp.ExecuteVoid();
            }
        }

        /// <summary>
        /// Records the outcome of a submission in one text UPDATE: submitted flag and date,
        /// reference, status, message and response fields. The status enum name is stored
        /// upper-cased, in the same way VoidTransaction stores "VOIDED".
        /// </summary>
        public void UpdateTransactionOnSubmission(int achId, string transactionReference, TransactionStatus status, string message, string responseType, string responseCode, bool submitted = true, DateTime? submittedDate = null)
        {
            // Without a submittedDate, PaymentProcessingConstants.NullDate is used instead. The
            // year test below then decides whether the column receives NULL.
            var emptyDate = PaymentProcessingConstants.NullDate;
            var transDate = submittedDate ?? emptyDate;
            // Trans_Reference and Trace_Number both receive the same reference, which keeps this
            // row findable by GetTransaction(string) and UpdateSettlementResponse.
            using (var spUpdSubmit = _db.CreateQuery(
                "update AR_ACH set Submitted = @submitted, Submit_Date = @submitDate, Trans_Reference = @transReference, Trace_Number = @transReference, " +
                "Trans_Status = @transStatus, Trans_Message = @transMessage, Response_Type = @responseType, Response_Code = @responseCode where ACH_Id = @achId", CommandType.Text))
            {
                spUpdSubmit.AddParameter("submitted", submitted.ToYN(), DbType.String, ParameterDirection.Input);
                // Any date whose Year is 1899, whether passed in or defaulted, is written as SQL
                // NULL; a date in any other year, such as 1900, is stored as given.
                if (transDate.Year == 1899)
                    spUpdSubmit.AddParameter("submitDate", DBNull.Value, DbType.DateTime, ParameterDirection.Input);
                else
                    spUpdSubmit.AddParameter("submitDate", transDate, DbType.DateTime, ParameterDirection.Input);
                spUpdSubmit.AddParameter("transReference", transactionReference, DbType.String, ParameterDirection.Input);
                spUpdSubmit.AddParameter("transStatus", status.ToString().ToUpper(), DbType.String, ParameterDirection.Input);
                spUpdSubmit.AddParameter("transMessage", message, DbType.String, ParameterDirection.Input);
                spUpdSubmit.AddParameter("responseType", responseType, DbType.String, ParameterDirection.Input);
                spUpdSubmit.AddParameter("responseCode", responseCode, DbType.String, ParameterDirection.Input);
                spUpdSubmit.AddParameter("achId", achId, DbType.Int32, ParameterDirection.Input);
                spUpdSubmit.ExecuteVoid();
            }
        }

        /// <summary>
        /// Applies a settlement result through SEFT_ACH_UpdateSettlementResponse, keyed by
        /// transaction reference rather than ACH id. It returns true when the procedure completes,
        /// and false after reporting any exception to TryEmailError.
        /// </summary>
        public bool UpdateSettlementResponse(ProcessorType type, string transactionReference, string transactionStatus, DateTime? settledDate, string transactionMessage = "", string transactionResponseCode = "")
        {
            try
            {
                using (var spACH = _db.CreateQuery("SEFT_ACH_UpdateSettlementResponse", CommandType.StoredProcedure))
                {
                    spACH.AddParameter("trans_reference", transactionReference, DbType.String, ParameterDirection.Input);
                    // Calling ToUpper on a null status throws, and the catch turns that into a
                    // false result. For the other inputs, a null message becomes "", a null
                    // settled date becomes the current local time, and a null response code
                    // becomes "" (otherwise the code is upper-cased, so "ok" becomes "OK").
                    spACH.AddParameter("trans_status", transactionStatus.ToUpper(), DbType.String, ParameterDirection.Input);
                    spACH.AddParameter("trans_message", transactionMessage ?? "", DbType.String, ParameterDirection.Input);
                    spACH.AddParameter("settledDate", settledDate ?? DateTime.Now, DbType.DateTime, ParameterDirection.Input);
                    spACH.AddParameter("responseCode", (transactionResponseCode?.ToUpper() ?? ""), DbType.String, ParameterDirection.Input);
                    spACH.ExecuteVoid();
                }

                return true;
            }
            catch (Exception ex)
            {
                QualelixEftExceptions.TryEmailError(ex, "", false);
                return false;
            }
        }

        /// <summary>
        /// Points one ACH row at a customer credit card record and updates its description and hold
        /// date through SEFT_ACH_Transaction_CC_Update. It returns true whenever the call does not
        /// throw.
        /// </summary>
        public bool UpdateCreditCardDetails(AchTransactionDetail updatedAchTrans, int creditCardId)
        {
                using (var spAchTrans = _db.CreateQuery("SEFT_ACH_Transaction_CC_Update", CommandType.StoredProcedure))
                {
                    spAchTrans.AddParameter("@achId", updatedAchTrans.AchId, DbType.Int32, ParameterDirection.Input);
                    spAchTrans.AddParameter("@customerCCId", creditCardId, DbType.Int32, ParameterDirection.Input);
                    spAchTrans.AddParameter("@description", updatedAchTrans.AchDescription, DbType.String, ParameterDirection.Input);
                    spAchTrans.AddParameter("@holdDate", updatedAchTrans.HoldDate, DbType.DateTime, ParameterDirection.Input);
                    spAchTrans.ExecuteVoid();
                }
                
                return true;
        }

        /// <summary>
        /// Bank counterpart of UpdateCreditCardDetails: links the row to a customer bank id and
        /// updates the same description and hold date. It always returns true on return, and
        /// exceptions propagate.
        /// </summary>
        public bool UpdateBankDetails(AchTransactionDetail updatedAchTrans, int bankId)
        {
                    using (var spAchTrans = _db.CreateQuery("SEFT_ACH_Transaction_Bank_Update", CommandType.StoredProcedure))
                    {
                        spAchTrans.AddParameter("@achId", updatedAchTrans.AchId, DbType.Int32, ParameterDirection.Input);
                        spAchTrans.AddParameter("@customerBankId", bankId, DbType.Int32, ParameterDirection.Input);
                        spAchTrans.AddParameter("@description", updatedAchTrans.AchDescription, DbType.String, ParameterDirection.Input);
                        spAchTrans.AddParameter("@holdDate", updatedAchTrans.HoldDate, DbType.DateTime, ParameterDirection.Input);
                        spAchTrans.ExecuteVoid();
                    }

            return true;
        }

        /// <summary>
        /// Records a refund through SEFT_ACH_Trans_Refund, on a connection opened just for this
        /// call and closed when the using block ends. It returns the procedure's output message, or
        /// an empty string when none is sent.
        /// </summary>
        public String RefundTransaction(int achId, decimal refundAmt, string authCode, string tranStatus, string tranRef, string tranMsg, string userCode)
        {
            using (var cn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_Trans_Refund", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // A CommandTimeout of 0 makes SqlCommand wait without limit. Every direct
                // SqlClient call below uses the same setting.
                cmd.CommandTimeout = 0;
                // AddWithValue infers each SQL type from the .NET value, so refundAmt is sent as a
                // decimal and the codes and messages as nvarchar.
                cmd.Parameters.AddWithValue("@achId", achId);
                cmd.Parameters.AddWithValue("@refundAmt", refundAmt);
                cmd.Parameters.AddWithValue("@authCode", authCode);
                cmd.Parameters.AddWithValue("@tranStatus", tranStatus);
                cmd.Parameters.AddWithValue("@tranRef", tranRef);
                cmd.Parameters.AddWithValue("@tranMsg", tranMsg);
                cmd.Parameters.AddWithValue("@userCode", userCode);
                // The output message holds at most 200 characters.
                cmd.Parameters.Add("@returnMsg", SqlDbType.NVarChar, 200).Direction = ParameterDirection.Output;
                cn.Open();
                cmd.ExecuteNonQuery();
                // Both a null and a DBNull output collapse to string.Empty, so an empty return
                // value cannot tell "no message" apart from "message not set".
                if (cmd.Parameters["@returnMsg"].Value == null)
                    return string.Empty;
                else
                    return cmd.Parameters["@returnMsg"].Value == DBNull.Value ?
                        string.Empty : (string)cmd.Parameters["@returnMsg"].Value;
            }
        }

        /// <summary>
        /// Inserts a new AR_ACH row through SEFT_ACH_ADD and returns the new ACH_Id from the output
        /// parameter, or -1 when none comes back. Exceptions propagate. TransStatus must not be
        /// null, because it is upper-cased before sending.
        /// </summary>
        public Int32 AddTransaction(PaymentProcessing.Models.Processors.AchTransaction transaction)
        {
            using (var cn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("dbo.SEFT_ACH_ADD", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@customer_number", transaction.CustomerNumber);
                cmd.Parameters.AddWithValue("@description", transaction.Description);
                cmd.Parameters.AddWithValue("@credit_card", transaction.IsCreditCard ? "Y" : "N");
                cmd.Parameters.AddWithValue("@type_uaim", transaction.TypeUAIM);
                int x;
                // The invoice number is sent as an int: "10452" becomes 10452, while "", null or
                // "INV-7" become 0, which the GetTransaction methods later show as "".
                x = int.TryParse(transaction.InvoiceNumber, out x) ? x : 0;
                cmd.Parameters.AddWithValue("@invoice_number", x);
                cmd.Parameters.AddWithValue("@misc_account_code", transaction.MiscAccountCode);
                cmd.Parameters.AddWithValue("@amount", transaction.InvoiceAmount);
                cmd.Parameters.AddWithValue("@submitted", transaction.Submitted);
                // A missing submit date is sent as an explicit DBNull; HoldDate, below, is passed
                // through as it is.
                if (!transaction.SubmittedDate.HasValue)
                    cmd.Parameters.AddWithValue("@submit_date", DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@submit_date", transaction.SubmittedDate);
                cmd.Parameters.AddWithValue("@batch_code", transaction.BatchCode);
                cmd.Parameters.AddWithValue("@usercode", transaction.UserCode);
                cmd.Parameters.AddWithValue("@ready_to_post", transaction.ReadyToPost);
                cmd.Parameters.AddWithValue("@response_type", transaction.ResponseType);
                cmd.Parameters.AddWithValue("@response_code", transaction.ResponseCode);
                cmd.Parameters.AddWithValue("@posted", transaction.Posted);
                cmd.Parameters.AddWithValue("@hold_date", transaction.HoldDate);
                cmd.Parameters.AddWithValue("@category_code", transaction.CategoryCode);
                cmd.Parameters.AddWithValue("@batch_or_live", transaction.BatchOrLive);
                cmd.Parameters.AddWithValue("@authorization_code", transaction.AuthorizationCode);
                // TransactionReference is sent as the trace number, the value that
                // GetTransaction(string) searches by.
                cmd.Parameters.AddWithValue("@trace_number", transaction.TransactionReference);
                cmd.Parameters.AddWithValue("@bankname", transaction.BankName);
                cmd.Parameters.AddWithValue("@bank_account", transaction.BankAccount);
                cmd.Parameters.AddWithValue("@bank_account_name", transaction.BankAccountName);
                cmd.Parameters.AddWithValue("@checking_or_savings", transaction.CheckingOrSavings);
                cmd.Parameters.AddWithValue("@card_type", transaction.CardType);
                cmd.Parameters.AddWithValue("@card_number", transaction.CardNumber);
                cmd.Parameters.AddWithValue("@expiration_month", transaction.CreditCardExpirationMonth);
                cmd.Parameters.AddWithValue("@expiration_year", transaction.CreditCardExpirationYear);
                cmd.Parameters.AddWithValue("@name_on_card", transaction.NameOnCreditCard);
                // The security code is always sent as an empty string, whatever the transaction
                // object holds.
                cmd.Parameters.AddWithValue("@security_code", string.Empty);
                cmd.Parameters.AddWithValue("@payment_method", transaction.PaymentMethodCode);
                cmd.Parameters.AddWithValue("@customer_address", transaction.CustomerAddress);
                cmd.Parameters.AddWithValue("@customer_postal", transaction.CustomerPostalCode);
                cmd.Parameters.AddWithValue("@last_four", transaction.LastFourDigits);
                cmd.Parameters.AddWithValue("@check_number", transaction.CheckNumber);
                cmd.Parameters.AddWithValue("@ach_direct_token", transaction.AchToken);
                cmd.Parameters.AddWithValue("@merchant_id", transaction.MerchantId);
                // IsSale is converted with the ToYN extension before sending, while IsCredit is
                // already text on the model.
                cmd.Parameters.AddWithValue("@is_sale", transaction.IsSale.ToYN().ToString());
                cmd.Parameters.AddWithValue("@is_credit", transaction.IsCredit);
                cmd.Parameters.AddWithValue("@transStatus", transaction.TransStatus.ToUpper());
                cmd.Parameters.AddWithValue("@jobNumber", transaction.JobNumber);
                // The new key arrives in @ach_id and is read only after ExecuteNonQuery has
                // completed.
                cmd.Parameters.Add("@ach_id", SqlDbType.Int).Direction = ParameterDirection.Output;
                cn.Open();
                cmd.ExecuteNonQuery();
                // Null and DBNull both map to -1, which is the value callers see when no id was
                // returned.
                if (cmd.Parameters["@ach_id"].Value == null)
                    return -1;
                else
                    return cmd.Parameters["@ach_id"].Value == DBNull.Value ?
                        -1 : (int)cmd.Parameters["@ach_id"].Value;
            }
        }
        
        /// <summary>
        /// Overwrites the existing row matched by transaction.AchId through ACH_Upd, using most
        /// fields of the object. Nothing is returned, and failures throw.
        /// </summary>
        public void UpdateTransaction(AchTransaction transaction)
        {
            using (var cn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Upd", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", transaction.AchId);
                cmd.Parameters.AddWithValue("@customer_number", transaction.CustomerNumber);
                cmd.Parameters.AddWithValue("@description", transaction.Description);
                cmd.Parameters.AddWithValue("@credit_card", transaction.IsCreditCard ? "Y" : "N");
                cmd.Parameters.AddWithValue("@type_uaim", transaction.TypeUAIM);
                cmd.Parameters.AddWithValue("@misc_account_code", transaction.MiscAccountCode);
                cmd.Parameters.AddWithValue("@amount", transaction.InvoiceAmount);
                cmd.Parameters.AddWithValue("@submitted", transaction.Submitted);
                // SubmittedDate and, further down, SecondDate are sent as DBNull when null; every
                // other value goes through AddWithValue unchanged.
                if (!transaction.SubmittedDate.HasValue)
                    cmd.Parameters.AddWithValue("@submit_date", DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@submit_date", transaction.SubmittedDate);
                cmd.Parameters.AddWithValue("@batch_code", transaction.BatchCode);
                cmd.Parameters.AddWithValue("@usercode", transaction.UserCode);
                cmd.Parameters.AddWithValue("@ready_to_post", transaction.ReadyToPost);
                cmd.Parameters.AddWithValue("@response_type", transaction.ResponseType);
                cmd.Parameters.AddWithValue("@response_code", transaction.ResponseCode);
                cmd.Parameters.AddWithValue("@posted", transaction.Posted);
                cmd.Parameters.AddWithValue("@hold_date", transaction.HoldDate);
                cmd.Parameters.AddWithValue("@category_code", transaction.CategoryCode);
                cmd.Parameters.AddWithValue("@batch_or_live", transaction.BatchOrLive);
                cmd.Parameters.AddWithValue("@authorization_code", transaction.AuthorizationCode);
                cmd.Parameters.AddWithValue("@trace_number", transaction.TransactionReference);
                cmd.Parameters.AddWithValue("@bankname", transaction.BankName);
                cmd.Parameters.AddWithValue("@bank_account", transaction.BankAccount);
                cmd.Parameters.AddWithValue("@bank_account_name", transaction.BankAccountName);
                cmd.Parameters.AddWithValue("@checking_or_savings", transaction.CheckingOrSavings);
                cmd.Parameters.AddWithValue("@card_type", transaction.CardType);
                cmd.Parameters.AddWithValue("@card_number", transaction.CardNumber);
                cmd.Parameters.AddWithValue("@expiration_month", transaction.CreditCardExpirationMonth);
                cmd.Parameters.AddWithValue("@expiration_year", transaction.CreditCardExpirationYear);
                cmd.Parameters.AddWithValue("@name_on_card", transaction.NameOnCreditCard);
                // As in AddTransaction, the security code is always sent empty.
                cmd.Parameters.AddWithValue("@security_code", string.Empty);
                cmd.Parameters.AddWithValue("@payment_method", transaction.PaymentMethodCode);
                cmd.Parameters.AddWithValue("@customer_address", transaction.CustomerAddress);
                cmd.Parameters.AddWithValue("@customer_postal", transaction.CustomerPostalCode);

                // Unlike AddTransaction, this call also sends the void fields, AVS response and
                // second-response fields, so those columns take whatever values the object holds
                // at the time of the call.
                cmd.Parameters.AddWithValue("@voided", transaction.Voided);
                cmd.Parameters.AddWithValue("@void_message", transaction.VoidReason);
                cmd.Parameters.AddWithValue("@last_four", transaction.LastFourDigits);
                cmd.Parameters.AddWithValue("@check_number", transaction.CheckNumber);
                cmd.Parameters.AddWithValue("@avs_response", transaction.AvsResponse);
                cmd.Parameters.AddWithValue("@second_code", transaction.SecondCode);
                cmd.Parameters.AddWithValue("@second_type", transaction.SecondType);
                if (!transaction.SecondDate.HasValue)
                    cmd.Parameters.AddWithValue("@second_date", DBNull.Value);
                else
                    cmd.Parameters.AddWithValue("@second_date", transaction.SecondDate);
                cmd.Parameters.AddWithValue("@ach_direct_token", transaction.AchToken);

                // The merchant parameter is named @merchantId here but @merchant_id in
                // AddTransaction; each name has to match its own procedure's parameter list.
                cmd.Parameters.AddWithValue("@merchantId", transaction.MerchantId);
                cmd.Parameters.AddWithValue("@jobNumber", transaction.JobNumber);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds a link between an ACH row and one invoice through ACH_Invoice_Add, and returns the
        /// new link id, or -1 when the output is null or DBNull.
        /// </summary>
        public int AddAchInvoice(int achId, int invoiceNumber, decimal invoiceAmount)
        {
            using (var cn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Invoice_Add", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_id", achId);
                cmd.Parameters.AddWithValue("@invoice_number", invoiceNumber);
                cmd.Parameters.AddWithValue("@amount", invoiceAmount);
                cmd.Parameters.Add("@ach_invoice_id", SqlDbType.Int).Direction = ParameterDirection.Output;
                cn.Open();
                cmd.ExecuteNonQuery();
                if (cmd.Parameters["@ach_invoice_id"].Value == null)
                    return -1;
                else
                    return cmd.Parameters["@ach_invoice_id"].Value == DBNull.Value ?
                        -1 : (int)cmd.Parameters["@ach_invoice_id"].Value;
            }
        }
        
        /// <summary>
        /// Rewrites one invoice link by its id through ACH_Invoice_Upd, including its ACH id,
        /// invoice number, amount and deposit check detail id. Nothing is returned.
        /// </summary>
        public void UpdateAchInvoice(int achInvoiceId, int achId, int invoiceNumber, decimal invoiceAmount, int depositCheckDetailId)
        {
            using (var cn = new SqlConnection(_db.ConnectionString))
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
        /// Deletes one invoice link by its id through ACH_Invoice_Del; nothing is returned, and
        /// failures throw.
        /// </summary>
        public void DeleteAchInvoice(int achInvoiceId)
        {
            using (var cn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand("dbo.ACH_Invoice_Del", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@ach_invoice_id", achInvoiceId);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists the invoice links for one ACH row. The reader is disposed as soon as
        /// ReadAchInvoices returns, so that method must build the whole list first. Exceptions
        /// propagate to the caller.
        /// </summary>
        public IList<AchInvoice> GetAchInvoices(int achId)
        {
            using (var spGetAchInvoices = _db.CreateQuery("SEFT_Get_ACH_Invoices", CommandType.StoredProcedure))
            {
                spGetAchInvoices.AddParameter("ach_id ", achId, DbType.Int32, ParameterDirection.Input);
                using (var rdr = spGetAchInvoices.ExecuteReader())
                {
                    return AchInvoice.ReadAchInvoices(rdr);
                }
            }
        }
    }
}
