/*
 * Problem codes that a process can report, with None as zero. Each name starts with the area it
 * belongs to, such as General, BatchDeposit, PostPayments, SubmitTransaction or VoidTransaction.
 * The values run without gaps from 0 to 39, so every code is unique.
 */
namespace PaymentProcessing.Utility
{
    public enum ProcessProblem
    {
        None = 0,
        GeneralMethodReturnedNull = 1,
        GeneralUnknownProcessor = 2,
        GeneralProcessorResolution = 3,
        GeneralInfoProcessorInfoNull = 4,
        GeneralMissingOrIncompleteCredentials = 5,
        GeneralMissingOrIncompleteMerchantInfo = 6,
        GeneralBranchUnknown = 7,
        /// <summary>
        /// Lock trouble has two codes: one for an acquisition that fails and one for an exception
        /// thrown while acquiring.
        /// </summary>
        GeneralLockAcquisitionFailed = 8,
        GeneralLockAcquisitionException = 9,
        BatchDepositCreateFailed = 10,
        BatchDepositIsZero = 11,
        PostPaymentsException = 12,        
        PostPaymentsPostingStart = 13,
        PostPaymentsCreateDepositCheck = 14,
        PostPaymentsCreateDepositCheckDetail = 15,
        PostPaymentsCreateAdvanceDeposit = 16,
        PostPaymentsCreateUnappliedCash = 17,
        PostPaymentsAchInvoiceUpdate = 18,
        PostPaymentsBadTransactionType = 19,
        ProcessTransactionFailed = 20,
        ResubmitTransaction = 21,
        SubmitTransaction = 22,
        SubmitTransactionNonReadyStatus = 23,
        SubmitTransactionBadResponseType = 24,
        SubmitTransactionUpdateResponse = 25,
        SubmitTransactionUpdatePreSubmission = 26,
        SubmitTransactionGetBranchCode = 27,
        /// <summary>
        /// Thrown exceptions have two codes, split by whether the running process can go on
        /// afterwards.
        /// </summary>
        ExceptionThrownNonProcessEnding = 28,
        ExceptionThrownProcessEnding = 29,
        VoidTransactionFailed = 30,
        VoidTransactionFailedStatus = 31,
        VoidTransactionUpdateStatus = 32,
        VoidTransactionDeleteAchInvoice = 33,
        AddTransactionFailed = 34,
        CustomerAge = 35,
        NullDepositCheck = 36,
        QualelixTransactionNotFound = 37,
        TransactionFormSubmitNowException = 38,
        UpdatePendingEft = 39,
    }
}
