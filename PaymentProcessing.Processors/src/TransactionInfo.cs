/*
 * Carries the data for one transaction request: card number, security code and expiry, amount and
 * optional sales tax, customer and billing name and address. It also holds the merchant, swipe
 * data and flags for sale, address check, customer credit and whether the account number is
 * encrypted.
 */
namespace PaymentProcessing.Processors
{
    public class TransactionInfo : ITransactionInfo
    {
        #region ITransactionEnvelope Members
        public string CardName { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string CardSecurityCode { get; set; }
        public string CardExpirationMonth { get; set; }
        public string CardExpirationYear { get; set; }
        public decimal Amount { get; set; }

        /// <summary>
        /// DO NOT USE! This data element will be replaced in the next release.
        /// </summary>
        public decimal? SalesTaxAmount { get; set; }

        public string CustomerNumber { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BillingStreetAddress { get; set; }
        public string BillingZipCode { get; set; }

        #endregion

        #region ISEFTTransactionEnvelope Members
        /// <summary>
        /// An int, so an id that was never set reads as 0.
        /// </summary>
        public int AchId { get; set; }

        public string MerchantId { get; set; }

        public string SwipeData { get; set; }

        public bool IsSale { get; set; }

        public bool ShouldVerifyAddress { get; set; }

        public bool ShouldCreditCustomer { get; set; }

        public bool IsAccountNumberEncrypted { get; set; }
        #endregion
    }
}
