/*
 * Describes a stored customer card: number, type, expiry, billing and auto-pay fields. It is bound
 * to an IAchManager and has load, add, update, tokenize, validation and pending EFT operations.
 */
namespace LansaLor.SWSBill {
    public interface ICreditCard {
        int Customer_CC_Id { get; set; }
        string CustomerNumber { get; set; }
        string CardNumber { get; set; }
        string SubmitFormat { get; set; }
        string CardTypeCode { get; set; }
        string BillingAddress { get; set; }
        string BillingPostalCode { get; set; }
        string ExpirationYear { get; set; }
        string ExpirationMonth { get; set; }
        string AccountName { get; set; }
        bool UseForAutoPay { get; set; }
        bool Encrypted { get; set; }
        int AutoDay { get; set; }
        string LastFour { get; set; }
        string Payment_method { get; set; }
        string Token { get; set; }
        /// <summary>
        /// The interface gives no setter; Bind is the member that takes a manager.
        /// </summary>
        IAchManager Manager { get; }
        string SecurityCode { get; set; }
        decimal MaxNonRecurAmount { get; set; }
        bool Print_Cycle_Invoices { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string UsedForNonRecurAuto { get; set; }
        string PaymentMethodId { get; set; }

        bool Add(string userCode, int customerId);
        bool Load(int customerCCIdToLoad);
        /// <summary>
        /// tokenize defaults to true, so callers that omit it ask for tokenization.
        /// </summary>
        bool Update(string usercode, bool tokenize = true);
        bool Tokenize();
        /// <summary>
        /// cardId defaults to 0 when only a manager is passed.
        /// </summary>
        void Bind(IAchManager manager, int cardId = 0);
        string NormalizeCardtype(string cardtype);
        bool Validate(string cardType, string cardNumber);
        bool TestCardExists(string cardType, string cardNumber, string accountName);
        decimal GetAmountOfPendingEfts(int customerId);
        int ReassignPendingTransactions(int creditCardId, int customerId);
    }
}
