/*
 * Captures a credit card through the gateway's hosted vault page in three steps. ExecutePreCapture
 * registers a payer under a new GUID and gets a page token. GetDocument builds the link to the
 * page with that token. Capture reads the vault result after the user comes back. The page token
 * is shared across these calls in _WebPageToken, and the GUID becomes the payment method token.
 */
using System;
using System.Configuration;
using PaymentProcessing.IntegraPay.Contracts;
using PaymentProcessing.Processors;

namespace PaymentProcessing.IntegraPay
{
    internal class IntegraPayPayMethodCapture : WebCapturePayMethod
    {
        private const string URL_TEST = "https://testpayments.integrapay.com.au/Vault/AddToVault.aspx";
        private const string URL_LIVE = "https://payments.integrapay.com.au/Vault/AddToVault.aspx";
        private IntegraPayProcessor _Processor;
        private VaultService _Vault;
        /// <summary>
        /// Set by ExecutePreCapture; GetDocument and Capture both depend on it.
        /// </summary>
        private string _WebPageToken;

        internal IntegraPayPayMethodCapture(IntegraPayProcessor processor)
            : base(processor.ProcessorInfo)
        {
            _Processor = processor;
            this.UseTestServer = processor.UseTestServer;

            _Vault = new VaultService(_Processor.ProcessorInfo.Login, _Processor.ProcessorInfo.SecureKey, this.UseTestServer);
        }

        public override AllowedMethods SupportedMethods { get { return WebCapturePayMethod.AllCreditCards; } }
        public override bool DocumentIsLink { get { return true; } }
        public override bool ReturnUrlRequired { get { return true; } }
        public override bool HasResponseText { get { return false; } }

        private Guid Token { get; set; }

        protected override bool ExecutePreCapture()
        {
            // The same GUID names the payer in the vault and is later returned as Paymethod_Token.
            Token = Guid.NewGuid();
            _Processor.AddPayer(Token, this.BillingAddress);
            _WebPageToken = _Vault.PreAddToVault(Token.ToString(), this.ReturnUrl);
            // The page token is added to the return URL as a query parameter, so the return
            // request carries it.
            this.ReturnUrl = this.ReturnUrl + "?webPageToken=" + _WebPageToken;
            return true;
        }

        /// <summary>
        /// Reads the vault result for the page token from pre-capture; a cancelled entry returns
        /// a user cancel with no card details.
        /// </summary>
        public override CaptureResult Capture(string responseText = null)
        {
            VaultResponse r = _Vault.PostAddToVault(_WebPageToken);

            // On cancel, a user-cancel result is returned and _WebPageToken is left as it was.
            if (r.SaveResultDescription == "CANCELLED")
            {
                return new CaptureResult(true);
            }

            // IsSuccess needs Result to be exactly "OK". LastFourDigits is the last four
            // characters of the masked number. The month is the expiry's last two characters and
            // the year is the two characters from index 2. Null values leave these fields null.
            CaptureResult result = new CaptureResult(false)
            {
                IsSuccess = r.Result == "OK",
                Message = r.ErrorMessage,
                PaymentType = PaymentType.CreditCard,
                Paymethod_Token = Token.ToString(),
                AccountName = r.CreditCardName,
                LastFourDigits = r.CreditCardNumberMasked?.Substring(r.CreditCardNumberMasked.Length - 4),
                CardType = r.CreditCardType,
                ExpirationMonth = r.CreditCardExpiry?.Substring(r.CreditCardExpiry.Length - 2),
                ExpirationYear = r.CreditCardExpiry?.Substring(2, 2)
            };

            _WebPageToken = null;
            return result;
        }

        public override string GetDocument()
        {
            // The IntegraPayVaultUrl app setting, when present, overrides the built-in test or
            // live URL.
            return (ConfigurationManager.AppSettings["IntegraPayVaultUrl"] ?? (this.UseTestServer? URL_TEST : URL_LIVE)) + "?webPageToken=" + _WebPageToken;
        }
    }
}
