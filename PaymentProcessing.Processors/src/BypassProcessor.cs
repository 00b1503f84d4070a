/*
 * Implements a processor that moves no money: ProcessTransaction answers every transaction with
 * the same successful result without reading it. The lookup, search, settlement, funding, dispute
 * and tokenize members throw NotImplementedException. The status-update call returns false and
 * LiveCreditCardTransaction returns null, so callers that treat this as a general processor must
 * limit themselves to ProcessTransaction.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace PaymentProcessing.Processors
{
    public sealed class BypassProcessor : PaymentProcessor
    {
        #region IPaymentProcess Implementation

        public override string ProcessorName => "Bypass Funding";

        public override bool ProcessesBanks => true;

        public override bool ProcessesCreditCards => true;

        public override TokenizeResult TokenizeAccount(IPaymentInfo info)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The trans argument is ignored. The result carries ResponseType "F", ResponseCode "BYP"
        /// and IsSuccess true, and every other TransactionResult field keeps its default, so
        /// TransactionId, ReferenceId and Message are empty strings and Amount is 0.
        /// </summary>
        public override TransactionResult ProcessTransaction(IProcessorTransaction trans)
        {
            return new TransactionResult
            {
                ResponseType = "F",
                ResponseCode = "BYP",
                IsSuccess = true
            };
        }

        public override DataSet SearchTransactions(DateTime transStartTime, DateTime transEndTime)
        {
            throw new NotImplementedException();
        }

        public override IList<TransactionResult> SearchTransactionsByStatus(string status, DateTime? start = null, DateTime? end = null)
        {
            throw new NotImplementedException();
        }

        public override IList<Dispute> GetDisputesByTransaction(string transactionID)
        {
            throw new NotImplementedException();
        }

        public override IList<TransactionResult> GetSettledTransactions(DateTime? startDate, DateTime? endDate)
        {
            throw new NotImplementedException();
        }
        public override TransactionResult GetSettledTransaction(string transId)
        {
            throw new NotImplementedException();
        }

        public override IList<TransactionResult> GetSettledTransactions(string transId)
        {
            throw new NotImplementedException();
        }

        public override IList<FundingResult> GetFundings(DateTime? startDate, DateTime? endDate)
        {
            throw new NotImplementedException();
        }

        public override IList<TransactionResult> GetFundingSettlements(string fundingId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns false for any id and status, so callers see the update as not recorded.
        /// </summary>
        public override bool SetTransactionStatusUpdateAsReceived(string transactionId, string transactionStatus)
        {
            return false;
        }

        public override TransactionResult SearchTransactionsById(string id, string traceNumber = "")
        {
            throw new NotImplementedException();
        }

        public override DataSet SearchSettledTransactions(DateTime settledTransStartTime, DateTime settledTransEndTime)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null rather than a result object, so callers that read the return value without
        /// a null check will throw.
        /// </summary>
        public override TransactionResult LiveCreditCardTransaction(ITransactionInfo trans)
        {
            return null;
        }
        #endregion
    }
}
