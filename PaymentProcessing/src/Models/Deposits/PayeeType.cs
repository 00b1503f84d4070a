/*
 * Classifies a payee as a customer, employee or vendor, or as Other, which is zero.
 */
namespace PaymentProcessing.Models.Deposits
{
    public enum PayeeType
    {
        Other = 0,
        Customer = 1,
        Employee = 2,
        Vendor = 3,
    }
}
