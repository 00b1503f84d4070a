/*
 * Holds a dispute record for both the summary and the detail interface. It covers merchant, trace
 * and dispute identifiers, amount, dates and status, and adds detail text, result JSON and a raw
 * object.
 */
using System;
using System.Collections.Generic;

namespace PaymentProcessing.Processors
{
    public class Dispute : IDisputeDtail, IDispute
    {
        /// <summary>
        /// Builds a new list on each call, so a caller may edit it freely; it names the detail
        /// fields and Raw but not ResultJson.
        /// </summary>
        static public IList<string> DefaultHiddenColumns()
        {
            return new List<string> { "Comment", "Action", "Adjustment", "Reason", "InformationRequired", "Raw" };
        }

        public string MerchantId { get; set; }

        public string TraceNumber { get; set; }

        public string DisputeNumber { get; set; }

        public string DisputeToken { get; set; }

        public decimal Amount { get; set; }

        public DateTime LastUpdated { get; set; }

        public DateTime DueDate { get; set; }

        public DisputeStatus Status { get; set; }

        // IDisputeDtail
        public string Comment { get; set; }

        public string Action { get; set; }

        public string Adjustment { get; set; }

        public string Reason { get; set; }

        public string InformationRequired { get; set; }

        public string ResultJson { get; set; }

        public object Raw { get; set; }
    }
}
