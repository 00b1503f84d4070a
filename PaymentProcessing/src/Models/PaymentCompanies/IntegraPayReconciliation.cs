/*
 * Declares an empty reconciliation model class with no members.
 */
namespace PaymentProcessing.Models.PaymentCompanies
{
    public class IntegraPayReconciliation
    {
    }
}
