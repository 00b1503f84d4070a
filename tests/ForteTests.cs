/*
 * Checks the checkout page that ForteProcessor builds and how it parses the page's reply. The page
 * must carry an HMAC-MD5 signature that the test recomputes, the script address from the Options
 * JSON, the allowed methods, HTML-encoded address text and US as the default country. A failure
 * reply and an abort reply must not count as a captured method.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using PaymentProcessing.Forte;
using PaymentProcessing.Processors;
using Xunit;

namespace Tests
{
    public class ForteTests
    {
        private static WebCapturePayMethod Capture(string options = null)
        {
            var processor = new ForteProcessor(string.Empty)
            {
                ProcessorInfo = new ProcessorInfo { Login = "apiLogin", SecureKey = "secret", MerchantId = "123456", OrganizationId = "300000", Options = options }
            };
            return processor.GetPayMethodCapture();
        }

        [Fact]
        public void CheckoutPageIsSignedAndFilled()
        {
            var capture = Capture("{\"CheckoutUrlLive\":\"http://127.0.0.1:8401/v2/js\"}");
            capture.ExecutePreCapture(AllowedMethods.Ach | AllowedMethods.Visa,
                new BillingAddress { FirstName = "Ann", LastName = "Lee", StreetLine1 = "1 <Main> St", CustomerToken = "cstTok" });

            string html = capture.GetDocument();

            string utc = Regex.Match(html, "utc_time=\"(\\d+)\"").Groups[1].Value;
            var hmac = new HMACMD5(Encoding.ASCII.GetBytes("secret"));
            var sb = new StringBuilder();
            // The signed text joins its fields with pipes: the login, token, 2.0, an empty slot,
            // the utc_time read back from the page, another empty slot, the customer token and a
            // trailing empty slot. SecureKey is the HMAC key.
            foreach (byte b in hmac.ComputeHash(Encoding.ASCII.GetBytes("apiLogin|token|2.0||" + utc + "||cstTok|")))
                sb.Append(b.ToString("x2"));
            Assert.Contains("signature=\"" + sb + "\"", html);
            Assert.Contains("src=\"http://127.0.0.1:8401/v2/js\"", html);
            Assert.Contains("allowed_methods=\"echeck,visa\"", html);
            Assert.Contains("1 &lt;Main&gt; St", html);
            Assert.Contains("billing_country=\"US\"", html);
            // No lowercase {name} placeholder may be left unfilled anywhere in the page.
            Assert.DoesNotMatch("\\{[a-z_0-9]+\\}", html);
        }

        [Fact]
        public void CheckoutDeclineAndAbortAreNotCaptured()
        {
            var declined = Capture().Capture("{\"response_event\":\"failure\",\"response_description\":\"Card declined\"}");
            Assert.False(declined.IsSuccess);
            Assert.Equal("Card declined", declined.Message);

            var aborted = Capture().Capture("{\"response_event\":\"abort\"}");
            Assert.True(aborted.UserCancel);
        }
    }
}
