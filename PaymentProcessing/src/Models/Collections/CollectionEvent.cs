/*
 * Property bag for a collection event tied to a customer number, with activity and queue ids and
 * codes, a posting date, payment and balance amounts, and credit and deposit ids. It has no
 * behavior; unset ids stay 0 and strings stay null.
 */
using System;

namespace PaymentProcessing.Models.Collections
{
    public class CollectionEvent
    {
        public int Id { get; set; }
        public string CustomerNumber { get; set; }
        public int CollectionActivityId { get; set; }
        public string CollectionActivityCode { get; set; }
        public int CollectionQueueId { get; set; }
        public DateTime PostingDate { get; set; }
        public string Description { get; set; }
        public string CollectionStatusCode { get; set; }
        public decimal Payment { get; set; }
        public decimal Balance { get; set; }
        public int CreditId { get; set; }
        public int DepositId { get; set; }
        public string UserCode { get; set; }
    }
}
