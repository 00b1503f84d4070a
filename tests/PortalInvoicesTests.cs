/*
 * Signs in as a master-account customer and as an ordinary one. It checks the invoice lists,
 * single invoices, the customer tabs and the aging report on the served pages. Most checks run on
 * _Text, which reduces a page to its visible words with single spaces, so each expected string
 * reads as the page does. Tab switches and the note form go through the local _PostBack. Each
 * returned page is kept, so the next postback carries its current hidden fields.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using Browser = Tests.PortalHttpTests.Browser;

namespace Tests
{
    /// <summary>
    /// The invoice and master-account jobs (invoices, one invoice, master account) through HTTP against the site that
    /// ./start.sh start serves.
    /// billing@harbour.example signs in as C1002, the customer of master account HARBOUR (sub-accounts C1002, C1003).
    /// </summary>
    public class PortalInvoicesTests
    {
        const string MasterLogin = "billing@harbour.example";
        const string Password = "Demo#2024";

        /// <summary>
        /// Every test here needs a login that lands on home; the assert stops the test at once if
        /// it lands anywhere else.
        /// </summary>
        static Browser _LogIn(string login)
        {
            var browser = new Browser();
            browser.LogIn(login, Password);
            Assert.EndsWith("/home/default.aspx", browser.Location);
            return browser;
        }

        [Fact]
        public void OpenAndPaidInvoicesListTheCustomersOwn()
        {
            var browser = _LogIn(MasterLogin);
            string open = browser.Send("/invoices/Default.aspx");
            // Matching >100004</a> requires a listed link, not just any occurrence of the number.
            // 100006 is a paid invoice, and 100002 belongs to another customer, as the refusal
            // test shows.
            Assert.Contains(">100004</a>", open);
            Assert.DoesNotContain("100006", open);
            Assert.DoesNotContain("100002", open);

            // HIST=Y switches the same page to the paid invoices.
            string paid = browser.Send("/invoices/Default.aspx?HIST=Y");
            Assert.Contains("Paid Invoices", paid);
            Assert.Contains(">100006</a>", paid);
            Assert.DoesNotContain("100004", paid);
        }

        [Fact]
        public void AnInvoiceShowsItsItemsTotalsPaymentsAndPendingPayment()
        {
            string page = _LogIn(MasterLogin).Send("/invoices/Invoice.aspx?invoice=100005");
            string text = _Text(page);
            Assert.Contains("Monitoring, 12/01/2026-12/31/2026 50.00 50.00", text);
            Assert.Contains("Subtotal: $50.00 Tax $5.00 Payments/Credit Applied ($20.00)", text);
            Assert.Contains("12/5/2026 Check 2001 $20.00", text);
            // The amount due is derived from the lines above it: $50.00 subtotal plus $5.00 tax
            // minus a $20.00 payment gives $35.00.
            Assert.Contains("Amount Due: $35.00", text);
            Assert.Contains("Payment Pending", text);
            Assert.DoesNotContain("Make a Payment", text);
        }

        [Fact]
        public void AMasterAccountInvoiceShowsItsSummaryAndDetailControls()
        {
            string text = _Text(_LogIn(MasterLogin).Send("/invoices/Invoice.aspx?invoice=100004"));
            Assert.Contains("PRORATED CHARGES/CREDITS Service call 1 $20.00 Total: $130.00", text);
            // $130.00 of charges plus $13.00 sales tax gives the $143.00 of new charges, and with
            // no payments that is also the amount due.
            Assert.Contains("Total New Charges: $143.00 Sales Tax: $13.00 Payments & Credits: $0.00 Amount Due: $143.00", text);
            // The detail lists each sub-account's line under its service period; a prorated line shows its dates.
            Assert.Contains("C1003 Harbour Cafe 1003-01 12/10/2026 - 12/10/2026 20.00", text);
            Assert.Contains("Amount Due: $143.00", text);
        }

        [Fact]
        public void AnotherCustomersInvoiceIsRefused()
        {
            // A plain customer and the master are each refused an invoice outside their own
            // accounts.
            foreach (var (login, invoice) in new[] { ("demo@example.com", "100003"), (MasterLogin, "100002") })
            {
                var browser = _LogIn(login);
                browser.Send("/invoices/Invoice.aspx?invoice=" + invoice);
                Assert.EndsWith("/ErrorPage.aspx", browser.Location);
                // The refusal redirects to the error page, and a second request in the same
                // session reads the page's text.
                Assert.Contains("You are not authorized to view Invoice #" + invoice + ".", browser.Send("/ErrorPage.aspx"));
            }
        }

        [Fact]
        public void AMasterAccountSeesItsSubAccountsTabsAndAddsANote()
        {
            var browser = _LogIn(MasterLogin);
            string list = browser.Send("/customers/_default.aspx");
            Assert.Contains(">C1002</a>", list);
            Assert.Contains(">C1003</a>", list);

            const string path = "/customers/_default.aspx?id=C1003";
            string page = browser.Send(path);
            Assert.Contains("Current Balance Due: $80.00", _Text(page));

            // tab posts the named link button as __EVENTTARGET and replaces page with the answer,
            // so each later tab and the note postback use the newest hidden fields.
            Func<string, string> tab = button => page = _PostBack(browser, path, page, "__EVENTTARGET", "ctl00$cphContent$" + button);
            Assert.Contains(">100005</a>", tab("lbIOpen"));
            // The open tab lists more than one invoice.
            Assert.Contains(">100003</a>", page);
            Assert.Contains("12/5/2026 Check 2001 $20.00", _Text(tab("lbPayments")));
            // The ledger row shows the payment applied to 100005 with its running balance. The
            // arrow stays as -&gt; because _Text does not decode entities.
            Assert.Contains("12/5/2026 Payment Check 2001 -&gt; 100005 $20.00 $90.00", _Text(tab("lbLedger")));
            Assert.Contains(">5101</a>", tab("lbTOpen"));
            Assert.Contains("Alarm code changed at the owner's request.", tab("lbCustomerNotes"));

            // A GUID suffix makes the note unique, so the check finds this run's note and not one
            // left by an earlier run.
            string note = "Gate code is 4321 " + Guid.NewGuid().ToString("N");
            page = _PostBack(browser, path, page, "ctl00$cphContent$txtNote", note, "ctl00$cphContent$btnAddNote", "Add Note");
            Assert.Contains(note, page);
        }

        [Fact]
        public void TheAgingReportNetsCreditsOffTheTotalAndOnlyMastersSeeIt()
        {
            string text = _Text(_LogIn(MasterLogin).Send("/reports/AgingReport.aspx"));
            Assert.Contains("Current 1-30 31-60 61-90 91-120 Over 120 Total Credits Net Due", text);
            // The numbers add up: $35.00 current plus $55.00 at 1-30 days gives the $90.00 total,
            // and a $10.00 credit nets it to $80.00. That $80.00 is the balance the customer page
            // shows.
            Assert.Contains("C1003 Harbour Cafe $35.00 $55.00 $0.00 $0.00 $0.00 $0.00 $90.00 ($10.00) $80.00", text);

            var customer = _LogIn("demo@example.com");
            customer.Send("/reports/AgingReport.aspx");
            // A customer that is not a master is sent home instead of being shown the report.
            Assert.EndsWith("/home/default.aspx", customer.Location);
        }

        /// <summary>The page's visible text, tags dropped and white space folded.</summary>
        static string _Text(string page) => Regex.Replace(Regex.Replace(page, "<[^>]*>", " "), @"\s+", " ");

        /// <summary>Posts the page back with its hidden fields, the given name, value pairs taking their place.</summary>
        static string _PostBack(Browser browser, string path, string page, params string[] nameValues)
        {
            var given = Enumerable.Range(0, nameValues.Length / 2).Select(i => (Name: nameValues[2 * i], Value: nameValues[2 * i + 1])).ToList();
            // Unlike Browser.PostBack, this accepts hidden inputs with their attributes in any
            // order. It skips an input that has no name, and it drops a hidden field when a given
            // pair uses its name.
            var hidden = Regex.Matches(page, "<input type=\"hidden\"[^>]*>").Cast<Match>()
                .Select(m => (Name: _Attribute(m.Value, "name"), Value: _Attribute(m.Value, "value")))
                .Where(f => f.Name != null && given.All(g => g.Name != f.Name));
            // Hidden fields come first and the given pairs after them; only the values are
            // escaped.
            string form = string.Join("&", hidden.Concat(given).Select(f => f.Name + "=" + Uri.EscapeDataString(f.Value)));
            string answer = browser.Send(path, form);
            // Every postback here must answer 200, so a redirect or an error page fails at this
            // step.
            Assert.Equal(200, browser.Status);
            return answer;
        }

        static string _Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            // A missing value counts as empty, while a missing name gives null so the input is
            // dropped. The leading space stops, for example, name from matching inside data-name.
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : name == "value" ? "" : null;
        }
    }
}
