/*
 * Detail kinds whose underlying values are the characters I, M, A and U.
 */
namespace PaymentProcessing.Models
{
    public enum DetailType
    {
        Invoice = 'I',
        Miscellaneous = 'M',
        AdvancedDeposit = 'A',
        UnappliedCash = 'U',
    }
}
