/*
 * Holds an item count and a total amount, the values IDepositSummary exposes.
 */
namespace PaymentProcessing.Models.Deposits
{
    public class DepositSummary : IDepositSummary
    {
        public int Items { get; set; }
        public decimal Amount { get; set; }
    }
}
