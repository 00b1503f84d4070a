/*
 * Drives the account self-service pages through a Browser that keeps cookies between requests.
 * Each test posts a portal form, reads the mail the site then sent from the sink's folder of new
 * messages, and follows the link or code it finds there. Every step relies on that mail being the
 * newest one for its address. Generated addresses and separate seeded logins stop the tests from
 * reading each other's messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Browser = Tests.PortalHttpTests.Browser;

namespace Tests
{
    /// <summary>The portal's web-account jobs (register, reset password, link a customer) through HTTP,
    /// with the users of seed-account.sql; mailed links and codes are read from the SMTP sink.</summary>
    public class PortalAccountTests
    {
        /// <summary>
        /// This is the folder of new messages under the repository root that PortalHttpTests finds;
        /// these tests only read it.
        /// </summary>
        static readonly string MailDir = Path.Combine(PortalHttpTests.Root, "run", "state", "mail", "new");

        [Fact]
        public void RegisteredLoginIsActivatedByTheMailedLink()
        {
            // Twelve hex characters of a fresh GUID give each run a new address, so _MailTo
            // matches only this run's mail.
            string email = "new" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
            var browser = new Browser();
            string page = _Register(browser, "REG5001", email);
            Assert.Contains("Your login has been created", page);

            browser.LogIn(email, "Newreg#2026");
            // Before verification the login does not reach the home area; Location may also be
            // empty when there is no redirect.
            Assert.DoesNotContain("/home/", browser.Location);

            // The pattern includes the site prefix but keeps only the path and query, because
            // Browser.Send adds Site itself.
            string verify = Regex.Match(_MailTo(email), "href=\"" + PortalHttpTests.Site + "(/EmailVerify.aspx[^\"]*)\"").Groups[1].Value;
            Assert.Contains("your login is active", browser.Send(verify));
            browser.LogIn(email, "Newreg#2026");
            Assert.EndsWith("/home/default.aspx", browser.Location);
        }

        [Fact]
        public void WrongRegistrationCodeCreatesNoLogin()
        {
            string email = "bad" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
            // _Register always uses customer C5001, so only the registration code differs from the
            // successful case.
            Assert.Contains("Authentication information could not be verified.", _Register(new Browser(), "REG5002", email));
        }

        [Fact]
        public void MailedResetLinkSetsAPasswordThatLogsIn()
        {
            var browser = new Browser();
            Assert.Contains("an email with instructions", browser.Submit("/Forgot_password.aspx",
                "txtEmailAddress", "reset@example.com", "btnSubmit", "Submit"));
            string link = Regex.Match(_MailTo("reset@example.com"), "href=\"" + PortalHttpTests.Site + "(/ResetPassword.aspx[^\"]*)\"").Groups[1].Value;
            string password = "Reset#" + Guid.NewGuid().ToString("N").Substring(0, 8);

            Assert.Contains("Your password has been set.", browser.Submit(link,
                "txtPassword1", password, "txtPassword2", password, "btnSubmit", "Set Password"));
            // Opening the same link again is refused, so each reset link works only once.
            Assert.Contains("not valid or has expired", browser.Send(link));
            browser.LogIn("reset@example.com", password);
            Assert.EndsWith("/home/default.aspx", browser.Location);
        }

        [Fact]
        public void MailedRegistrationCodeLinksASecondCustomer()
        {
            var browser = new Browser();
            browser.LogIn("linker@example.com", "Demo#2024");
            const string Ask = "/home/EmailLinkAuthentication.aspx";
            // The first request is refused for C5002. The second request, for C5004, mails the
            // registration code that the link form below needs.
            Assert.Contains("your email is not associated with the customer", browser.Submit(Ask,
                "ctl00$cphContent$txtCustNum", "C5002", "ctl00$cphContent$btnSubmit", "Submit"));
            Assert.Contains("has been sent", browser.Submit(Ask,
                "ctl00$cphContent$txtCustNum", "C5004", "ctl00$cphContent$btnSubmit", "Submit"));
            string code = Regex.Match(_MailTo("linker@example.com"), "The registration code is: (\\S+)").Groups[1].Value;

            Assert.Contains("Customer Number linked.", browser.Submit("/home/customer_add.aspx", "ctl00$cphContent$txtCustNum", "C5004",
                "ctl00$cphContent$txtRegistrationCode", code, "ctl00$cphContent$btnLinkAccount", "Link Customer"));
            // Logging out and back in shows the result: a login with two customers now lands on
            // the manage page, not home.
            browser.Send("/WebForm1.aspx");
            browser.LogIn("linker@example.com", "Demo#2024");
            Assert.EndsWith("/home/customer_manage.aspx", browser.Location);
        }

        /// <summary>
        /// Fills every field of the new-user form, with the email and password each typed twice for
        /// the confirm fields. The password is fixed so the calling test can log in with it
        /// afterwards.
        /// </summary>
        static string _Register(Browser browser, string code, string email) =>
            browser.Submit("/NewUser.aspx", "txtCustNum", "C5001", "txtRegistrationCode", code, "txtNameFirst", "Nora",
                "txtNameLast", "Newreg", "txtEmail1", email, "txtEmail2", email, "txtPassword1", "Newreg#2026",
                "txtPassword2", "Newreg#2026", "txtPhoneNum", "555-123-4567", "btnCreate", "Create Login");

        /// <summary>The body of the newest mail to the address (quoted-printable decoded).</summary>
        static string _MailTo(string address)
        {
            // Files are ordered by last write time, and the last one whose X-RcptTo header
            // contains the address is taken. Last throws when no file matches, which fails the
            // test.
            string mail = Directory.GetFiles(MailDir).OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText)
                .Last(m => m.Contains("X-RcptTo: " + address));
            // Soft line breaks (an = at the end of a line) are removed first, then each =XX
            // becomes the character with that hex code; for example, =3D becomes '='.
            if (mail.Contains("Content-Transfer-Encoding: quoted-printable"))
                mail = Regex.Replace(Regex.Replace(mail, "=\r?\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            return mail;
        }
    }
}
