/*
 * Holds the lowercase action strings for sale and credit transactions.
 */
namespace PaymentProcessing.Models.Processors
{
    public class TransactionAction
    {
        public const string SALE = "sale";
        public const string CREDIT = "credit";
    }
}
