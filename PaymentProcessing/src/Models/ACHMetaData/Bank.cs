/*
 * Data holder for a bank entry with an id, code, description, routing number and customer bank
 * text.
 */
namespace PaymentProcessing.Models.ACHMetaData
{
    public class Bank
    {
        public int BankId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string RoutingNumber { get; set; }
        public string CustomerBank { get; set; }
    }
}
