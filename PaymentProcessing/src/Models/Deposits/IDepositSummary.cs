/*
 * Read-only deposit summary: the number of items and their total amount.
 */
namespace PaymentProcessing.Models.Deposits
{
    public interface IDepositSummary
    {
        int Items { get; }
        decimal Amount { get; }
    }
}
