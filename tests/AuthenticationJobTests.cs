/*
 * Exercises Authentication's principal sources, the forms cookie and the web-account queries
 * against a live database. Tests that touch System.Web run inside a separate application domain:
 * InWebDomain passes the test delegate in through the domain's data, RunTest calls it there, and
 * any failure comes back as text. The database tests share seeded accounts and change them as they
 * go. The cafe account's password is set and then cleared, and its inactive flag is set and then
 * restored, so the assertions depend on the rows those changes leave behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Security;
using Authentication;
using MelneRex.Cryptography;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Authentication's principal sources, forms cookie and web-account admin, against the SQL Server stand-in.
    /// </summary>
    public class AuthenticationJobTests
    {
        /// <summary>
        /// The LANSALOR_DB environment variable, when set, takes precedence over the local default.
        /// </summary>
        static readonly string Cs = Environment.GetEnvironmentVariable("LANSALOR_DB")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=LansaLor;User ID=sa;Password=x";

        /// <summary>
        /// A dictionary-backed session whose indexer gives null for an unknown key instead of
        /// throwing; the check that nothing was stored in the session relies on this.
        /// </summary>
        private class Session : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> _Items = new Dictionary<string, object>();
            public override object this[string name] { get => _Items.TryGetValue(name, out var v) ? v : null; set => _Items[name] = value; }
        }

        // Runs a test in its own application domain that plays the web host's part (the application's virtual
        // path, under which FormsAuthentication maps its URLs): once System.Web is used, Mono reads the
        // domain's settings from the web configuration, so the other tests keep theirs.
        private static void InWebDomain(CrossAppDomainDelegate test)
        {
            // Reusing the current setup information lets the new domain resolve the same
            // assemblies as the test runner.
            var domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData(".appVPath", "/");
                // DoCallBack takes a static method, so the delegate travels through the domain
                // data and RunTest reads it back on the other side.
                domain.SetData("test", test);
                domain.DoCallBack(RunTest);
                // A failure is rethrown here as an xUnit exception that carries the inner
                // exception's full text, so the test fails in the runner's own domain.
                if (domain.GetData("failure") is string failure)
                    throw new Xunit.Sdk.XunitException(failure);
            }
            finally
            {
                // Unloading in finally discards the domain's System.Web state even when the test
                // fails.
                AppDomain.Unload(domain);
            }
        }

        private static void RunTest()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("test"))();
            }
            catch (Exception e)
            {
                // Only a string goes back through the domain data, which carries it by value.
                AppDomain.CurrentDomain.SetData("failure", e.ToString());
            }
        }

        private static HttpContextBase NewContext(HttpCookie cookie = null)
        {
            // The response writes to a StringWriter, and cookies that SignIn sets stay on
            // Response.Cookies, where the next context can copy them.
            var request = new HttpRequest("", "http://localhost/", "");
            if (cookie != null) request.Cookies.Add(cookie);
            return new HttpContextWrapper(new HttpContext(request, new HttpResponse(new StringWriter())));
        }

        /// <summary>
        /// A fresh source is built for each context, so the cookie is the only thing carried from
        /// one request to the next.
        /// </summary>
        private static CookiePrincipalSource CookieSource(HttpContextBase context) =>
            new CookiePrincipalSource(new FormsAuthenticationCookieWrapper(() => context.Response, () => context.Request), context, new ThreadPrincipalWrapper());

        [Fact]
        public void SignedInUserComesBackFromTheFormsCookie() => InWebDomain(() =>
        {
            // The host's forms module reads the <forms> settings (the ticket lifetime among them) before the first request.
            FormsAuthentication.Initialize();
            var first = NewContext();
            var cookies = new FormsAuthenticationCookieWrapper(() => first.Response, () => first.Request);
            var user = new AppUser { Account_ID = 2, Account_Name = "master@example.com", Account_PWD = "Demo#2024", Customer_Number = "C1002", Is_Master_Account = true };
            new FormsAuthenticationService(null, CookieSource(first), cookies, new LoginRedirectWrapper(first.Response)).SignIn(user);
            Assert.Equal("master@example.com", first.User.Identity.Name);

            // Copying the issued cookie into a new request plays the browser's part when it
            // returns the cookie.
            var next = NewContext(first.Response.Cookies[FormsAuthentication.FormsCookieName]);
            var principal = CookieSource(next).CurrentAppUser;

            Assert.Equal("C1002", principal.Customer_Number);
            // The user rebuilt from the cookie must carry an empty password, not the one it signed
            // in with.
            Assert.Equal("", principal.Account_PWD);
            Assert.True(principal.IsInRole("MasterAccount"));
            Assert.Equal("Anonymous", CookieSource(NewContext()).CurrentPrincipal.Identity.Name);

            // A ticket past its expiration, or a cookie that can't be read, signs no one in.
            var ticket = FormsAuthentication.Decrypt(first.Response.Cookies[FormsAuthentication.FormsCookieName].Value);
            // The ticket keeps its name and user data but was issued two hours ago and expired one
            // hour ago, so only its expiration makes it invalid.
            var expired = new FormsAuthenticationTicket(1, ticket.Name, DateTime.Now.AddHours(-2), DateTime.Now.AddHours(-1), false, ticket.UserData);
            foreach (var value in new[] { FormsAuthentication.Encrypt(expired), "not-a-ticket" })
                Assert.Null(CookieSource(NewContext(new HttpCookie(FormsAuthentication.FormsCookieName, value))).CurrentAppUser);
        });

        [Fact]
        public void DbBackedSourceRebuildsTheUserIntoTheSession() => InWebDomain(() =>
        {
            // An account whose plain password is still stored (before the portal's start-up moves it to a hash).
            var db = new AuthenticationDbConnectionFactory(Cs);
            using (var q = db.CreateQuery("UPDATE WS_Account SET Account_PWD = 'Cafe#2024' WHERE Account_Name = 'cafe@example.com'"))
                q.ExecuteVoid();
            // The thread principal names the account that the database-backed source looks up.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("cafe@example.com"), new string[0]);
            var session = new Session();
            var source = new DbBackedPrincipalSource(db, new AuthenticationDataService(db, new EmployeeCompanySettings(), new PasswordHasher()),
                NewContext(), session, new ThreadPrincipalWrapper());

            var user = source.CurrentAppUser;

            // The rebuilt user must be an account other than the master account, whose ID is 2.
            Assert.True(user.Account_ID > 2);
            Assert.Equal("C1003", user.Customer_Number);
            // The same instance is kept in the session and returned as the principal.
            Assert.Same(user, session["AppUser"]);
            Assert.Same(user, source.CurrentPrincipal);

            // Once the start-up has cleared the plain password, the rebuild fails: no user, and none kept in the session.
            using (var q = db.CreateQuery("UPDATE WS_Account SET Account_PWD = '' WHERE Account_Name = 'cafe@example.com'"))
                q.ExecuteVoid();
            var cleared = new Session();
            Assert.Null(new DbBackedPrincipalSource(db, new AuthenticationDataService(db, new EmployeeCompanySettings(), new PasswordHasher()),
                NewContext(), cleared, new ThreadPrincipalWrapper()).CurrentAppUser);
            // Because the session's indexer returns null for a missing key, this asserts that no
            // user was stored.
            Assert.Null(cleared["AppUser"]);
        });

        [Fact]
        public void CustomerWebAccountsListAndAreSetInactive()
        {
            var admin = new WsAccountDataService(new AuthenticationDbConnectionFactory(Cs));
            // The acting user needs only an account ID and a customer ID.
            var master = new AppUser { Account_ID = 2, Customer_ID = 4 };

            var cafe = Assert.Single(admin.GetCustomerAccounts(4), a => a.AccountName == "cafe@example.com");
            Assert.Equal("Contact not named", cafe.ContactName);
            Assert.False(cafe.Inactive);

            Assert.True(admin.SetInactive(cafe.AccountId, master, true));
            var inactive = admin.GetCustomerAccounts(4).Single(a => a.AccountId == cafe.AccountId);
            Assert.True(inactive.Inactive);
            Assert.Equal("master@example.com", inactive.InactivatedBy);
            // A user of customer 2 cannot change an account of customer 4, so the call returns
            // false.
            Assert.False(admin.SetInactive(cafe.AccountId, new AppUser { Account_ID = 1, Customer_ID = 2 }, false));
            // Setting the account active again restores it, so that the earlier assertion that the
            // account is active still holds on the next run.
            Assert.True(admin.SetInactive(cafe.AccountId, master, false));
        }

        [Fact]
        public void LoginActivityListsTheLoginsOfThePeriod()
        {
            var db = new AuthenticationDbConnectionFactory(Cs);
            // The window opens a minute back, so the login recorded by the Authenticate call below
            // falls inside it.
            var from = DateTime.Now.AddMinutes(-1);
            Assert.True(new AuthenticationDataService(db, new EmployeeCompanySettings(), new PasswordHasher()).Authenticate(new AppUser { Account_Name = "demo@example.com", Account_PWD = "Demo#2024" }));

            var recent = new WsAccountDataService(db).GetLoginActivity(from, DateTime.Now.AddMinutes(1));

            var demo = Assert.Single(recent, a => a.AccountName == "demo@example.com");
            Assert.Equal("Acme Alarms Pty Ltd", demo.CustomerName);
            Assert.Equal("Jane Citizen", demo.ContactName);
            // A period that ends at `from`, before this login, must not list it.
            Assert.DoesNotContain(new WsAccountDataService(db).GetLoginActivity(from.AddYears(-1), from), a => a.AccountName == "demo@example.com");
        }
    }
}
