/*
 * Transaction data read when a payment is posted, such as the customer, amount, UAIM type, codes
 * and job number. Posted and BatchCode are the only settable members.
 */
namespace PaymentProcessing.Models
{
    public interface ITransPostingInfo
    {
        int AchId { get; }
        string CustomerNumber { get; }
        bool IsCredit { get; }
        decimal InvoiceAmount { get; }
        string CardType { get; }
        string TypeUAIM { get; }
        string PaymentMethodCode { get; }
        string CategoryCode { get; }
        string AccountCode { get; }
        string JobNumber { get; }
        bool Posted { get; set; }
        string BatchCode { get; set; }
    }
}
