/*
 * Declares the data operations behind ACH transaction processing and payment posting. They record
 * submission, pre-submission and void results, and read and delete ACH invoice links. They build
 * deposit checks and their details, deposit batches, unapplied cash and advance deposits, and they
 * adjust invoices and payment applications. They also take and release table locks. Many status
 * updates report their outcome as a ProcessProblemItem, and many deposit methods take an optional
 * SqlTransaction that defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using PaymentProcessing.Models.Deposits;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Models.Miscellaneous;
using PaymentProcessing.Utility;
using PaymentProcessing.Models;

namespace PaymentProcessing.DataServices
{
    public interface ITransactionDataService
    {
        /// <summary>
        /// Only achId, transactionReference, status and the three response strings are required;
        /// the rest have defaults, for example submitted is true, previousAchId is 1 and
        /// authorizationCode is empty.
        /// </summary>
        ProcessProblemItem UpdateTransactionOnSubmissionResponse(int achId, string transactionReference, TransactionStatus status,
            string responseType, string responseCode, string message, string authorizationCode = "",
            bool submitted = true, DateTime? submittedDate = null, string unknownResponseType = null, int previousAchId = 1, DateTime? settledDate = null);

        ProcessProblemItem UpdateTransactionPreSubmission(int achId, DateTime holdDate);

        ProcessProblemItem UpdateTransactionOnVoid(int achId, DateTime voidDate, string userCode);

        IList<AchInvoice> GetAchInvoices(int achId);

        /// <summary>
        /// When achId is omitted it is 0.
        /// </summary>
        ProcessProblemItem DeleteAchInvoice(int achInvoiceId, int achId = 0);

        TransactionStatus GetTransactionStatus(int achId);

        bool TransactionIsReadyStatus(int achId);

        int CreateDepositCheck(DepositCheck depositCheck, int achId, SqlTransaction transaction = null);

        DepositCheck GetDepositCheck(int achId, SqlTransaction transaction = null);

        int CreateDepositCheckDetail(DepositCheckDetail detail, SqlTransaction transaction = null);

        /// <summary>
        /// Overload that takes each detail field as its own argument instead of a
        /// DepositCheckDetail object.
        /// </summary>
        int CreateDepositCheckDetail(int depositBatchId, int depositCheckId, string typeUAIM, int unappliedCashId, int advanceDepositId, int invoiceNumber, string incomeAccountCode, decimal amount, string categoryCode, SqlTransaction transaction = null);

        List<DepositCheckDetail> GetDepositCheckDetailRecords(int depositCheckId, SqlTransaction transaction = null);

        DepositBatch GetDepositBatch(string batchCode);

        bool UpdateDepositBatchTotals(int depositBatchId, decimal tapeTotal, decimal enteredAmount);

        bool AdjustInvoicePaymentAndNetDue(int invoiceId, decimal amount, SqlTransaction transaction = null);

        PaymentApplication GetPaymentApplication(DetailType type, int id, SqlTransaction transaction = null);

        bool ZeroPaymentApplication(PaymentApplication paymentApplication, SqlTransaction transaction = null);

        /// <summary>
        /// Unlike most deposit methods, this and CreateAdvanceDeposit need an explicit
        /// SqlTransaction argument with no default.
        /// </summary>
        int CreateUnappliedCash(int depositCheckId, string customerNumber, DateTime depositDate, decimal amount, SqlTransaction transaction);

        int CreateAdvanceDeposit(int depositCheckId, string customerNumber, DateTime depositDate, string jobNumber, decimal amount, SqlTransaction transaction);

        ProcessProblemItem UpdateHasPendingEft(int invoiceNumber, bool hasPending);

        /// <summary>
        /// The one-argument call passes false for hasPending.
        /// </summary>
        ProcessProblemItem UpdateHasPendingEftByAchId(int achId, bool hasPending = false);

        string GetBranchCode(string customerNumber);

        /// <summary>
        /// Takes a lock described by the parameters and reports any trouble as a
        /// ProcessProblemItem; ReleaseLock takes the same parameter type.
        /// </summary>
        ProcessProblemItem LockTableRecord(LockTableParameters parameters);

        void ReleaseLock(LockTableParameters parameters);

        List<PaymentLineItem> GetPaymentLineItems(string customerNumber);

        decimal GetUsedAmountOfUnappliedCashOrAdvanceDeposit(int achId, string typeUaim);
    }
}
