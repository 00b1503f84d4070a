/*
 * Logs in as seeded customer users and checks three things: changing a password, switching between
 * a login's customers, and one user making another inactive and active again. Results are read
 * from page text and redirect targets. Postbacks reuse a page that was already fetched, so its
 * hidden fields go back with the form. _Select finds a customer row's postback target in the
 * manage page's markup.
 */
using System.Text.RegularExpressions;
using Xunit;
using Browser = Tests.PortalHttpTests.Browser;

namespace Tests
{
    /// <summary>The customer pages (change password, manage customers and web users, the login's customer picker) through
    /// HTTP against the started site, with the rows of seed-customers.sql (password Demo#2024).</summary>
    public class PortalCustomersTests
    {
        const string Password = "Demo#2024";
        const string Manage = "/home/customer_manage.aspx";

        [Fact]
        public void ChangedPasswordLogsInAndTheOldOneNoLonger()
        {
            var browser = new Browser();
            browser.LogIn("custpw@example.com", Password);
            // The page is fetched first and handed to PostBack so the form carries its hidden
            // fields; the field names are the content placeholder's control names.
            string page = browser.PostBack("/home/change_password.aspx", browser.Send("/home/change_password.aspx"),
                "ctl00$cphContent$tbNewPassword", "Changed#2025", "ctl00$cphContent$tbVerifyPassword", "Changed#2025",
                "ctl00$cphContent$bUpdate", "Update");
            Assert.Contains("Your password has been changed.", page);

            var again = new Browser();
            again.LogIn("custpw@example.com", "Changed#2025");
            Assert.EndsWith("/home/default.aspx", again.Location);
            // A fresh Browser has no cookies, so the old password is tried without the session
            // above.
            Assert.Contains("The e-mail address or password is not correct.", new Browser().LogIn("custpw@example.com", Password));
        }

        [Fact]
        public void LoginWithSeveralCustomersPicksAndSwitchesCustomer()
        {
            var browser = new Browser();
            browser.LogIn("custswitch@example.com", Password);
            // A login with several customers is sent to the manage page to choose one.
            Assert.EndsWith(Manage, browser.Location);

            _Select(browser, "C1902");
            Assert.EndsWith("/home/default.aspx", browser.Location);
            Assert.Contains("lblCustomerNumber\">C1902<", browser.Send("/home/default.aspx"));
            Assert.Contains("custboat@example.com", browser.Send(Manage));

            _Select(browser, "C1901");
            string page = browser.Send(Manage);
            Assert.Contains("lblCustomerNumber\">C1901<", page);
            Assert.Contains("custuser@example.com", page);
            Assert.DoesNotContain("custboat@example.com", page);
        }

        static void _Select(Browser browser, string customerNumber)
        {
            string page = browser.Send(Manage);
            // Matches lazily from the customer number's cell to the next __doPostBack call and
            // takes its first argument; the quote may appear as &#39; or as a plain apostrophe.
            string target = Regex.Match(page, customerNumber + "</td>.*?__doPostBack\\((?:&#39;|')([^&']+)", RegexOptions.Singleline).Groups[1].Value;
            // Posting only __EVENTTARGET acts like clicking that row's link.
            browser.PostBack(Manage, page, "__EVENTTARGET", target);
        }

        [Fact]
        public void AUserIsSetInactiveAndActive()
        {
            var admin = new Browser();
            admin.LogIn("custadmin@example.com", Password);
            // The id is the first data-account-id that follows the user's email on the manage
            // page.
            string accountId = Regex.Match(admin.Send(Manage), "custuser@example.com.*?data-account-id=\"(\\d+)\"", RegexOptions.Singleline).Groups[1].Value;

            // The endpoint answers with the plain text true when it changed the account.
            Assert.Equal("true", admin.Send("/UserAccount/SetInactive", "accountId=" + accountId + "&inactive=true"));
            Assert.Contains("The e-mail address or password is not correct.", new Browser().LogIn("custuser@example.com", Password));
            Assert.Matches("(?s)custuser@example.com.*?>Inactive</span> <a [^>]*>Activate<", admin.Send(Manage));

            Assert.Equal("true", admin.Send("/UserAccount/SetInactive", "accountId=" + accountId + "&inactive=false"));
            var user = new Browser();
            user.LogIn("custuser@example.com", Password);
            Assert.EndsWith("/home/default.aspx", user.Location);

            // An account of another customer (custboat@example.com, seeded 1905) is left alone.
            Assert.Equal("false", admin.Send("/UserAccount/SetInactive", "accountId=1905&inactive=true"));
        }
    }
}
