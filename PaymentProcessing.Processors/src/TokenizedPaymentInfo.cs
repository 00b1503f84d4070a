/*
 * Carries a payment method identified by a token rather than a full account number, in two
 * variants: one for IPaymentInfo alone, and one that also satisfies ICustomerPaymentInfo and adds
 * a customer token. Both keep token, last four digits, card and bank details as plain properties.
 * They reach IPaymentInfo's savings/checking code, encrypted-number and account-number members
 * through explicit implementations. The account-number and encryption calls throw
 * NotImplementedException in both, and the first type's interface tax amount throws as well, so
 * these objects can refer to a token but cannot yield a full account number.
 */
using System;

namespace PaymentProcessing.Processors
{
    public sealed class TokenizedPaymentInfo : IPaymentInfo
    {
        #region Properties

        public PaymentType PaymentType { get; set; }

        public string CustomerNumber { get; set; }

        /// <summary>
        /// Derived from PaymentType, so it cannot be set directly and changes whenever PaymentType
        /// does.
        /// </summary>
        public bool IsCreditCard => PaymentType == PaymentType.CreditCard;

        public string AccountName { get; set; }

        public string Token { get; set; }

        public string LastFourDigits { get; set; }

        #endregion

        public string PaymentMethod { get; set; }

        public string MerchantId { get; set; }

        #region Credit Card Info

        public string ExpirationMonth { get; set; }

        public string ExpirationYear { get; set; }

        public string CardType { get; set; }

        public string SecurityCode { get; set; }

        public string Address { get; set; }

        public string PostalCode { get; set; }

        public bool IsCommercial { get; set; }

        //AVS:String:0-20 (Required for CC Level 3 for Commercial only)
        public string OrderNumber { get; set; }

        //PRO_CLASS:String:0-20 (Corporate Procurement Code - Required for CC Level 3)
        public string ProcurementCode { get; set; }


        #endregion

        private decimal TaxAmount { get; set; }

        #region Bank Info

        public BankAccountType AccountType { get; set; }

        /// <summary>
        /// The getter gives "C" for Checking and "S" for any other account type. The setter
        /// lowercases its input, so "c" or "C" gives Checking, while every other string, whether
        /// "S", "x" or empty, gives Savings. A null value throws a NullReferenceException.
        /// </summary>
        string IPaymentInfo.SavingsOrChecking
        {
            get
            {
                return (AccountType == BankAccountType.Checking) ? "C" : "S";
            }
            set
            {
                AccountType = (value.ToLower() == "c") ? BankAccountType.Checking : BankAccountType.Savings;
            }
        }

        public string RoutingNumber { get; set; }

        /// <summary>
        /// Reachable only through an IPaymentInfo reference, because the explicit implementation
        /// hides it from the class's own members.
        /// </summary>
        string IPaymentInfo.EncryptedNumber { get; set; }
        /// <summary>
        /// Always false, whatever EncryptedNumber holds.
        /// </summary>
        bool IPaymentInfo.IsAccountNumberEncrypted => false;

        decimal IPaymentInfo.TaxAmount
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        string IPaymentInfo.GetAccountNumber()
        {
            throw new NotImplementedException();
        }

        string IPaymentInfo.GetAccountNumber(string decryptionKey)
        {
            throw new NotImplementedException();
        }

        void IPaymentInfo.Encrypt(string number)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Mirrors TokenizedPaymentInfo but also implements ICustomerPaymentInfo and adds
    /// CustomerToken. Its TaxAmount is a public settable property that also satisfies
    /// IPaymentInfo.TaxAmount, so tax can be read and written here.
    /// </summary>
    public sealed class TokenizedCustomerPaymentInfo : ICustomerPaymentInfo, IPaymentInfo
    {
        #region Properties

        public PaymentType PaymentType { get; set; }

        public string CustomerNumber { get; set; }

        public bool IsCreditCard => PaymentType == PaymentType.CreditCard;

        public string AccountName { get; set; }

        public string Token { get; set; }

        public string LastFourDigits { get; set; }

        #endregion

        public string PaymentMethod { get; set; }

        public string MerchantId { get; set; }

        #region Credit Card Info

        public string ExpirationMonth { get; set; }

        public string ExpirationYear { get; set; }

        public string CardType { get; set; }

        public string SecurityCode { get; set; }

        public string Address { get; set; }

        public string PostalCode { get; set; }

        public bool IsCommercial { get; set; }

        #endregion

        #region Bank Info

        public BankAccountType AccountType { get; set; }

        /// <summary>
        /// Same mapping as in TokenizedPaymentInfo: "C" for Checking and "S" otherwise, and any
        /// setter input other than "c" or "C" becomes Savings.
        /// </summary>
        string IPaymentInfo.SavingsOrChecking
        {
            get
            {
                return (AccountType == BankAccountType.Checking) ? "C" : "S";
            }
            set
            {
                AccountType = (value.ToLower() == "c") ? BankAccountType.Checking : BankAccountType.Savings;
            }
        }

        public string RoutingNumber { get; set; }

        string IPaymentInfo.EncryptedNumber { get; set; }
        bool IPaymentInfo.IsAccountNumberEncrypted => false;

        string IPaymentInfo.GetAccountNumber()
        {
            throw new NotImplementedException();
        }

        string IPaymentInfo.GetAccountNumber(string decryptionKey)
        {
            throw new NotImplementedException();
        }

        void IPaymentInfo.Encrypt(string number)
        {
            throw new NotImplementedException();
        }

        public string CustomerToken { get; set; }

        public string ProcurementCode { get; set; }

        public string OrderNumber { get; set; }

        public decimal TaxAmount { get; set; }
        #endregion
    }

}
