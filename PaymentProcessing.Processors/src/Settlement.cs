/*
 * Describes settled transactions and pages of them. Settlement holds one settled record, with
 * amount, date, response and the identifiers that tie it to an order, a customer and a payment
 * method. SettlementSearchResults wraps one page of those records with its paging numbers, all
 * fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace PaymentProcessing.Processors
{
    public class Settlement
    {
        public string SettlementCode { get; set; }
        public decimal SettledAmount { get; set; }
        public DateTime SettledDate { get; set; }
        public string SettlementResponse { get; set; }
        public string MerchantId { get; set; }

        // from OrderId
        public string TraceNumber { get; set; }

        // from Description
        public string ReferenceId { get; set; }

        public string CustomerNumber { get; set; }

        public string OrderNumber { get; set; }

        // from BillingInfo
        public string CustomerToken { get; set; }

        public string PayMethodToken { get; set; }
    }

    public class SettlementSearchResults
    {
        /// <summary>
        /// Stores the arguments as given, so NumberOfResults need not equal Settlements.Count, and
        /// the list is the caller's own instance.
        /// </summary>
        public SettlementSearchResults(int pageIndex, int pageSize, int numberOfResults, IList<Settlement> settlements)
        {
            PageIndex = pageIndex;
            PageSize = pageSize;
            NumberOfResults = numberOfResults;
            Settlements = settlements;
        }
        public int NumberOfResults { get; }
        public int PageIndex { get; }
        public int PageSize { get; }
        public IList<Settlement> Settlements { get; }
    }
}
