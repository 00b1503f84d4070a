/*
 * Posts a list of previously funded ACH transactions as one deposit batch, all inside a single
 * database transaction. DoPosting checks the batch type, opens the transaction, creates a deposit
 * batch with a negative total, then calls PostTransaction for each transaction. The first
 * non-empty message rolls everything back and is returned; an empty string after the loop means
 * everything was committed. For each transaction, PostTransaction starts a posting, writes a
 * deposit check and one detail row per invoice, confirms the register, may add a collection event,
 * and marks the ACH record as Z-posted.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PaymentProcessing.Data.Collections;
using PaymentProcessing.Models.Collections;
using PaymentProcessing.Models.Deposits;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors.Logging;

#endregion

namespace PaymentProcessing.Data
{
    public sealed class PostPreviouslyFundedPayments : PostingBase
    {
        /// <summary>
        /// Starts as Unknown and is set by the constructor; DoPosting accepts only
        /// PrevFundedTransactions.
        /// </summary>
        private readonly TransactionGroup _batchType = TransactionGroup.Unknown;
        private readonly int _branchId;
        private readonly string _branchCode;
        /// <summary>
        /// DoPosting sets this and PostTransaction reads its DepositBatchId, so the batch must be
        /// created before any transaction is posted.
        /// </summary>
        private DepositBatch _depositBatch;
        private decimal _tapeTotal;
        private string _batchName;
        private readonly DebugLogger _logger;
        private readonly bool _splitAmex;
        private readonly string _merchantId;

        public PostPreviouslyFundedPayments(string userCode, string connectionString, int branchId, string branchCode,
            string merchantId, TransactionGroup batchType, DateTime postingDate)
        {
            UserCode = userCode;
            ConnectionString = connectionString;
            // Becomes the deposit batch description.
            Description = "Posting Z Transactions";
            PostingDate = postingDate;
            _batchType = batchType;
            _branchId = branchId;
            _branchCode = branchCode;
            _merchantId = merchantId;
        }

        /// <summary>
        /// Returns an empty string on success, otherwise a message; despite its name,
        /// successMessage carries the first failure text returned by PostTransaction.
        /// </summary>
        public string DoPosting(List<AchTransaction> transactions)
        {
            var successMessage = string.Empty;
            try
            {
                // Any other batch type returns before a transaction is opened, so nothing needs
                // rolling back.
                if (_batchType == TransactionGroup.PrevFundedTransactions)
                    _batchName = "ZTX";
                else
                    return "Invalid batchType selected!";

                // Must come before the batch is created, because the stored-procedure helpers bind
                // their commands to the current Transaction.
                BeginTransaction();

                // The batch total is the negated sum of invoice amounts: transactions of 100 and
                // 50 sum to 150, giving an entered amount of -150.
                _depositBatch = new DepositBatch
                {
                    CreatedBy = UserCode,
                    Date = PostingDate,
                    Description = Description,
                    EnteredAmount = _CalculateTapeTotal(transactions) * -1M
                };

                // Rejects a zero total, which includes an empty transaction list, and a negative
                // sum of invoice amounts.
                if (_depositBatch.EnteredAmount >= 0)
                {
                    RollbackTransaction();
                    return "Batch Total can't be greater than or equal to Zero!";
                }

                _depositBatch.Memo = "Previously Funded (Z) Transactions";
                _depositBatch.ReadyToDeposit = "N";
                _depositBatch.TapeTotal = _depositBatch.EnteredAmount;
                // The new batch id comes from the stored procedure's output parameter, and zero is
                // treated as a failed insert.
                _depositBatch.DepositBatchId = _CreateBatchDeposit(_depositBatch);
                if (_depositBatch.DepositBatchId == 0)
                {
                    RollbackTransaction();
                    return "Failed to create batch deposit!";
                }

                // Appends the current local date in yyyyMMdd form to the batch name.
                _batchName = _batchName + DateTime.Now.ToString("yyyyMMdd");
                // Stops at the first transaction that returns a message; rows already written for
                // earlier transactions are rolled back with it.
                foreach (var transaction in transactions)
                {
                    successMessage = PostTransaction(transaction);

                    if (!string.IsNullOrEmpty(successMessage))
                    {
                        RollbackTransaction();
                        return successMessage;
                    }
                }

                // Reached only after every transaction posted with an empty result.
                CommitTransaction();
            }
            catch (Exception ex)
            {
                // Any exception from a helper, including database errors, ends up here; the
                // transaction is rolled back and the exception message is returned to the caller.
                RollbackTransaction();
                _logger?.Write(ex, "");
                return ex.Message;
            }

            return successMessage;
        }

        /// <summary>
        /// Runs inside the current transaction, so it can see the deposit check just inserted. If
        /// the output is NULL, ToString gives an empty string, TryParse fails and the method
        /// returns 0.
        /// </summary>
        public int GetRegisterNumber(int depositCheckId)
        {
            using (
                var command = new SqlCommand("dbo.Get_Register_For_Deposit_Check", Connection, Transaction))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
                command.Parameters.Add("@register_number", SqlDbType.Int).Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                var registerNumber = 0;
                int.TryParse(command.Parameters["@Register_Number"].Value.ToString(), out registerNumber);
                return registerNumber;
            }
        }

        private decimal _CalculateTapeTotal(List<AchTransaction> transactions)
        {
            // An empty list sums to 0, which DoPosting then rejects.
            return transactions.Select(i => i.InvoiceAmount).Sum();
        }

        /// <summary>
        /// Returns an empty string when the transaction is fully posted, otherwise a message that
        /// makes DoPosting roll back.
        /// </summary>
        private string PostTransaction(AchTransaction transaction)
        {
            // Posted must be Y in any letter case; a null or empty value is rejected.
            if (string.IsNullOrEmpty(transaction.Posted) || (transaction.Posted.ToUpper() != "Y"))
                return "Transaction not posted!";

            // Reference and RegisterType are set on the base before Start is called, and PostingId
            // is checked afterwards.
            Reference = transaction.CustomerNumber;
            RegisterType = "PYMT";
            Start();
            if (PostingId == 0)
                return "Posting Start returned zero!";

            // The check amount is the negated invoice amount, so a 75 invoice gives a -75 check.
            var depCheck = new DepositCheck
            {
                DepositBatchId = _depositBatch.DepositBatchId,
                TransactionDate = PostingDate,
                PaymentMethod = transaction.PaymentMethodCode,
                PayeeType = PayeeType.Customer,
                CustomerNumber = transaction.CustomerNumber,
                VendorCode = "1",
                EmployeeCode = "1",
                Other = string.Empty,
                CheckNumber = "ACH",
                CheckDate = PostingDate,
                Amount = transaction.InvoiceAmount * -1M,
                Memo = "ACH Z Transactions",
                BranchCode = _branchCode,
                HasImage = "N"
            };

            depCheck.Id = _CreateDepositCheck(depCheck);
            if (depCheck.Id == 0)
                return "Deposit check id can't be zero!";

            // Both stay 1 for every detail row; tapeLine is passed as the unapplied cash id.
            var tapeLine = 1;
            var advanceDepositId = 1;
            string message;

            switch (transaction.TypeUAIM)
            {
                // Only invoice-type ("I") transactions are posted. Each invoice returned for the
                // ACH id gets a detail row with its amount negated, and a zero detail id aborts
                // the transaction.
                case "I":
                    var invoices = GetACHInvoicesForZTrans(transaction.AchId);
                    foreach (var invoice in invoices)
                    {
                        var checkDepDetId = _CreateDepositCheckDetail(_depositBatch.DepositBatchId, depCheck.Id,
                            transaction.TypeUAIM, tapeLine, advanceDepositId, invoice.InvoiceNumber.ToString(),
                            transaction.AccountCode, invoice.InvoiceAmount * -1M, transaction.CategoryCode);
                        if (checkDepDetId == 0)
                            return "Deposit check detail id can't be zero!";
                    }
                    break;
                default:
                    // This return comes after the deposit check was already inserted; DoPosting's
                    // rollback undoes that insert.
                    return "Previously funded transaction is not invoice type!";
            }

            // The register number is looked up from the new deposit check id and then passed to
            // RegisterPostConfirm.
            var registerNum = GetRegisterNumber(depCheck.Id);
            RegisterPostConfirm(registerNum);

            // Adds a collection event only when IsCredit is N in any letter case. The payment is
            // negated back to positive, so a -75 check records a payment of 75.
            if (transaction.IsCredit.ToUpper() == "N")
            {
                //Update collection event
                var newEvent = new CollectionEvent()
                {
                    CustomerNumber = transaction.CustomerNumber,
                    CollectionStatusCode = "N/A",
                    CollectionActivityCode = "Posted Payment",
                    CollectionActivityId = 7,
                    PostingDate = PostingDate,
                    Description = "EFT Payment Reversed",
                    UserCode = UserCode,
                    Payment = depCheck.Amount * -1M,
                    Balance = 0
                };
                var collHandler = new CollectionsHandler();
                // Passing the shared Connection and Transaction puts the event in the same
                // transaction, so it rolls back along with the batch.
                var eventId = collHandler.Add(newEvent, Connection, Transaction);
            }

            // Done last, so an ACH record is marked as Z-posted with its deposit check id only
            // after all of its rows are written.
            _UpdateACHTransZPost(transaction.AchId, depCheck.Id);

            return string.Empty;
        }

        /// <summary>
        /// Looks up a customer id by customer number through an output parameter.
        /// </summary>
        private int GetCustomerId(string customerNumber)
        {
            using (var command = new SqlCommand("dbo.Get_Customer_Id", Connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@Customer_Number", customerNumber);
                command.Parameters.Add("@Customer_Id", SqlDbType.Int).Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                return (int)(command.Parameters["@Customer_Id"].Value ?? 0);
            }
        }

        private int _CreateDepositCheck(DepositCheck depositCheck)
        {
            using (var command = new SqlCommand("dbo.Deposit_Check_ADD", Connection, Transaction))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@deposit_batch_id", depositCheck.DepositBatchId);
                command.Parameters.AddWithValue("@transaction_date", depositCheck.TransactionDate);
                command.Parameters.AddWithValue("@payment_method_code", depositCheck.PaymentMethod);
                // Maps the payee type to a one-letter code (C, V, E, O); a value outside these
                // four adds no @type_cveo parameter.
                switch (depositCheck.PayeeType)
                {
                    case PayeeType.Customer: command.Parameters.AddWithValue("@type_cveo", "C"); break;
                    case PayeeType.Vendor: command.Parameters.AddWithValue("@type_cveo", "V"); break;
                    case PayeeType.Employee: command.Parameters.AddWithValue("@type_cveo", "E"); break;
                    case PayeeType.Other: command.Parameters.AddWithValue("@type_cveo", "O"); break;
                }

                command.Parameters.AddWithValue("@customer_number", depositCheck.CustomerNumber);
                command.Parameters.AddWithValue("@vendor_code", depositCheck.VendorCode);
                command.Parameters.AddWithValue("@employee_code", depositCheck.EmployeeCode);
                command.Parameters.AddWithValue("@other", depositCheck.Other);
                command.Parameters.AddWithValue("@check_number", depositCheck.CheckNumber);
                // Only the date part of CheckDate is sent.
                command.Parameters.AddWithValue("@check_date", depositCheck.CheckDate.Date);
                command.Parameters.AddWithValue("@amount", depositCheck.Amount);
                command.Parameters.AddWithValue("@memo", depositCheck.Memo);
                command.Parameters.AddWithValue("@branch_code", depositCheck.BranchCode);
                command.Parameters.AddWithValue("@has_image", depositCheck.HasImage);
                var parameter = new SqlParameter("@deposit_check_id", SqlDbType.Int);
                parameter.Direction = ParameterDirection.Output;
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
                return Convert.ToInt32(parameter.Value);
            }
        }

        private int _CreateDepositCheckDetail(int depositBatchId, int depositCheckId, string typeUAIM, int unappliedCashId,
            int advanceDepositId, string invNumber, string incomeAccountCode, decimal amount, string categoryCode)
        {
            using (
                var command = new SqlCommand("dbo.Deposit_Check_Detail_ADD", Connection, Transaction))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@deposit_batch_id", depositBatchId);
                command.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
                command.Parameters.AddWithValue("@type_uaim", typeUAIM);
                command.Parameters.AddWithValue("@unapplied_cash_id", unappliedCashId);
                command.Parameters.AddWithValue("@advance_deposit_id", advanceDepositId);
                command.Parameters.AddWithValue("@invoice_number", invNumber);
                command.Parameters.AddWithValue("@income_account_code", incomeAccountCode);
                command.Parameters.AddWithValue("@amount", amount);
                command.Parameters.AddWithValue("@category_code", categoryCode);
                var parameter = new SqlParameter("@check_detail_id", SqlDbType.Int);
                parameter.Direction = ParameterDirection.Output;
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
                return Convert.ToInt32(parameter.Value);
            }
        }

        /// <summary>
        /// Reads the invoices linked to one ACH id inside the current transaction; the reader is
        /// disposed once ReadAchInvoices has built the list.
        /// </summary>
        public IList<AchInvoice> GetACHInvoicesForZTrans(int achId)
        {
            using (
                var command = new SqlCommand("dbo.SEFT_Get_ACH_Invoices_ZTrans", Connection, Transaction))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@ach_id", achId);
                using (var reader = command.ExecuteReader())
                {
                    return AchInvoice.ReadAchInvoices(reader);
                }
            }
        }

        private int _CreateBatchDeposit(DepositBatch depBatch)
        {
            using (
                var command = new SqlCommand("dbo.Deposit_Batch_ADD", Connection, Transaction))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@description", depBatch.Description);
                command.Parameters.AddWithValue("@date", depBatch.Date);
                command.Parameters.AddWithValue("@tape_total", depBatch.TapeTotal);
                // TapeTotal is sent for both the tape total and the entered amount; DoPosting sets
                // the two to the same value.
                command.Parameters.AddWithValue("@entered_amount", depBatch.TapeTotal);
                command.Parameters.AddWithValue("@memo", depBatch.Description);
                command.Parameters.AddWithValue("@ready_to_deposit", depBatch.ReadyToDeposit);
                command.Parameters.AddWithValue("@check_21", "N");
                command.Parameters.AddWithValue("@created_by", depBatch.CreatedBy);
                var parameter = new SqlParameter("@deposit_batch_id", SqlDbType.Int) { Direction = ParameterDirection.Output };
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
                return Convert.ToInt32(parameter.Value);
            }
        }

        /// <summary>
        /// Calls ACH_ZPost with the ACH id and its deposit check id to record the ACH transaction
        /// as Z-posted.
        /// </summary>
        private void _UpdateACHTransZPost(int achId, int depositCheckId)
        {
            using (
                var command = new SqlCommand("dbo.ACH_ZPost", Connection, Transaction))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandTimeout = 0;
                command.Parameters.AddWithValue("@ach_id", achId);
                command.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
                command.ExecuteNonQuery();
            }
        }
    }
}
