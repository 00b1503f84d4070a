using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Browser = Tests.PortalHttpTests.Browser;

namespace Tests
{
    /// <summary>
    /// The portal's payment pages (pay invoices, saved cards and banks) through HTTP against the started site,
    /// as the seeded web user of customer C3001 (seed-portalpay.sql), with the Forte stand-in doing Forte Checkout's part.
    /// The EFT licence flag is shared with PaymentJobTests, hence one collection.
    /// </summary>
    [Collection("EFT licence flag")]
    public class PortalPayTests
    {
        const string Methods = "/payment_methods/_default.aspx";

        static object Sql(string text, params object[] args) => PaymentJobTests.Sql(text, args);

        static Browser _LogIn()
        {
            var browser = new Browser();
            browser.LogIn("pay@example.com", "Demo#2024");
            return browser;
        }

        /// <summary>The page's hidden fields and the given ones, as a posted form.</summary>
        static string _Form(string page, params string[] fields)
        {
            var hidden = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .Where(m => !fields.Any(f => f.StartsWith(m.Groups[1].Value + "=")))
                .Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)));
            return string.Join("&", hidden.Concat(fields.Select(f => f.Substring(0, f.IndexOf('=') + 1) + Uri.EscapeDataString(f.Substring(f.IndexOf('=') + 1)))));
        }

        /// <summary>Forte Checkout's part for the add page (`?add=cc` or `?add=b`): the stand-in tokenises the card or bank
        /// account with the page's button's signed attributes. Returns a reader of the reply's fields.</summary>
        static Func<string, string> _Checkout(Browser browser, string add, string method)
        {
            string page = browser.Send(Methods + "?add=" + add);
            string button = Regex.Match(page, "<input[^>]*api_access_id[^>]*>").Value;
            string attributes = string.Join(",", Regex.Matches(button, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                .Select(m => "\"" + m.Groups[1].Value + "\":\"" + WebUtility.HtmlDecode(m.Groups[2].Value) + "\""));
            var checkout = WebRequest.Create("http://127.0.0.1:8601/checkout/v2/token");
            checkout.Method = "POST";
            byte[] body = Encoding.UTF8.GetBytes("{\"attributes\":{" + attributes + "}," + method + "}");
            using (var stream = checkout.GetRequestStream())
                stream.Write(body, 0, body.Length);
            string reply;
            using (var response = checkout.GetResponse())
                reply = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();
            Func<string, string> field = name => Regex.Match(reply, "\"" + name + "\": *\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal("success", field("event"));
            return field;
        }

        /// <summary>Adds a card as the page does: Forte Checkout tokenises it, and the page method ProcessCard stores the
        /// token. Returns the stored card's id.</summary>
        static int _AddCard(Browser browser, string autoPay, string autoDay)
        {
            var field = _Checkout(browser, "cc", "\"card\":{\"name_on_card\":\"Pat Pymble\",\"account_number\":\"4111111111111111\"," +
                "\"expire_month\":\"12\",\"expire_year\":\"2030\",\"card_verification_value\":\"123\"}");
            string token = field("paymethod_token");
            string info = string.Join(",", token, field("method_used"), field("last_4"), field("expire_month"), field("expire_year"), "N", autoPay, autoDay);
            browser.Send(Methods + "/ProcessCard", "{\"cardInfo\":\"" + info + "\",\"customerNumber\":\"C3001\",\"accountName\":\"pay@example.com\"}",
                "application/json; charset=utf-8");
            Assert.Equal(200, browser.Status);
            return (int)Sql("SELECT Customer_CC_Id FROM AR_Customer_CC WHERE Customer_Id = 30 AND ACH_Direct_Token = @p0", token);
        }

        [Fact]
        public void CardAddedThroughCheckoutIsListedAndItsAutoPayEditSaves()
        {
            var browser = _LogIn();
            int card = _AddCard(browser, "Y", "5");
            Assert.Equal("Y5", (string)Sql("SELECT UsedForAutoProcess || Auto_Process_Day FROM AR_Customer_CC WHERE Customer_CC_Id = @p0", card));

            string page = browser.Send(Methods);
            Assert.Contains("1111", page);
            string edit = Regex.Match(page, "__doPostBack\\(&#39;([^&]*RadCreditCard[^&]*)&#39;").Groups[1].Value;
            page = browser.Send(Methods, _Form(page, "__EVENTTARGET=" + edit));
            Assert.Contains("Edit credit card", page);

            browser.Send(Methods, _Form(page, "ctl00$cphContent$ddlEditCreditAutoDay=9", "ctl00$cphContent$txtEditCCNameOnCard=Pat Pymble",
                "ctl00$cphContent$btnEditCCSubmit=Save"));
            Assert.Equal("N9", (string)Sql("SELECT UsedForAutoProcess || Auto_Process_Day FROM AR_Customer_CC WHERE Customer_CC_Id = @p0", card));

            // A bank account: Forte Checkout tokenises it, and the page method ProcessBank stores the token.
            var field = _Checkout(browser, "b", "\"echeck\":{\"account_holder\":\"Pat Pymble\",\"account_number\":\"987654321\"," +
                "\"routing_number\":\"021000021\",\"account_type\":\"savings\"}");
            string token = field("paymethod_token");
            void ProcessBank(string customer) => browser.Send(Methods + "/ProcessBank", "{\"bankInfo\":\"" + string.Join(",", token,
                field("method_used"), field("last_4"), "Y", "3") + "\",\"customerNumber\":\"" + customer + "\",\"accountName\":\"pay@example.com\"}",
                "application/json; charset=utf-8");
            ProcessBank("C3001");
            Assert.Equal(200, browser.Status);
            // The page method stores nothing for a customer other than the signed-in one (C2001 has a merchant too).
            ProcessBank("C2001");
            Assert.Equal((500, 1L), (browser.Status, Convert.ToInt64(Sql("SELECT COUNT(*) FROM AR_Customer_Bank WHERE ACH_Direct_Token = @p0", token))));
            Assert.Equal("S Y3 4321", (string)Sql("SELECT Checking_Or_Savings || ' ' || UsedForAutoProcess || Auto_Process_Day || ' ' || Last_Four_Digits " +
                "FROM AR_Customer_Bank WHERE Customer_Id = 30 AND ACH_Direct_Token = @p0", token));
            Assert.Contains("<td>021000021</td>", browser.Send(Methods));
        }

        [Fact]
        public void SavedCardPaysTheChosenInvoicesOnlyWhileTheLicenceIsOn()
        {
            var browser = _LogIn();
            int card = _AddCard(browser, "N", "1");

            // From the invoice list, as its Pay Selected Invoices button does: its script fills SelectedInvoices with the
            // ticked invoices and goes on to the cross-page postback to the payment page.
            string confirm = null;
            string Pay(string invoices, int payWith, string amount)
            {
                string list = browser.Send("/invoices/Default.aspx");
                foreach (string invoice in invoices.Split('~'))
                    Assert.Contains("class=\"pay-invoice\" value=\"" + invoice + "\"", list);
                string button = Regex.Match(list, "<input[^>]*PaySelectedInvoicesButton[^>]*>").Value;
                Assert.DoesNotMatch("^\\s*return\\b", Regex.Match(button, "onclick=\"([^\"]*)\"").Groups[1].Value);
                string page = browser.Send("/payment_methods/payment.aspx", _Form(list, "ctl00$cphContent$SelectedInvoices=" + invoices,
                    "ctl00$cphContent$PaySelectedInvoicesButton=Pay Selected Invoices"));
                Assert.Contains(">" + invoices.Split('~')[0] + "<", page);
                page = browser.Send("/payment_methods/payment.aspx", _Form(page, "ctl00$cphContent$lbCreditCard=C" + payWith,
                    "ctl00$cphContent$txtPayAmount=" + amount, "ctl00$cphContent$btnSubmit=Submit"));
                confirm = _Form(page, "ctl00$cphContent$btnConfirmSubmit=Confirm");
                return browser.Send("/payment_methods/payment.aspx", confirm);
            }

            Assert.Contains("Payment processing is unavailable.", Pay("310001~310002", card, "200.00"));
            Assert.Equal(100m, Sql("SELECT Net_Due FROM AR_Invoice WHERE Invoice_Number = '310001'"));

            Sql("UPDATE SS_Setup_Modules SET Use_EFT_API = 'Y' WHERE Setup_Id = 1");
            try
            {
                Assert.Contains("Thank you for your payment.", Pay("310001~310002", card, "200.00"));
                // Reloading the page sends the confirm again: nothing more is charged.
                browser.Send("/payment_methods/payment.aspx", confirm);

                // A card its issuer has closed is declined: the page says so, and the invoice stays due.
                int closed = _AddCard(browser, "N", "1");
                ForteGatewayTests.Post("/_standin/card-update", new
                    { paymethod_token = Sql("SELECT ACH_Direct_Token FROM AR_Customer_CC WHERE Customer_CC_Id = @p0", closed), closed = true });
                Assert.Contains("Payment did not post.", Pay("310003", closed, "100.00"));
                Assert.Equal(100m, Sql("SELECT Net_Due FROM AR_Invoice WHERE Invoice_Number = '310003'"));
            }
            finally
            {
                Sql("UPDATE SS_Setup_Modules SET Use_EFT_API = 'N' WHERE Setup_Id = 1");
            }
            Assert.Equal(0m, Sql("SELECT SUM(Net_Due) FROM AR_Invoice WHERE Invoice_Number IN ('310001', '310002')"));
            Assert.Equal(200m, Sql("SELECT SUM(Amount) FROM AR_ACH WHERE Customer_Id = 30 AND Posted = 'Y'"));
        }
    }
}
