/*
 * Reads and writes payment transaction rows in AR_ACH and the deposit records tied to them:
 * deposit checks, detail lines, unapplied cash, advance deposits, invoice balances and deposit
 * batch totals. Status updates follow a submission life cycle, from an ORPHANED mark before
 * sending, to the processor response, to a void. The deposit methods attach an optional
 * caller-supplied SqlTransaction to each command, so the caller controls commit and rollback
 * across several calls. Record locks are acquired and released through stored procedures. Most
 * methods catch their exceptions and return a problem item, zero, null, false or a placeholder
 * string, so callers must check every result.
 */
using MelneRex.Data;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Deposits;
using PaymentProcessing.Models.Miscellaneous;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Processors.Logging;
using PaymentProcessing.Properties;
using PaymentProcessing.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace PaymentProcessing.DataServices
{
    /// <summary>
    /// Every public method opens its own command or query per call. The class keeps no state
    /// between calls apart from the logger, so one instance can be reused for many transactions.
    /// </summary>
    public class TransactionDataService : DataService, ITransactionDataService
    {
        #region Private Fields

        /// <summary>
        /// Receives the exceptions caught by the methods below, together with a message or an empty
        /// string.
        /// </summary>
        private readonly DebugLogger _logger = new DebugLogger();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Each constructor only forwards its arguments to the base data service; none of them runs
        /// anything else.
        /// </summary>
        public TransactionDataService(string connectionString)
            : base(connectionString)
        {
        }

        public TransactionDataService(MelneRex.DalroNia.IQualelixConnectionFactory db)
            : base(db)
        {
        }

        public TransactionDataService(int companyId, string companyName, string serverName, string databaseName, string documentServerName, string applicationName)
            : base(companyId, companyName, serverName, databaseName, documentServerName, applicationName)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Update the ACH record on successful submission response (status typically approved or funded) or response other than approved.
        /// </summary>
        /// <param name="achId"></param>
        /// <param name="transactionReference"></param>
        /// <param name="status"></param>
        /// <param name="responseType"></param>
        /// <param name="responseCode"></param>
        /// <param name="message"></param>
        /// <param name="authorizationCode"></param>
        /// <param name="submitted"></param>
        /// <param name="submittedDate"></param>
        /// <param name="unknownResponseType"></param>
        /// <returns></returns>
        public ProcessProblemItem UpdateTransactionOnSubmissionResponse(
            int achId, string transactionReference, TransactionStatus status, string responseType, string responseCode, string message,
            string authorizationCode = "",
            bool submitted = true,
            DateTime? submittedDate = null,
            string unknownResponseType = null,
            int previousAchId = 1,
            DateTime? settledDate = null)
        {
            // The same transactionReference value is written to both Trace_Number and
            // Trans_Reference. Ready_To_Post is always cleared to an empty string by this update,
            // whatever the response.
            string qry = "update AR_ACH "
                + "set Response_Type = @responseType, "
                + "Response_Code = @responseCode, "
                + "Ready_To_Post = @readyToPost, "
                + "Authorization_Code = @authorizationCode, "
                + "Trace_Number = @transactionReference, "
                + "Trans_Reference = @transactionReference, "
                + "Trans_Message = @transactionMessage, "
                + "Trans_Status = @transactionStatus, "
                + "Submitted = @submitted, "
                + "Submit_Date = @submitDate, "
                + "Previous_ACH_Id = @previousAch ";
            // SettledDate is assigned only when a settled date is passed; otherwise that column
            // keeps its stored value. With a settled date the statement ends "Previous_ACH_Id =
            // @previousAch , SettledDate = @settledDate where Ach_Id = @achId". Without one, the
            // where clause follows the Previous_ACH_Id assignment directly.
            string optional = settledDate == null ? "" : ", SettledDate = @settledDate ";
            string conditional = "where Ach_Id = @achId";
            qry = $"{qry}{optional}{conditional}";

            try
            {
                // When the caller gives no submitted date, the current local time is recorded as
                // the submit date.
                var convertedDate = submittedDate ?? DateTime.Now;

                using (var query = Db.CreateQuery(qry))
                {
                    query.AddParameter("submitted", submitted.ToYN(), DbType.String);
                    // A submitted date whose year is 1899 is written as a database null instead of
                    // a date. Any other year is stored exactly as given.
                    if (convertedDate.Year == 1899)
                    {
                        query.AddParameter("submitDate", DBNull.Value, DbType.DateTime);
                    }
                    else
                    {
                        query.AddParameter("submitDate", convertedDate, DbType.DateTime);
                    }
                    // Null response fields are stored as empty strings, so these columns receive a
                    // string rather than a database null.
                    query.AddParameter("responseType", responseType ?? "", DbType.String);
                    query.AddParameter("responseCode", responseCode ?? "", DbType.String);
                    query.AddParameter("readyToPost", "", DbType.String, ParameterDirection.Input);
                    query.AddParameter("authorizationCode", authorizationCode ?? "", DbType.String);
                    query.AddParameter("transactionReference", transactionReference ?? "", DbType.String);
                    // The status is stored as its upper-case enum name, so TransactionStatus.Ready
                    // becomes "READY". GetTransactionStatus reads that text back through
                    // ToTransactionStatus.
                    query.AddParameter("transactionStatus", status.ToString().ToUpper(), DbType.String);
                    // Only whether unknownResponseType is non-null matters here; its value is not
                    // used. The raw response type is then prefixed to the message, so a null
                    // responseType with message "Declined" is stored as "Response Type: NULL
                    // Declined".
                    if (unknownResponseType != null)
                        message = $"Response Type: {responseType ?? "NULL"} {message}";
                    query.AddParameter("transactionMessage", message ?? "", DbType.String);
                    query.AddParameter("previousAch", previousAchId, DbType.Int32);
                    query.AddParameter("achId", achId, DbType.Int32);
                    // This parameter is added under the same test that added the SettledDate
                    // clause, so the placeholders and parameters always match. It binds as
                    // DbType.Date, unlike the submit date, which binds as DateTime.
                    if (settledDate != null) query.AddParameter("settledDate", settledDate.Value, DbType.Date);

                    query.ExecuteVoid();

                    // The parameterless ProcessProblemItem is what the methods in this class
                    // return on success.
                    return new ProcessProblemItem();
                }
            }
            catch (Exception exc)
            {
                // Failures are logged and returned as a problem item rather than rethrown, so the
                // caller learns of a failed update only by inspecting the result.
                var errorMessage = string.Format(Resources.ProcessProblemSubmitTransactionsException, "<blank>", achId);
                _logger.Write(exc, errorMessage);
                return new ProcessProblemItem(ProcessProblem.SubmitTransactionUpdateResponse, errorMessage, exc);
            }
        }

        /// <summary>
        /// Mark the transaction as submitted with an orphaned status and set its hold date.
        /// </summary>
        /// <param name="achId"></param>
        /// <param name="holdDate"></param>
        /// <returns></returns>
        public ProcessProblemItem UpdateTransactionPreSubmission(int achId, DateTime holdDate)
        {
            try
            {
                // Sets Submitted to 'Y', stamps the current time and marks the row ORPHANED before
                // the processor is contacted. A later call to
                // UpdateTransactionOnSubmissionResponse overwrites the status, the submitted flag
                // and the submit date.
                var qry = $"update AR_ACH set "
                        + "Submitted = 'Y', "
                        + "Submit_Date = @submitDate, "
                        + "Trans_Status = @status, "
                        + "Hold_Date = @holdDate "
                        + "where ACH_Id = @achId";

                using (var query = Db.CreateQuery(qry))
                {
                    query.AddParameter("submitDate", DateTime.Now, DbType.DateTime);
                    query.AddParameter("status", TransactionStatus.Orphaned.ToString().ToUpper(), DbType.String);
                    // Only the date part is kept, so a hold date at 14:30 on a given day is stored
                    // as midnight of that day.
                    query.AddParameter("holdDate", holdDate.Date, DbType.DateTime);
                    query.AddParameter("achId", achId, DbType.Int32);
                    query.ExecuteVoid();
                }
                
                return new ProcessProblemItem();
            }
            catch (Exception exc)
            {
                var message = string.Format(Resources.ProcessProblemSubmitTransactionsException, "<blank>", achId);
                _logger.Write(exc, message);
                return new ProcessProblemItem(ProcessProblem.SubmitTransactionUpdatePreSubmission, message, exc);
            }            
        }

        public ProcessProblemItem UpdateTransactionOnVoid(int achId, DateTime voidDate, string userCode)
        {
            try
            {
                // Voiding sets the status to VOIDED, the response type to V, Voided to 'Y', and
                // both Posted and Ready_To_Post to 'N'. The void date is written into the
                // SettledDate column.
                var qry = $"update AR_ACH set "
                        + "Trans_Status = @status, "
                        + "Response_Type = @responseType, "
                        + "Voided = 'Y', "
                        + "Posted = 'N', "
                        + "Ready_To_Post = 'N', "
                        + "Void_Reason = @reason, "
                        + "SettledDate = @settledDate "
                        + "where ACH_Id = @achId";

                using (var query = Db.CreateQuery(qry))
                {
                    query.AddParameter("status", TransactionStatus.Voided.ToString().ToUpper(), DbType.String);
                    query.AddParameter("responseType", TransactionResponseType.V.ToString(), DbType.String);
                    // The stored void reason is the resource text formatted with the user code of
                    // whoever requested the void.
                    query.AddParameter("reason", string.Format(Resources.VoidTransactionReason, userCode), DbType.String);
                    query.AddParameter("settledDate", voidDate, DbType.DateTime);
                    query.AddParameter("achId", achId, DbType.Int32);
                    query.ExecuteVoid();
                }
            }
            catch (Exception exc)
            {
                var message = string.Format(Resources.VoidTransactionException, achId);
                return new ProcessProblemItem(ProcessProblem.VoidTransactionUpdateStatus, message, exc);
            }

            // Success is reported only after the update has run inside the try block; the catch
            // above returns the void problem instead.
            return new ProcessProblemItem();
        }

        /// <summary>
        /// Gets list of ach_invoices
        /// </summary>
        /// <param name="achId"></param>
        /// <returns></returns>
        public IList<AchInvoice> GetAchInvoices(int achId)
        {
            // This method has no try/catch, so any error from the stored procedure or the reader
            // reaches the caller as an exception. Most other methods here return a fallback value
            // instead.
            using (var query = Db.CreateQuery("SEFT_Get_ACH_Invoices", CommandType.StoredProcedure))
            {
                query.AddParameter("ach_id ", achId, DbType.Int32, ParameterDirection.Input);
                using (var r = query.ExecuteReader())
                {
                    // The reader is disposed when this block exits, so ReadAchInvoices must read
                    // every row before it returns its list.
                    return AchInvoice.ReadAchInvoices(r);
                }
            }
        }

        /// <summary>
        /// Deletes ach_invoice
        /// </summary>
        /// <param name="achInvoiceId"></param>
        /// <returns></returns>
        public ProcessProblemItem DeleteAchInvoice(int achInvoiceId, int achId = 0)
        {
            try
            {
                // Opens a separate SqlConnection from the connection string instead of going
                // through the query helper. The delete therefore runs outside any SqlTransaction
                // passed to the other methods.
                using (var conn = new SqlConnection(Db.ConnectionString))
                {
                    using (var cmd = new SqlCommand("dbo.ACH_Invoice_Del", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // A CommandTimeout of zero lets the delete run with no time limit.
                        cmd.CommandTimeout = 0;

                        cmd.Parameters.AddWithValue("@ach_invoice_id", achInvoiceId);

                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
                // achId is used only to fill in this error message. It defaults to zero when the
                // caller does not supply it.
                var message = string.Format(Resources.VoidTransactionException, achId);
                return new ProcessProblemItem(ProcessProblem.VoidTransactionUpdateStatus, message, exc);
            }
            return new ProcessProblemItem();
        }

        /// <summary>
        /// Get status of payment transaction from ACH record by internal identifier.
        /// </summary>
        /// <param name="achId">ACH table primary key.</param>
        /// <returns>Status enumeration.</returns>
        public TransactionStatus GetTransactionStatus(int achId)
        {
            try
            {
                using (var query = Db.CreateQuery("select Trans_Status from AR_ACH where ACH_Id = @achId"))
                {
                    query.AddParameter("achId", achId, DbType.Int32);
                    using (var reader = query.ExecuteReader())
                    {
                        // Only the first matching row is read. If no row matches, the result is
                        // TransactionStatus.None. A null status column is passed on as "N/A" to
                        // ToTransactionStatus.
                        if (reader.Read())
                        {
                            return reader.ReadString("Trans_Status", "N/A").ToTransactionStatus();
                        }

                        return TransactionStatus.None;
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, ProcessProblem.SubmitTransactionGetBranchCode.ToString());
                // An exception also yields None, so the caller cannot tell a failed read from a
                // missing row.
                return TransactionStatus.None;
            }
        }

        /// <summary>
        /// Determine whether the payment transaction is in a READY status in the ACH table record.
        /// </summary>
        /// <param name="achId">ACH table primary key.</param>
        /// <returns>True - transaction is ready. False - is not ready.</returns>
        public bool TransactionIsReadyStatus(int achId)
        {
            // Returns true only when the stored status maps to Ready. A missing row or a failed
            // read gives false.
            return GetTransactionStatus(achId) == TransactionStatus.Ready;
        }

        /// <summary>
        /// The connection associated with a transactional operation must supply a non-null transaction. Otherwise an exception will be thrown.
        /// </summary>
        /// <param name="depositCheck"></param>
        /// <param name="achId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int CreateDepositCheck(DepositCheck depositCheck, int achId, SqlTransaction transaction = null)
        {
            try
            {
                var newId = 0;

                // The command from the factory is cast to SqlCommand. If the factory returns some
                // other kind of command, the cast gives null, the throw below is caught, and the
                // method returns zero.
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    command.CommandText = "dbo.Deposit_Check_ADD";
                    command.CommandType = CommandType.StoredProcedure;

                    // The transaction is attached only when supplied. Its connection and the
                    // command's connection must be the same for the command to run under it.
                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@deposit_batch_id", depositCheck.DepositBatchId);
                    command.Parameters.AddWithValue("@transaction_date", depositCheck.TransactionDate);
                    command.Parameters.AddWithValue("@payment_method_code", depositCheck.PaymentMethod);

                    // Maps the payee type to the one-letter code the procedure expects: Customer
                    // to C, Vendor to V, Employee to E, Other to O. Any other value throws, which
                    // the catch turns into a zero result.
                    switch (depositCheck.PayeeType)
                    {
                        case PayeeType.Customer:
                            command.Parameters.AddWithValue("@type_cveo", "C");
                            break;
                        case PayeeType.Vendor:
                            command.Parameters.AddWithValue("@type_cveo", "V");
                            break;
                        case PayeeType.Employee:
                            command.Parameters.AddWithValue("@type_cveo", "E");
                            break;
                        case PayeeType.Other:
                            command.Parameters.AddWithValue("@type_cveo", "O");
                            break;
                        default:
                            throw new QualelixEftException("Usage: The Payee Type was not recognizable.");
                    }

                    command.Parameters.AddWithValue("@customer_number", depositCheck.CustomerNumber);
                    command.Parameters.AddWithValue("@vendor_code", depositCheck.VendorCode);
                    command.Parameters.AddWithValue("@employee_code", depositCheck.EmployeeCode);
                    command.Parameters.AddWithValue("@other", depositCheck.Other);
                    command.Parameters.AddWithValue("@check_number", depositCheck.CheckNumber);
                    command.Parameters.AddWithValue("@check_date", depositCheck.CheckDate);
                    command.Parameters.AddWithValue("@amount", depositCheck.Amount);
                    command.Parameters.AddWithValue("@memo", depositCheck.Memo);
                    command.Parameters.AddWithValue("@branch_code", depositCheck.BranchCode);
                    command.Parameters.AddWithValue("@has_image", depositCheck.HasImage);

                    // The stored procedure returns the new Deposit_Check_Id through this output
                    // parameter once the insert has run.
                    var outputParameter = new SqlParameter("@deposit_check_id", SqlDbType.Int);
                    outputParameter.Direction = ParameterDirection.Output;
                    command.Parameters.Add(outputParameter);

                    command.ExecuteNonQuery();

                    // The new id is written back into the caller's DepositCheck as well as
                    // returned, so the object can be used directly for the detail records that
                    // follow.
                    depositCheck.Id = Convert.ToInt32(outputParameter.Value);
                    newId = Convert.ToInt32(outputParameter.Value);
                }

                // A second command links the new check to its ACH row by setting Ach_Id. When a
                // transaction is passed, the insert and this link run under it and commit or roll
                // back together.
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    command.CommandText = "update AR_Deposit_Check set Ach_Id = @achId where Deposit_Check_Id = @depositCheckId";
                    command.CommandType = CommandType.Text;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@achId", achId);
                    command.Parameters.AddWithValue("@depositCheckId", newId);

                    command.ExecuteNonQuery();
                }

                return newId;
            }
            catch (Exception e)
            {
                // Any failure, in either command, is logged and handed to TryEmailError, and zero
                // is returned. A zero result therefore means no usable check id.
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return 0;
            }
        }

        /// <summary>
        /// Get deposit check by parent ACH record Id.
        /// </summary>
        /// <param name="achId"></param>
        /// <returns></returns>
        public DepositCheck GetDepositCheck(int achId, SqlTransaction transaction = null)
        {
            try
            {
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    // Inner joins on payment method, customer and branch mean a check missing any
                    // of those related rows is not found. Only the first row for the ACH id is
                    // read.
                    command.CommandText = "select c.Deposit_Check_Id, pm.Payment_Method_Code, cust.Customer_Number, c.Amount, "
                        + "b.Branch_Code, c.Type_CVEO, c.Deposit_Batch_Id, c.Transaction_Date, c.Check_Date, c.Memo, c.Other, c.Has_Image "
                        + "from AR_Deposit_Check c "
                        + "join AR_Payment_Method pm on pm.Payment_Method_Id = c.Payment_Method_Id "
                        + "join AR_Customer cust on cust.Customer_Id = c.Customer_Id "
                        + "join AR_Branch b on b.Branch_Id = c.Branch_Id where c.ACH_Id = @achId";
                    command.CommandType = CommandType.Text;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@achId", achId);

                    using (var reader = command.ExecuteReader())
                    {

                        if (reader.Read())
                        {
                            // VendorCode and EmployeeCode are always empty and CheckNumber is
                            // always "ACH Processing"; none of them is read from the row. Null
                            // columns fall back to zero, DateTime.MinValue or the defaults shown.
                            // A null Type_CVEO is read as "O" before conversion to a payee type.
                            var depositCheck =
                                new DepositCheck
                                {
                                    Id = reader.ReadInt("Deposit_Check_Id").GetValueOrDefault(),
                                    TransactionDate = reader.ReadDate("Transaction_Date") ?? DateTime.MinValue,
                                    DepositBatchId = reader.ReadInt("Deposit_Batch_Id").GetValueOrDefault(),
                                    PaymentMethod = reader.ReadString("Payment_Method_Code", ""),
                                    CustomerNumber = reader.ReadString("Customer_Number"),
                                    VendorCode = "",
                                    EmployeeCode = "",
                                    Other = reader.ReadString("Other", ""),
                                    CheckNumber = "ACH Processing",
                                    CheckDate = reader.ReadDate("Check_Date") ?? DateTime.MinValue,
                                    Amount = reader.ReadDecimal("Amount").GetValueOrDefault(),
                                    BranchCode = reader.ReadString("Branch_Code", ""),
                                    PayeeType = reader.ReadString("Type_CVEO", "O").ToPayeeType(),
                                    Memo = reader.ReadString("Memo", ""),
                                    HasImage = reader.ReadString("Has_Image", "N")
                                };
                            return depositCheck;
                        }

                        // When no row matches, a new empty DepositCheck is returned, while an
                        // exception returns null. Callers must handle both results.
                        return new DepositCheck();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return null;
            }
        }

        /// <summary>
        /// Create AR_Deposit_Check_Detail record.
        /// </summary>
        /// <param name="detail"></param>
        /// <param name="transaction"></param>
        /// <returns>AR_Deposit_Check_Detail_Id if successful - zero if unsuccessful.</returns>
        public int CreateDepositCheckDetail(DepositCheckDetail detail, SqlTransaction transaction = null)
        {
            // Unpacks the detail object into the positional overload. The detail type is converted
            // by ToDetailChar into the code passed as @type_uaim. The new id is returned but is
            // not written back into the detail object.
            return CreateDepositCheckDetail(detail.DepositBatchId, detail.DepositCheckId,
                detail.DetailType.ToDetailChar(), detail.UnappliedCashId, detail.AdvancedDepositId, detail.InvoiceNumber,
                detail.AccountCode, detail.Amount, detail.CategoryCode, transaction);
        }

        /// <summary>
        /// Create deposit check detail record.
        /// </summary>
        /// <param name="depositBatchId"></param>
        /// <param name="depositCheckId"></param>
        /// <param name="typeUAIM"></param>
        /// <param name="unappliedCashId"></param>
        /// <param name="advanceDepositId"></param>
        /// <param name="invoiceNumber"></param>
        /// <param name="incomeAccountCode"></param>
        /// <param name="amount"></param>
        /// <param name="categoryCode"></param>
        /// <returns></returns>
        public int CreateDepositCheckDetail(int depositBatchId, int depositCheckId, string typeUAIM, int unappliedCashId, int advanceDepositId,
            int invoiceNumber, string incomeAccountCode, decimal amount, string categoryCode, SqlTransaction transaction = null)
        {
            // Inserts the detail line through the stored procedure and returns its id from the
            // @check_detail_id output parameter. Any failure is logged and emailed and gives zero.
            try
            {
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    command.CommandText = "dbo.Deposit_Check_Detail_ADD";
                    command.CommandType = CommandType.StoredProcedure;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@deposit_batch_id", depositBatchId);
                    command.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
                    command.Parameters.AddWithValue("@type_uaim", typeUAIM);
                    command.Parameters.AddWithValue("@unapplied_cash_id", unappliedCashId);
                    command.Parameters.AddWithValue("@advance_deposit_id", advanceDepositId);
                    command.Parameters.AddWithValue("@invoice_number", invoiceNumber);
                    command.Parameters.AddWithValue("@income_account_code", incomeAccountCode);
                    command.Parameters.AddWithValue("@amount", amount);
                    command.Parameters.AddWithValue("@category_code", categoryCode);

                    var outputParameter = new SqlParameter("@check_detail_id", SqlDbType.Int);
                    outputParameter.Direction = ParameterDirection.Output;
                    command.Parameters.Add(outputParameter);

                    command.ExecuteNonQuery();

                    return Convert.ToInt32(outputParameter.Value);
                }
            }
            catch (Exception e)
            {
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return 0;
            }
        }

        public List<DepositCheckDetail> GetDepositCheckDetailRecords(int depositCheckId, SqlTransaction transaction = null)
        {
            var detailRecords = new List<DepositCheckDetail>();

            try
            {
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    // Inner joins on invoice, ACH, GL account and category mean only detail rows
                    // with all of those related rows are returned. A detail line missing any of
                    // them is left out of the list.
                    command.CommandText = @"select cd.Deposit_Check_Detail_Id, cd.Deposit_Check_Id, cd.Deposit_Batch_Id, cd.Amount, cd.Type_UAIM, cd.Unapplied_Cash_Id, cd.Advance_Deposit_Id, "
                        + @"cd.Invoice_Id, i.Invoice_Number, gla.Account_Code, cat.Category_Code from AR_Deposit_Check_Detail cd "
                        + @"join AR_Deposit_Check c on c.Deposit_Check_Id = cd.Deposit_Check_Id "
                        + @"join AR_Invoice i on i.Invoice_Id = cd.Invoice_Id "
                        + @"join AR_ACH ach on ach.ACH_Id = c.ACH_Id "
                        + @"join GL_Account gla on gla.Account_Id = cd.Misc_Inc_Account_Id "
                        + @"join AR_Category cat on cat.Category_Id = cd.Category_Id where cd.Deposit_Check_Id = @depositCheckId";
                    command.CommandType = CommandType.Text;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@depositCheckId", depositCheckId);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Null Unapplied_Cash_Id, Advance_Deposit_Id and Invoice_Id values
                            // become 1, while other null integers become 0. Null account and
                            // category codes become "N/A".
                            var d =
                                new DepositCheckDetail
                                {
                                    Id = reader.ReadInt("Deposit_Check_Detail_Id").GetValueOrDefault(),
                                    DepositCheckId = reader.ReadInt("Deposit_Check_Id").GetValueOrDefault(),
                                    DepositBatchId = reader.ReadInt("Deposit_Batch_Id").GetValueOrDefault(),
                                    Amount = reader.ReadDecimal("Amount").GetValueOrDefault(),
                                    DetailType = reader.ReadString("Type_UAIM").ToDetailType(),
                                    UnappliedCashId = reader.ReadInt("Unapplied_Cash_Id") ?? 1,
                                    AdvancedDepositId = reader.ReadInt("Advance_Deposit_Id") ?? 1,
                                    InvoiceId = reader.ReadInt("Invoice_Id") ?? 1,
                                    InvoiceNumber = reader.ReadInt("Invoice_Number").GetValueOrDefault(),
                                    AccountCode = reader.ReadString("Account_Code", "N/A"),
                                    CategoryCode = reader.ReadString("Category_Code", "N/A")
                                };
                            detailRecords.Add(d);
                        }
                    }
                }

                // Returns an empty list when the check has no matching detail rows. An exception
                // returns null instead, so callers must handle both.
                return detailRecords;
            }
            catch (Exception e)
            {
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return null;
            }
        }

        /// <summary>
        /// Get deposit batch by description.
        /// </summary>
        /// <param name="batchCode"></param>
        /// <returns></returns>
        public DepositBatch GetDepositBatch(string batchCode)
        {
            try
            {
                // The batch is found by its Description text, not by its id. Only the first
                // matching row is read.
                using (var query = Db.CreateQuery("select Deposit_Batch_Id, Description, Date, Tape_Total, Entered_Amount, "
                    + "Memo, Ready_To_Deposit, Created_By from AR_Deposit_Batch where Description = @batchCode"))
                {
                    query.AddParameter("@batchCode", batchCode, DbType.String, ParameterDirection.Input);

                    using (var r = query.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            var depositBatch = new DepositBatch();
                            depositBatch.DepositBatchId = r.ReadInt("Deposit_Batch_Id").GetValueOrDefault();
                            depositBatch.Description = r.ReadString("Description", "");
                            // A null batch date falls back to the shared NullDate constant rather
                            // than DateTime.MinValue.
                            depositBatch.Date = r.ReadDate("Date") ?? PaymentProcessingConstants.NullDate;
                            depositBatch.TapeTotal = r.ReadDecimal("Tape_Total") ?? 0;
                            depositBatch.EnteredAmount = r.ReadDecimal("Entered_Amount") ?? 0;
                            depositBatch.Memo = r.ReadString("Memo", "");
                            depositBatch.ReadyToDeposit = r.ReadString("Ready_To_Deposit", "N");
                            depositBatch.CreatedBy = r.ReadString("Created_By", "");

                            return depositBatch;
                        }

                        // A missing batch gives a new empty DepositBatch, while an exception gives
                        // null.
                        return new DepositBatch();
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
                QualelixEftExceptions.TryEmailError(exc);
                return null;
            }
        }

        /// <summary>
        /// Update the tape total (net check amount) and the entered amount.
        /// </summary>
        /// <param name="depositBatchId"></param>
        /// <param name="tapeTotal"></param>
        /// <param name="enteredAmount"></param>
        /// <returns></returns>
        public bool UpdateDepositBatchTotals(int depositBatchId, decimal tapeTotal, decimal enteredAmount)
        {
            // Adds to the stored totals rather than overwriting them. For example, a Tape_Total of
            // 100.00 with tapeTotal 25.50 becomes 125.50, and a negative argument subtracts.
            string qry = "update AR_Deposit_Batch set Tape_Total = Tape_Total + @tapeTotal, Entered_Amount = Entered_Amount + @enteredAmount where Deposit_Batch_Id = @depositBatchId";

            try
            {
                using (var query = Db.CreateQuery(qry))
                {
                    query.AddParameter("tapeTotal", tapeTotal, DbType.Decimal);
                    query.AddParameter("enteredAmount", enteredAmount, DbType.Decimal);
                    query.AddParameter("depositBatchId", depositBatchId, DbType.Int32);
                    query.ExecuteVoid();
                    // True means only that no exception occurred; it does not confirm that a row
                    // with that batch id existed.
                    return true;
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
                QualelixEftExceptions.TryEmailError(exc);
                return false;
            }
        }

        /// <summary>
        /// Adjust payment and net due based upon cash application.
        /// </summary>
        /// <param name="invoiceId"></param>
        /// <param name="amount"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public bool AdjustInvoicePaymentAndNetDue(int invoiceId, decimal amount, SqlTransaction transaction = null)
        {
            // Moves an amount from Payment to Net_Due. For example, Payment 300 and Net_Due 0 with
            // amount 100 become Payment 200 and Net_Due 100. A negative amount moves it the other
            // way.
            string qry = "update AR_Invoice set Payment = Payment - @amount, Net_Due = Net_Due + @amount where Invoice_Id = @invoiceId";

            try
            {
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    command.CommandText = qry;
                    command.CommandType = CommandType.Text;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@amount", amount);
                    command.Parameters.AddWithValue("@invoiceId", invoiceId);

                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
                QualelixEftExceptions.TryEmailError(exc);
                return false;
            }
        }

        /// <summary>
        /// Get payment application record.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public PaymentApplication GetPaymentApplication(DetailType type, int id, SqlTransaction transaction = null)
        {
            string table = "";
            string pKey = "";
            bool isJob = false;

            // determine the table we want to read from and the primary key field
            switch (type)
            {
                // Only advance deposits and unapplied cash have a table here. Invoice,
                // Miscellaneous and any other type throw before the try block below, so that
                // exception reaches the caller rather than becoming a null result.
                case DetailType.AdvancedDeposit:
                    table = "AR_Advance_Deposit";
                    pKey = "Advance_Deposit_Id";
                    isJob = true;
                    break;

                case DetailType.UnappliedCash:
                    table = "AR_Unapplied_Cash";
                    pKey = "Unapplied_Cash_Id";
                    break;

                case DetailType.Invoice:
                case DetailType.Miscellaneous:
                default:
                    throw new QualelixEftException(string.Format("Usage: Don't call method for {0}", type));
            }

            if (table.IsNullOrEmpty()) return null;

            // Table and key names come from the fixed values chosen above, never from caller text,
            // and the id is bound as a parameter. For UnappliedCash the statement ends
            // "...Used_Date from AR_Unapplied_Cash where Unapplied_Cash_Id = @id". Job_Number is
            // added to the column list only for advance deposits.
            string qry = "select " + pKey + ", Deposit_Check_Id, Customer_Id, Deposit_Date, Amount, Used_Amount, Branch_Id, Used_Date";
            qry += isJob ? ", Job_Number " : " ";
            qry += "from " + table + " where " + pKey + " = @id";

            try
            {
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    command.CommandText = qry;
                    command.CommandType = CommandType.Text;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@id", id);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // JobNumber is "0" for unapplied cash, and for an advance deposit
                            // whose job number is null. Null dates become DateTime.MinValue and
                            // null numbers become zero.
                            var paymentApplication = new PaymentApplication()
                            {
                                DetailType = type,
                                Id = reader.ReadInt(pKey).GetValueOrDefault(),
                                CustomerId = reader.ReadInt("Customer_Id").GetValueOrDefault(),
                                DepositDate = reader.ReadDate("Deposit_Date") ?? DateTime.MinValue,
                                JobNumber = isJob ? reader.ReadString("Job_Number", "0") : "0",
                                Amount = reader.ReadDecimal("Amount").GetValueOrDefault(),
                                UsedAmount = reader.ReadDecimal("Used_Amount").GetValueOrDefault(),
                                BranchId = reader.ReadInt("Branch_Id").GetValueOrDefault(),
                                UsedDate = reader.ReadDate("Used_Date") ?? DateTime.MinValue
                            };

                            return paymentApplication;
                        }
                    }
                }

                // Returns null both when no row matches and, through the catch, when the read
                // fails.
                return null;
            }
            catch (Exception e)
            {
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return null;
            }
        }

        /// <summary>
        /// Update the payment application amount to zero.
        /// </summary>
        /// <param name="paymentApplication"></param>
        /// <returns></returns>
        public bool ZeroPaymentApplication(PaymentApplication paymentApplication, SqlTransaction transaction = null)
        {
            try
            {
                // The null check sits inside the try, so a null argument is logged and emailed and
                // returns false rather than escaping as an exception.
                if (paymentApplication == null) throw new QualelixEftException("Usage: Passed PaymentApplication object is null.");

                string table = "";
                string pKey = "";

                // Uses the same table and key mapping as GetPaymentApplication. Here an
                // unsupported type throws inside the try, so it also ends as a false result.
                switch (paymentApplication.DetailType)
                {
                    case DetailType.AdvancedDeposit:
                        table = "AR_Advance_Deposit";
                        pKey = "Advance_Deposit_Id";
                        break;

                    case DetailType.UnappliedCash:
                        table = "AR_Unapplied_Cash";
                        pKey = "Unapplied_Cash_Id";
                        break;

                    case DetailType.Invoice:
                    case DetailType.Miscellaneous:
                    default:
                        throw new QualelixEftException(string.Format("Usage: Don't call method for {0}", paymentApplication.DetailType));
                }

                // The in-memory amount is set to zero before the update runs, so the object shows
                // zero even if the database update then fails.
                paymentApplication.Amount = 0M;

                // Only Amount is cleared; Used_Amount and the other columns keep their stored
                // values.
                string qry = $"update {table} set Amount = 0 where {pKey} = @id";

                // This command is used without the SqlCommand cast, and its id parameter is built
                // through CreateParameter. It runs with the default CommandType of Text.
                using (var command = Db.CreateCommand())
                {
                    command.CommandText = qry;
                    if (transaction != null) command.Transaction = transaction;
                    var idParameter = command.CreateParameter();
                    idParameter.ParameterName = "@id";
                    idParameter.Value = paymentApplication.Id;
                    command.Parameters.Add(idParameter);
                    command.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return false;
            }
        }

        /// <summary>
        /// Create AR_Unapplied_Cash record.
        /// </summary>
        /// <param name="depositCheckId"></param>
        /// <param name="customerNumber"></param>
        /// <param name="depositDate"></param>
        /// <param name="amount"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int CreateUnappliedCash(int depositCheckId, string customerNumber, DateTime depositDate, decimal amount, SqlTransaction transaction)
        {
            try
            {
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    // Adds an unapplied cash row with a used amount of zero and returns its new id
                    // from the output parameter. Any failure gives zero.
                    command.CommandText = "dbo.Unapplied_Cash_ADD";
                    command.CommandType = CommandType.StoredProcedure;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
                    command.Parameters.AddWithValue("@customer_number", customerNumber);
                    command.Parameters.AddWithValue("@deposit_date", depositDate);
                    command.Parameters.AddWithValue("@amount", amount);
                    command.Parameters.AddWithValue("@used_amount", 0);

                    var outputParameter = new SqlParameter("@unapplied_cash_id", SqlDbType.Int);
                    outputParameter.Direction = ParameterDirection.Output;
                    command.Parameters.Add(outputParameter);

                    command.ExecuteNonQuery();

                    return Convert.ToInt32(outputParameter.Value);
                }
            }
            catch (Exception e)
            {
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return 0;
            }
        }

        /// <summary>
        /// Create AR_Advance_Deposit record.
        /// </summary>
        /// <param name="depositCheckId"></param>
        /// <param name="customerNumber"></param>
        /// <param name="depositDate"></param>
        /// <param name="jobNumber"></param>
        /// <param name="amount"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int CreateAdvanceDeposit(int depositCheckId, string customerNumber, DateTime depositDate, string jobNumber, decimal amount,
            SqlTransaction transaction)
        {
            try
            {
                using (var command = Db.CreateCommand() as SqlCommand)
                {
                    if (command == null) throw new QualelixEftException("The connection factory did not create the command.");

                    // Same flow as CreateUnappliedCash, with the job number also passed to the
                    // procedure. The new advance deposit id is returned, or zero on any failure.
                    command.CommandText = "dbo.Advance_Deposit_ADD";
                    command.CommandType = CommandType.StoredProcedure;

                    if (transaction != null) command.Transaction = transaction;

                    command.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
                    command.Parameters.AddWithValue("@customer_number", customerNumber);
                    command.Parameters.AddWithValue("@deposit_date", depositDate);
                    command.Parameters.AddWithValue("@job_number", jobNumber);
                    command.Parameters.AddWithValue("@amount", amount);
                    command.Parameters.AddWithValue("@used_amount", 0);

                    var outputParameter = new SqlParameter("@advance_deposit_id", SqlDbType.Int);
                    outputParameter.Direction = ParameterDirection.Output;
                    command.Parameters.Add(outputParameter);

                    command.ExecuteNonQuery();

                    return Convert.ToInt32(outputParameter.Value);
                }
            }
            catch (Exception e)
            {
                _logger.Write(e, "");
                QualelixEftExceptions.TryEmailError(e);
                return 0;
            }
        }

        /// <summary>
        /// Set the invoice Has_Pending_EFT flag to true or false.
        /// </summary>
        /// <param name="invoiceNumber"></param>
        /// <param name="hasPending"></param>
        /// <returns></returns>
        public ProcessProblemItem UpdateHasPendingEft(int invoiceNumber, bool hasPending)
        {
            try
            {
                // Matches on Invoice_Number rather than Invoice_Id, so every invoice row with that
                // number is updated. The flag is stored as 'Y' or 'N'.
                using (var query = Db.CreateQuery("update AR_Invoice set Has_Pending_EFT = @hasPending where Invoice_Number = @invoiceNumber"))
                {
                    query.AddParameter("hasPending", hasPending ? "Y" : "N", DbType.String);
                    query.AddParameter("invoiceNumber", invoiceNumber, DbType.Int32);
                    query.ExecuteVoid();
                }
                
                return new ProcessProblemItem();
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
                var message = string.Format(Resources.ProcessProblemUpdatePendingEft, invoiceNumber, hasPending);
                return new ProcessProblemItem(ProcessProblem.UpdatePendingEft, message, exc);
            }
        }

        /// <summary>
        /// Update the invoice Has Pending EFT flag to true or false by using the 
        /// ACH record internal identifier.
        /// </summary>
        /// <param name="achId"></param>
        /// <param name="hasPending"></param>
        /// <returns></returns>
        public ProcessProblemItem UpdateHasPendingEftByAchId(int achId, bool hasPending = false)
        {
            try
            {
                // Updates every invoice linked to the ACH row through AR_ACH_Invoice. With the
                // default argument the flag is cleared to 'N'.
                using (var query = Db.CreateQuery($"update i set i.Has_Pending_EFT = @hasPending "
                    + "from AR_Invoice i "
                    + "join AR_ACH_Invoice achi on achi.Invoice_Id = i.Invoice_Id "
                    + "join AR_ACH ach on ach.ACH_Id = achi.ACH_Id "
                    + "where ach.ACH_Id = @achId"))
                {
                    var updatePendingValue = hasPending ? "Y" : "N";

                    query.AddParameter("hasPending", updatePendingValue, DbType.String);
                    query.AddParameter("achId", achId, DbType.Int32);
                    query.ExecuteVoid();

                    return new ProcessProblemItem();
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
                // The ACH id takes the place of the invoice number in the same resource message
                // that UpdateHasPendingEft uses.
                var message = string.Format(Resources.ProcessProblemUpdatePendingEft, achId, hasPending);
                return new ProcessProblemItem(ProcessProblem.UpdatePendingEft, message, exc);
            }
        }

        /// <summary>
        /// Gets branch code from the customers record.
        /// </summary>
        /// <param name="customerNumber"></param>
        /// <returns></returns>
        public string GetBranchCode(string customerNumber)
        {
            try
            {
                // Looks up the branch through the customer's Branch_Id. The result is "N/A" when
                // the customer is not found, when the code is null, or when the query fails.
                using (var query = Db.CreateQuery($"select Branch_Code from AR_Branch b join AR_Customer c on c.Branch_Id = b.Branch_Id where c.Customer_Number = @customerNumber"))
                {
                    query.AddParameter("@customerNumber", customerNumber, DbType.String);
                    using (var r = query.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            return r.ReadString("Branch_Code", "N/A");
                        }
                        return "N/A";
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, ProcessProblem.SubmitTransactionGetBranchCode.ToString());
                return "N/A";
            }
        }

        /// <summary>
        /// Locks a designated data item to prevent access from other processes. 
        /// This function will create a Lock Table record and update the 
        /// Lock Table Id field of the calling method.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ProcessProblemItem LockTableRecord(LockTableParameters parameters)
        {
            try
            {
                // The stored procedure decides whether the lock is granted. The lock time sent is
                // the current local time.
                using (var query = Db.CreateQuery("SEFT_LockTable_Acquire", CommandType.StoredProcedure))
                {
                    query.AddParameter("tableName", parameters.TableName, DbType.String, ParameterDirection.Input);
                    query.AddParameter("code", parameters.Code, DbType.String, ParameterDirection.Input);
                    query.AddParameter("userCode", parameters.UserCode, DbType.String, ParameterDirection.Input);
                    query.AddParameter("lockTime", DateTime.Now, DbType.DateTime, ParameterDirection.Input);
                    query.AddParameter("form", parameters.Form, DbType.String, ParameterDirection.Input);
                    query.AddParameter("description", parameters.Description, DbType.String, ParameterDirection.Input);
                    query.AddParameter("tableOrProc", parameters.TableOrProcedure, DbType.String, ParameterDirection.Input);
                    query.AddParameter("applicationId", parameters.ApplicationId, DbType.String, ParameterDirection.Input);

                    // The output parameter is a SqlParameter added straight to the query's
                    // parameter collection, and it receives the new lock record id.
                    var outputParameter = new SqlParameter("lockTableId", SqlDbType.Int, 4) { Direction = ParameterDirection.Output };
                    query.Parameters.Add(outputParameter);
                    query.ExecuteVoid();

                    // The id is written back into the caller's parameters object, where
                    // ReleaseLock later reads it. A database null here makes the cast throw, which
                    // the catch turns into the lock-exception problem.
                    parameters.LockTableId = (int)outputParameter.Value;

                    // A zero id means the procedure did not grant the lock. That is reported as an
                    // acquisition failure, distinct from the exception problem below, which
                    // carries the table name.
                    if (parameters.LockTableId == 0)
                    {
                        return new ProcessProblemItem(ProcessProblem.GeneralLockAcquisitionFailed);
                    }

                    return new ProcessProblemItem();
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
                return new ProcessProblemItem(ProcessProblem.GeneralLockAcquisitionException, parameters.TableName);
            }
        }

        /// <summary>
        /// External interface to release the lock on a specific locked resource.
        /// </summary>
        /// <param name="parameters"></param>
        public void ReleaseLock(LockTableParameters parameters)
        {
            // Releases only when the parameters report an acquired lock. The release is keyed by
            // table name and code, not by LockTableId.
            if (!parameters.LockAcquired()) return;
            _ReleaseLock(parameters.TableName, parameters.Code);
        }

        /// <summary>
        /// Gets a list of the last three AR_ACH payment records.
        /// </summary>
        /// <param name="customerNumber"></param>
        /// <returns></returns>
        public List<PaymentLineItem> GetPaymentLineItems(string customerNumber)
        {
            var records = new List<PaymentLineItem>();

            try
            {
                // Reads at most the three ACH rows with the latest Entered_Date for the customer.
                // Inner joins on invoice and GL account leave out ACH rows lacking either related
                // row.
                using (var query = Db.CreateQuery("select top 3 ach.Entered_Date, ach.Submit_Date, ach.Description, ach.Credit_Card, "
                    + "ach.Type_UAIM, ach.Amount, ach.Trans_Status, ach.Card_Type, i.Invoice_Number, gla.Account_Code, ach.JobNumber, ach.Last_Four_Digits from AR_ACH ach "
                    + "join AR_Invoice i on i.Invoice_Id = ach.Invoice_Id "
                    + "join GL_Account gla on gla.Account_Id = ach.Misc_Account_Id "
                    + "join AR_Customer c on c.Customer_Id = ach.Customer_Id where c.Customer_Number = @customerNumber order by Entered_Date desc", CommandType.Text))
                {
                    query.AddParameter("@customerNumber", customerNumber, DbType.String, ParameterDirection.Input);

                    using (var r = query.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Amount is formatted as currency in the current culture; under en-US,
                            // 1234.5 becomes "$1,234.50". The helper methods below build the
                            // display text for date, type, method and status from the same row.
                            records.Add(new PaymentLineItem
                            {
                                EnteredDate = r.ReadDate("Entered_Date") ?? DateTime.MinValue,
                                Amount = (r.ReadDecimal("Amount") ?? 0M).ToString("C", CultureInfo.CurrentCulture),
                                SubmitDate = _GetSubmitDateString(r),
                                Description = r.ReadString("Description"),
                                Type = _GetTypeString(r),
                                Method = _GetMethodString(r),
                                Status = _GetStatusString(r),
                                TypeUaim = r.ReadString("Type_UAIM", ""),
                                InvoiceNumber = r.ReadInt("Invoice_Number") ?? 0,
                                JobNumber = r.ReadString("JobNumber", "")
                            });
                        }
                        return records;
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, ProcessProblem.SubmitTransactionGetBranchCode.ToString());
            }

            // If reading fails part-way, the exception is logged and the items already read are
            // returned. An error before the first row gives an empty list.
            return records;
        }

        /// <summary>
        /// Find the Used_Amount field in either the AR_Unapplied_Cash or AR_Advance_Deposit tables,
        /// given the selected ach primary key.
        /// </summary>
        /// <param name="achId"></param>
        /// <param name="typeUaim"></param>
        /// <returns></returns>
        public decimal GetUsedAmountOfUnappliedCashOrAdvanceDeposit(int achId, string typeUaim)
        {
            // -1 is returned when no matching row exists or the query fails. This keeps those
            // cases apart from a real used amount of zero.
            decimal usedAmount = -1.0M;

            // "U" selects the unapplied cash query. Any other value, including null, selects the
            // advance deposit query. Both reach the used amount through the ACH row's
            // Deposit_Check_Id and its detail lines.
            string qry = typeUaim == "U"
                ? "select ach.Deposit_Check_Id, ach.Customer_Id, ach.Type_UAIM, x.Used_Amount from AR_ACH ach "
                  + "join AR_Deposit_Check dc on dc.Deposit_Check_Id = ach.Deposit_Check_Id "
                  + "join AR_Deposit_Check_Detail dcd on dcd.Deposit_Check_Id = dc.Deposit_Check_Id "
                  + "join AR_Unapplied_Cash x on x.Unapplied_Cash_Id = dcd.Unapplied_Cash_Id where ach.Ach_Id = @achId"
                : "select ach.Deposit_Check_Id, ach.Customer_Id, ach.Type_UAIM, x.Used_Amount from AR_ACH ach "
                  + "join AR_Deposit_Check dc on dc.Deposit_Check_Id = ach.Deposit_Check_Id "
                  + "join AR_Deposit_Check_Detail dcd on dcd.Deposit_Check_Id = dc.Deposit_Check_Id "
                  + "join AR_Advance_Deposit x on x.Advance_Deposit_Id = dcd.Advance_Deposit_Id where ach.Ach_Id = @achId";

            try
            {
                using (var query = Db.CreateQuery(qry, CommandType.Text))
                {
                    query.AddParameter("@achId", achId, DbType.Int32, ParameterDirection.Input);
                    using (var r = query.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            // Only the first joined row is read, and a null Used_Amount becomes
                            // zero rather than the -1 fallback.
                            usedAmount = r.ReadDecimal("Used_Amount").GetValueOrDefault();
                        }
                        return usedAmount;
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, ProcessProblem.SubmitTransactionGetBranchCode.ToString());
                return usedAmount;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs the release procedure. Any error is logged and swallowed, so callers of ReleaseLock
        /// never see a failed release.
        /// </summary>
        private void _ReleaseLock(string tableName, string code)
        {
            try
            {
                using (var query = Db.CreateQuery("SEFT_LockTable_Release", CommandType.StoredProcedure))
                {
                    query.AddParameter("tableName", tableName, DbType.String, ParameterDirection.Input);
                    query.AddParameter("code", code, DbType.String, ParameterDirection.Input);
                    query.ExecuteVoid();
                }
            }
            catch (Exception exc)
            {
                _logger.Write(exc, "");
            }
        }

        private string _GetStatusString(IDataReader r)
        {
            var status = r.ReadString("Trans_Status", "");

            if (status.IsNullOrEmpty()) return "";

            // "previouslyfunded" in any letter case is shortened to "PREV FUNDED". Other statuses
            // are shown exactly as stored, and a null status becomes an empty string.
            if (status.Equals("previouslyfunded", StringComparison.CurrentCultureIgnoreCase))
                return "PREV FUNDED";

            return status;
        }

        private string _GetMethodString(IDataReader r)
        {
            var card = r.ReadString("Card_Type", "");
            var lastFour = r.ReadString("Last_Four_Digits", "");
            // Joins the card type and last four digits with a space, so "VISA" and "1234" give
            // "VISA 1234". When both are empty the result is a single space.
            return $"{card} {lastFour}";
        }

        private string _GetSubmitDateString(IDataReader r)
        {
            // A null submit date is treated the same as DateTime.MinValue. Both give an empty
            // string; any other date uses the current culture's short date pattern.
            var submitDate = r.ReadDate("Submit_Date") ?? DateTime.MinValue;
            if (submitDate == DateTime.MinValue) return ""; // empty

            return submitDate.ToString("d");
        }

        private string _GetTypeString(IDataReader r)
        {
            var typeUaim = r.ReadString("Type_UAIM", "");
            if (typeUaim.IsNullOrEmpty()) return "";

            // Maps the type letter to a label, adding the job, invoice number or account code when
            // present. For example, "A" with job 552 gives "Job 552", and "M" with account 4000
            // gives "Misc GL: 4000".
            switch (typeUaim)
            {
                case "U":
                    return "Unapplied Cash";

                case "A":
                    var job = r.ReadString("JobNumber", "");
                    return job.IsNullOrEmpty() ? "Advance Deposit" : $"Job {job}";

                case "I":
                    var invoiceNumber = r.ReadString("Invoice_Number", "");
                    if (invoiceNumber.IsNullOrEmpty()) return "Invoice";
                    return $"Invoice {invoiceNumber}";

                case "M":
                    var accountCode = r.ReadString("Account_Code", "");
                    return accountCode.IsNullOrEmpty() ? "Misc GL" : $"Misc GL: {accountCode}";
            }

            // An unrecognized type letter falls through the switch and yields an empty string.
            return "";
        }

        #endregion Private Methods
    }
}
