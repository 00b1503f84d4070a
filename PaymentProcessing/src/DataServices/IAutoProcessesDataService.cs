/*
 * Declares data access for automated processes, keyed by processor type: reconciliation data and
 * results, and ACH transactions for submission.
 */
using System;
using System.Collections.Generic;
using PaymentProcessing.Data.PaymentCompanies;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;

namespace PaymentProcessing.DataServices
{
    public interface IAutoProcessesDataService
    {
        ReconciliationData GetNextReconciliationData(ProcessorType type);
        /// <summary>
        /// Saves the settlement window, the process start and end times, and a status with its
        /// reason.
        /// </summary>
        void SaveReconciliationResult(ProcessorType type, DateTime startSettlementData, DateTime endSettlementData, DateTime processStart, DateTime processEnd,
            bool status, string reason);
        IList<AchTransaction> GetTransactionsForSubmission(AchTransactionFilters filters);
    }
}
