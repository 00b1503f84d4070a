/*
 * Holds one dispute record for the IDispute contract, linked to a transaction by AchId and to its
 * customer, merchant and trace number. StatusText turns the Status enum into a display label. Any
 * status not listed falls back to "Unknown".
 */
using System;
using System.ComponentModel;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Models.Processors
{
    public class DisputeCacheItem : IDispute
    {
        public int Id { get; set; }

        public int AchId { get; set; }

        [DisplayName("Customer #")]
        public string CustomerNumber { get; set; }

        [DisplayName("Merchant Id")]
        public string MerchantId { get; set; }

        [DisplayName("Trace #")]
        public string TraceNumber { get; set; }

        [DisplayName("Dispute #")]
        public string DisputeNumber { get; set; }

        [DisplayName("Dispute Token")]
        public string DisputeToken { get; set; }

        [DisplayName("Dispute Amount")]
        public decimal Amount { get; set; }

        [DisplayName("Last Updated")]
        public DateTime LastUpdated { get; set; }

        [DisplayName("Due Date")]
        public DateTime DueDate { get; set; }

        [DisplayName("Status")]
        public DisputeStatus Status { get; set; }

        /// <summary>
        /// Status and StatusText both carry the "Status" caption, so anything that lists properties
        /// by display name shows two columns with the same title.
        /// </summary>
        [DisplayName("Status")]
        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case DisputeStatus.DocumentsNeeded: return "Documents Needed";
                    case DisputeStatus.Reviewing: return "Reviewing";
                    case DisputeStatus.Pending: return "Pending";
                    case DisputeStatus.Won: return "Won";
                    case DisputeStatus.Lost: return "Lost";
                    case DisputeStatus.Recalled: return "Recalled";
                    case DisputeStatus.Expired: return "Expired";
                    case DisputeStatus.Deleted: return "Deleted";
                    default: return "Unknown";
                }
            }
        }
    }
}
