/*
 * Outcomes of a routing-number update: success is zero, and the skips and failures follow it.
 */
namespace PaymentProcessing.Utility
{
    public enum RoutingNumbersUpdateResult
    {
        UpdateSuccessful = 0,
        NoUpdateAvailable = 1,
        UserCancel = 2,
        ProcessorTypeNonSupportive = 3,
        FailGetFileFromAuthority = 4,
        FailExceptionThrown = 5
    }
}
