/*
 * Names sections of code; PostPaymentsReversePosting takes the implicit value 1.
 */
namespace PaymentProcessing.Utility
{
    public enum CodeSection
    {
        Unspecified = 0,
        PostPaymentsReversePosting
    }
}
