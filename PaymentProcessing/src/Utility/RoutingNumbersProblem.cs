/*
 * Routing-number update problems; the single member has the implicit value 0.
 */
namespace PaymentProcessing.Utility
{
    public enum RoutingNumbersProblem
    {
        NullRoutingNumbersFileFromFtp
    }
}
