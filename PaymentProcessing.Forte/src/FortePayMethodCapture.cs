/*
 * Drives Forte's hosted checkout in two steps. GetDocument fills an embedded HTML template with
 * the checkout script URL, an HMAC-MD5 signature, allowed methods and HTML-encoded billing fields.
 * The page posts a JSON response back, and Capture parses it into a CaptureResult. On success,
 * Capture looks up the stored pay method through ForteClient to add the account name and bank
 * details. The constructor must run SetMerchOptions first, because the checkout URLs used by
 * GetDocument are only set there.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using Newtonsoft.Json.Linq;
using PaymentProcessing.Forte.Contracts;
using PaymentProcessing.Forte.Extensions;
using PaymentProcessing.Forte.Service;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Logging;

namespace PaymentProcessing.Forte {
  /// <summary>
  /// Forte web pay method capture.
  /// </summary>
  public sealed class FortePayMethodCapture : WebCapturePayMethod {
    /// <summary>
    /// Both URLs are assigned only in SetMerchOptions, which first loads defaults and may then
    /// override them from the merchant options JSON.
    /// </summary>
    private string URL_TEST;
    private string URL_LIVE;

    private readonly SEFTLogger _seftLogger;
    private readonly string _merchOptions;
    private readonly DebugLogger _logger = new DebugLogger();

    /// <summary>Constructor.</summary>
    /// <param name="info">Processor credentials.</param>
    /// <param name="testServer">True if using test server for capture.</param>
    /// <param name="seftLogger">SEFT Logger reference.</param>
    /// <param name="merchOptions">Merchant options string.</param>
    internal FortePayMethodCapture(ProcessorInfo info, bool testServer, SEFTLogger seftLogger, string merchOptions) : base(info) {
      UseTestServer = testServer;
      _seftLogger = seftLogger;
      _merchOptions = merchOptions;
      SetMerchOptions();
    }

    /// <summary>
    /// Returns true if the processor capture method has response text.
    /// </summary>
    public override bool HasResponseText { get { return true; } }

    /// <summary>
    /// Returns the element name containing the response for the capture form.
    /// </summary>
    public override string ReponseElementId { get { return "response_data"; } }

    /// <summary>
    /// Return the service URL.
    /// </summary>
    private string Url { get { return UseTestServer ? URL_TEST : URL_LIVE; } }

    public override AllowedMethods SupportedMethods { get { return WebCapturePayMethod.AllMethods; } }

    /// <summary>
    /// Reads the optional merchant options as a JSON object whose property names match
    /// case-insensitively. Any parse failure, including JSON that is not an object, is swallowed
    /// and leaves the default URLs in place.
    /// </summary>
    private void SetMerchOptions() {
      // Set the defaults
      URL_TEST = "https://sandbox.forte.net/checkout/v2/js";
      URL_LIVE = "https://checkout.forte.net/v2/js";

      // URL for test and live
      if (!string.IsNullOrEmpty(_merchOptions)) {
        try {
          var jo = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(_merchOptions);
          if (jo != null) {
            // Bit 0x01 marks the live URL as found and bit 0x02 the test URL. Once both are set
            // the value is 3 and the scan stops, so a later duplicate key is ignored.
            int configFound = 0;

            foreach (var jp in jo.Children()) {
              var jk = (JProperty)jp;
              switch (jk.Name.ToUpper()) {
                case "CHECKOUTURLLIVE":
                  URL_LIVE = jk.Value.ToString();
                  configFound = configFound | 0x01;
                  break;
                case "CHECKOUTURLTEST":
                  URL_TEST = jk.Value.ToString();
                  configFound = configFound | 0x02;
                  break;
              }
              // All found?
              if (configFound == 3)
                break;
            }
          }
        }
        catch (Exception) { } // suppress, defaults are loaded
      }
    }

    /// <summary>
    /// Needs non-blank response text. When JSON parsing fails, the error is logged and rethrown as
    /// an ArgumentException that keeps the parse error as its inner exception.
    /// </summary>
    public override CaptureResult Capture(string responseText = null) {
      CaptureResult result = new CaptureResult(false);

      if (string.IsNullOrWhiteSpace(responseText))
        throw new ArgumentException("Response required.", "responseText");

      CheckoutResponse response;
      try {
        response = (CheckoutResponse) new DataContractJsonSerializer(typeof(CheckoutResponse)).ReadObject(ForteClient.StreamFromString(responseText));
      }
      catch (Exception x) {
        _logger.Write(x, "FortePayMethodCapture::Capture - Error parsing response.");
        throw new ArgumentException("Error parsing response.", "responseText", x);
      }

      if (response.response_event == "success") {
        result.IsSuccess = true;
        // Makes sure the token carries the "mth_" prefix: "abc123" becomes "mth_abc123", while
        // "mth_abc" is kept as is.
        result.Paymethod_Token = response.paymethod_token.Substring(0, 4) != "mth_" ? "mth_" + response.paymethod_token : response.paymethod_token;
        result.LastFourDigits = response.last_4;
        if (response.method_used != CardCodes.ACH) {
          result.PaymentType = PaymentType.CreditCard;
          result.CardType = response.method_used;
          result.ExpirationMonth = response.expire_month;
          // Any method other than the ACH code is treated as a card, with the expiry year reduced
          // by Right(2).
          result.ExpirationYear = response.expire_year.Right(2);
        }
        else {
          result.PaymentType = PaymentType.Check;
        }

        // A failed lookup does not fail the capture. The error is logged and emailed, the account
        // name falls back to the billing first and last name, and a check gets routing number
        // "000000000" with a checking account type. The exception is attached while IsSuccess
        // stays true.
        try {
          var pm = FetchPaymentMethod(result.Paymethod_Token);

          if (pm?.card != null) {
            result.AccountName = pm.card.name_on_card;
          }

          if (pm?.echeck != null) {
            result.AccountName = pm.echeck.account_holder;
            result.RoutingNumber = pm.echeck.routing_number;
            result.AccountType = pm.echeck.account_type.ToLower() == "checking" ? BankAccountType.Checking : BankAccountType.Savings;
          }
        }
        catch (Exception x) {
          _logger.Write(x, "Error retrieving additional payment method information.");
          Processors.Exceptions.QualelixEftExceptions.TryEmailError(x, "", false);

          result.AccountName = BillingAddress.FirstName + " " + BillingAddress.LastName;
          if (result.PaymentType == PaymentType.Check) {
            result.RoutingNumber = "000000000";
            result.AccountType = BankAccountType.Checking;
          }
          result.Exception = x;
        }
      }
      else if (response.response_event == "abort") {
        // An "abort" event replaces the result with a fresh CaptureResult built with true.
        result = new CaptureResult(true);
      }
      else {
        result.IsSuccess = false;
        // Any other event fails, and the message prefers response_description over msg.
        result.Message = response.response_description ?? response.msg;
      }

      return result;
    }

    public override string GetDocument() {
      // The tick count is used both in the signature and in the page's {utc_time} field. Both must
      // carry the same value, so it is computed once.
      var utc = DateTime.UtcNow.Ticks.ToString();
      // With login L, ticks T and customer token C, the signed text is "L|token|2.0||T||C|", keyed
      // with the secure key.
      var s = CalculateHMACMD5((ProcessorInfo.Login + "|token|2.0|" + "|" + utc + "|" + "|" + BillingAddress?.CustomerToken + "|"), ProcessorInfo.SecureKey);

      var html = new StringBuilder(_LoadTemplate());
      html.Replace("{service_url}", Url);
      html.Replace("{login_id}", ProcessorInfo.Login);
      html.Replace("{utc_time}", utc);
      html.Replace("{signature}", s);
      html.Replace("{allowed_methods}", CardCodes.ListMethods(AllowedMethods));
      html.Replace("{location_id}", ProcessorInfo.MerchantId);
      html.Replace("{use_swipe}", UseSwipeReader.ToString());
      html.Replace("{customer_token}", WebUtility.HtmlEncode(BillingAddress.CustomerToken ?? string.Empty));
      html.Replace("{billing_street_line1}", WebUtility.HtmlEncode(BillingAddress.StreetLine1 ?? string.Empty));
      html.Replace("{billing_street_line2}", WebUtility.HtmlEncode(BillingAddress.StreetLine2 ?? string.Empty));
      html.Replace("{billing_locality}", WebUtility.HtmlEncode(BillingAddress.Locality ?? string.Empty));
      html.Replace("{billing_region}", WebUtility.HtmlEncode(BillingAddress.Region ?? string.Empty));
      html.Replace("{billing_postal_code}", WebUtility.HtmlEncode(BillingAddress.PostalCode ?? string.Empty));
      // A blank country code defaults to "US"; any other code is upper-cased before encoding.
      html.Replace("{billing_country}", WebUtility.HtmlEncode(!string.IsNullOrWhiteSpace(BillingAddress.CountryCode) ? BillingAddress.CountryCode.ToUpper() : "US"));
      html.Replace("{billing_email_address}", WebUtility.HtmlEncode(BillingAddress.Email ?? string.Empty));
      html.Replace("{billing_name}", WebUtility.HtmlEncode(BillingAddress.FirstName + " " + BillingAddress.LastName));
      return html.ToString();
    }

    /// <summary>
    /// Nothing has to happen before capture, so this always reports true.
    /// </summary>
    protected override bool ExecutePreCapture() {
      return true;
    }

    /// <summary>
    /// Builds a new ForteClient for each lookup, using the same credential mapping as the
    /// transaction processor.
    /// </summary>
    private PaymentMethod FetchPaymentMethod(string token) {
      return new ForteClient(_seftLogger, _merchOptions) {
        OrganizationId = ProcessorInfo.OrganizationId,
        LocationId = ProcessorInfo.MerchantId,
        ApiAccessId = ProcessorInfo.Login,
        ApiSecureKey = ProcessorInfo.SecureKey,
        UseTestServer = UseTestServer
      }.FetchPayMethod(token);
    }

    private string _LoadTemplate() {
      // The page template is compiled into this assembly as an embedded resource and read in full
      // on each call.
      return new StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("PaymentProcessing.Forte.ForteTemplate.html")).ReadToEnd();
    }

    /// <summary>
    /// Encodes both the key and the input with Encoding.Default, then writes each of MD5's 16 hash
    /// bytes as two lowercase hex digits, giving a 32-character string.
    /// </summary>
    public static string CalculateHMACMD5(string input, string key) {
      StringBuilder s = new StringBuilder();
      byte[] q = Encoding.Default.GetBytes(input);

      var hmac = new System.Security.Cryptography.HMACMD5(Encoding.Default.GetBytes(key));
      byte[] bhash = hmac.ComputeHash(q);
      for (int i = 0; i < bhash.Length; i++) {
        s.Append(bhash[i].ToString("x2"));
      }

      return s.ToString();
    }
  }
}
