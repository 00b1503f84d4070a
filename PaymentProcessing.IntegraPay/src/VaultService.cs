using System.Configuration;
using System.Net;
using PaymentProcessing.IntegraPay.Contracts;
using PaymentProcessing.Processors.Exceptions;

namespace PaymentProcessing.IntegraPay
{
    /// <summary>
    /// Server side of the card vault: posts the XML vault commands and reads the XML reply. The
    /// appSetting IntegraPayVaultServiceUrl, when present, replaces the gateway address.
    /// </summary>
    public class VaultService
    {
        private const string URL_TEST = "https://testpayments.integrapay.com.au/Vault/VaultService.aspx";
        private const string URL_LIVE = "https://payments.integrapay.com.au/Vault/VaultService.aspx";
        private readonly string _Login;
        private readonly string _SecureKey;
        private readonly bool _Test;

        public VaultService(string login, string secureKey, bool test)
        {
            _Login = login;
            _SecureKey = secureKey;
            _Test = test;
        }

        /// <summary>
        /// Opens a vault entry for the payer and returns the token of the page the card is typed on.
        /// </summary>
        public string PreAddToVault(string payerUniqueId, string returnUrl)
        {
            VaultResponse r = _Post(new PreAddRequest { Username = _Login, Password = _SecureKey, PayerUniqueId = payerUniqueId, ReturnUrl = returnUrl });
            if (r.Result != "OK")
                throw new QualelixEftException(r.ErrorMessage ?? r.Result);
            return r.WebPageToken;
        }

        /// <summary>
        /// Reads what was saved on the vault page for the given page token.
        /// </summary>
        public VaultResponse PostAddToVault(string webPageToken)
        {
            return _Post(new PostAddRequest { Username = _Login, Password = _SecureKey, WebPageToken = webPageToken });
        }

        private VaultResponse _Post<T>(T request)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                string url = ConfigurationManager.AppSettings["IntegraPayVaultServiceUrl"] ?? (_Test ? URL_TEST : URL_LIVE);
                return SerializationHelper.Deserialize<VaultResponse>(client.UploadString(url, SerializationHelper.Serialize(request)));
            }
        }
    }
}
