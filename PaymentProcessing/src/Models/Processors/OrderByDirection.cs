/*
 * Sort direction: ascending is zero, the default, and descending is one.
 */
namespace PaymentProcessing.Models.Processors
{
    public enum OrderByDirection
    {
        Asc = 0,
        Desc = 1
    }
}
