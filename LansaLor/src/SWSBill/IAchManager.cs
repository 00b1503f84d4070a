/*
 * Describes a holder of payment gateway settings: merchant credentials, payment method codes,
 * messages and token options. It also has per-customer Refresh, Clear and a customer-edit log
 * call.
 */
namespace LansaLor.SWSBill {
    public interface IAchManager {
        double DbVersion { get; set; }
        string PCICompliant { get; set; }
        string MerchantId { get; set; }
        string MerchantName { get; set; }
        string Password { get; set; }
        string TransmitId { get; set; }
        string CreditCardPaymentMethod { get; set; }
        string BankPaymentMethod { get; set; }
        string CreditCardMessage { get; set; }
        string BankMessage { get; set; }
        string AVSPassword { get; set; }
        string BatchDescription { get; set; }
        bool AuthConfig { get; set; }
        string UserCode { get; set; }
        string APILoginId { get; set; }
        string SecureKey { get; set; }
        /// <summary>
        /// Log path and bank token use are read-only. Banks expose token use as a property, while
        /// cards use the CreditCardsUseTokens method.
        /// </summary>
        string LogPath { get; }
        bool BanksUseTokens { get; }

        void Refresh(int customerId = 0);
        void Clear();
        bool CreditCardsUseTokens();
        void LogCustomerEdit(string CustomerNumber, string Comments, string Action = "", string Usercode = "");
    }
}
