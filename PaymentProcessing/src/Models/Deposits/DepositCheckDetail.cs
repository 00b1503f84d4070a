/*
 * Property bag for one detail line of a deposit check, linking it to its check and batch and
 * carrying an amount and a DetailType.
 */
namespace PaymentProcessing.Models.Deposits
{
    public class DepositCheckDetail
    {
        public int Id { get; set; }
        public int DepositCheckId { get; set; }
        public int DepositBatchId { get; set; }
        public decimal Amount { get; set; }
        public DetailType DetailType { get; set; }

        /// <summary>
        /// These reference ids have no initializers, so any not set stay 0.
        /// </summary>
        public int UnappliedCashId { get; set; }
        public int AdvancedDepositId { get; set; }
        public int InvoiceId { get; set; }
        public int InvoiceNumber { get; set; }
        public string AccountCode { get; set; }
        public string CategoryCode { get; set; }
    }
}
