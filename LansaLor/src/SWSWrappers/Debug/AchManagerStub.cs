/*
 * Stands in for the ACH manager with fixed or caller-set values and no storage. Properties hold
 * whatever callers assign. Refresh sets a fixed merchant id, password and database version
 * whatever customerId is passed. Clear and LogCustomerEdit do nothing.
 */
using MelneRex;

namespace LansaLor.SWSWrappers.Debug
{
    public class AchManagerStub : LansaLor.SWSBill.IAchManager
    {
        public double DbVersion { get; set; }
        public string PCICompliant { get; set; }
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string Password { get; set; }
        public string TransmitId { get; set; }
        public string CreditCardPaymentMethod { get; set; }
        public string BankPaymentMethod { get; set; }
        public string CreditCardMessage { get; set; }
        public string BankMessage { get; set; }
        public string AVSPassword { get; set; }
        public string BatchDescription { get; set; }
        public bool AuthConfig { get; set; }
        public string UserCode { get; set; }
        public string APILoginId { get; set; }
        public string SecureKey { get; set; }
        public string LogPath { get; set; }
        public bool BanksUseTokens { get; set; }
        public bool CreditCardsShouldUseTokens { get; set; }

        public void Refresh(int customerId = 0)
        {
            MerchantId = "1";
            Password = "password";
            DbVersion = 6;
        }

        public void Clear()
        { }

        /// <summary>
        /// Returns the CreditCardsShouldUseTokens property, so a test can switch token use on or
        /// off by setting that property.
        /// </summary>
        public bool CreditCardsUseTokens()
        {
            return CreditCardsShouldUseTokens;
        }

        public void LogCustomerEdit(string CustomerNumber, string Comments, string Action = "", string Usercode = "")
        { }
    }
}
