/*
 * Carries one transaction's values as plain settable properties with no validation or defaults, so
 * a caller fills them in before passing the object on as an IProcessorTransaction.
 */
using System;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Models.Processors
{
    /// <summary>
    /// Values sent to a processor for one transaction.
    /// </summary>
    public class ProcessorTransaction : IProcessorTransaction
    {
        /// <summary>
        /// Holds a TransactionAction value, such as "sale" or "credit".
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// If never set, this stays at DateTime.MinValue.
        /// </summary>
        public DateTime TransactionDate { get; set; }

        public decimal AuthorizationAmount { get; set; }

        /// <summary>
        /// Unlike AuthorizationAmount, this is nullable, so a transaction can carry no tax figure
        /// rather than zero.
        /// </summary>
        public decimal? TaxAmount { get; set; }

        public string CustomerNumber { get; set; }

        public string Description { get; set; }

        public string TransactionReference { get; set; }

        public string AuthorizationCode { get; set; }

        public string TraceNumber { get; set; }

        public string AuditUser { get; set; }

        /// <summary>
        /// Starts null until a caller assigns it.
        /// </summary>
        public IPaymentInfo PaymentInfo { get; set; }

        public IBillingAddress BillingAddrInfo { get; set; }

        public string ReferenceId { get; set; }

        public bool IsCommercial { get; set; }

        public bool IsRecurring { get; set; }

        public string ProcurementCode { get; set; }

        public string OrderNumber { get; set; }
    }
}
