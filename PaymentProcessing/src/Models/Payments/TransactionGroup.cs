/*
 * Groups transactions as ACH, credit card or previously funded, with Unknown as zero.
 */
namespace PaymentProcessing.Models.Payments
{
    public enum TransactionGroup
    {
        Unknown = 0,
        ACH = 1,
        CreditCards = 2,
        PrevFundedTransactions = 3,
    }
}
