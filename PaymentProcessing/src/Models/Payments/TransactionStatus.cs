/*
 * Banded values: negatives, 0 to 2 the normal flow, 100s refund or void, 1000s rejected or
 * previously funded.
 */
namespace PaymentProcessing.Models.Payments
{
    public enum TransactionStatus
    {
        Orphaned = -2,
        None = -1,
        Ready = 0,
        Approved = 1,
        Settled = 2,
        Refunded = 100,
        Voided = 101,
        Rejected = 1000,
        PreviouslyFunded = 1001,
    }
}
