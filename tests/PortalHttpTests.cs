/*
 * Runs the portal's basic jobs over HTTP against the locally served site and supplies Browser, the
 * client that the other portal test classes share. Root is found once, by walking up from the test
 * binaries to the folder that holds start.sh. The tests then read the version file, the error-log
 * folders and the mail sink from under it. The error tests snapshot the logs and the mail before
 * causing a failure and compare afterwards, so they see only what that failure added.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MelneRex.Cryptography;
using Xunit;

namespace Tests
{
    /// <summary>The portal's first jobs (log in and out, start-up, errors, home, anonymous helpers) through HTTP against
    /// the site that ./start.sh start serves.</summary>
    public class PortalHttpTests
    {
        /// <summary>
        /// Browser puts this in front of every path, and the account tests also build their link
        /// patterns from it.
        /// </summary>
        internal const string Site = "http://127.0.0.1:8080";
        const string SeedLogin = "demo@example.com";
        const string SeedPassword = "Demo#2024";

        /// <summary>
        /// Set when the class is first used, so every test shares one lookup.
        /// </summary>
        internal static readonly string Root = _FindRoot();

        [Fact]
        public void SeededUserLogsInAndSeesHome()
        {
            var browser = new Browser();
            browser.LogIn(SeedLogin, SeedPassword);
            Assert.EndsWith("/home/default.aspx", browser.Location);

            string home = browser.Send("/home/default.aspx");
            // Browser follows no redirect, so 200 here means the home page itself answered.
            Assert.Equal(200, browser.Status);
            Assert.Contains("Welcome to the customer portal.", home);
        }

        [Fact]
        public void StartUpMovesAPlainPasswordToItsHash()
        {
            // The seed gives "oldlogin" only a plain WS_Account.Account_PWD, which Application_Start hashes and clears.
            var browser = new Browser();
            browser.LogIn("oldlogin", "Legacy#2024");
            Assert.EndsWith("/home/default.aspx", browser.Location);
        }

        [Fact]
        public void WrongPasswordShowsTheErrorText()
        {
            string page = new Browser().LogIn(SeedLogin, SeedPassword + "x");
            Assert.Contains("The e-mail address or password is not correct.", page);
        }

        [Fact]
        public void LogOutReturnsToTheLoginPage()
        {
            var browser = new Browser();
            browser.LogIn(SeedLogin, SeedPassword);
            browser.Send("/WebForm1.aspx");
            Assert.EndsWith("/Default.aspx", browser.Location);

            browser.Send("/home/default.aspx");
            // Contains, not EndsWith, allows anything after the path, such as a query.
            Assert.Contains("/Default.aspx", browser.Location);
        }

        [Fact]
        public void AnErrorIsLoggedMailedAndShown()
        {
            var browser = new Browser();
            // This password is expected to raise LansaLor.LansaLorException inside the site rather
            // than give the usual login error.
            _AssertReported(browser, () => browser.LogIn(SeedLogin, "!!crash!!"), "LansaLor.LansaLorException");
            Assert.Contains("reported to our developers", browser.Send("/ErrorPage.aspx"));
        }

        [Fact]
        public void AnHttpErrorIsLoggedMailedAndShown()
        {
            var browser = new Browser();
            // Asking for a source file of the application is expected to raise an HttpException.
            _AssertReported(browser, () => browser.Send("/Global.asax.cs"), "System.Web.HttpException");
        }

        static void _AssertReported(Browser browser, Action cause, string exception)
        {
            string mail = Path.Combine(Root, "run", "state", "mail", "new");
            // Both snapshots are taken before cause runs, so only files added afterwards count.
            string[] mailed = Directory.GetFiles(mail);
            string logged = _NewestLog();

            cause();
            Assert.EndsWith("/ErrorPage.aspx", browser.Location);

            string log = _NewestLog();
            // Log folders named Error-* sort ordinally, so a newer folder sorts after the old
            // newest one. An empty value, meaning no earlier folder, lets any folder count as new.
            Assert.True(string.CompareOrdinal(log, logged) > 0, "no new folder in App_Data/Logs");
            Assert.Contains(exception, File.ReadAllText(Path.Combine(log, "Error.txt")));
            // Only files missing from the earlier listing are searched, and one of them must carry
            // the subject that names the exception.
            Assert.Contains(Directory.GetFiles(mail).Except(mailed), f => File.ReadAllText(f).Contains("Subject: LansaLor - " + exception));
        }

        static string _NewestLog()
        {
            string logs = Path.Combine(Root, "LansaLor", "src", "App_Data", "Logs");
            // Returns an empty string when the folder or any Error-* folder is missing, so the
            // comparison above still works.
            return Directory.Exists(logs) ? Directory.GetDirectories(logs, "Error-*").OrderBy(d => d, StringComparer.Ordinal).LastOrDefault() ?? "" : "";
        }

        [Fact]
        public void AnonymousHelpersAnswer()
        {
            var browser = new Browser();
            string version = File.ReadAllLines(Path.Combine(Root, "LansaLor", "src", "version.txt"))[0];
            // The helper must answer with exactly the first line of version.txt.
            Assert.Equal(version, browser.Send("/anonymous/GetVersion"));

            string encrypted = browser.Send("/anonymous/e/secret");
            // Decrypting with the salt SmtpEncryptCredentials gives the plain text back, so the
            // site encrypted with that same salt.
            Assert.Equal("secret", new Encryptor("SmtpEncryptCredentials").Decrypt(encrypted));
        }

        static string _FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Steps up one folder at a time. At the filesystem root GetDirectoryName returns null
            // and Path.Combine then throws.
            while (!File.Exists(Path.Combine(dir, "start.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>Keeps the cookies between requests and follows no redirect, so each step's answer can be checked.</summary>
        internal class Browser
        {
            /// <summary>
            /// One container per instance keeps the session cookie across requests, so separate
            /// Browser objects act as separate users.
            /// </summary>
            readonly CookieContainer _Cookies = new CookieContainer();
            /// <summary>
            /// Status and Location describe only the last response and are overwritten by each
            /// request. Location is empty when there was no redirect.
            /// </summary>
            public int Status;
            public string Location;

            /// <summary>
            /// Mono's FastCGI host now and then ends a request with no response after a Response.Redirect
            /// (a thread abort) in it or just before it, which nginx answers with 502 Bad Gateway; such a
            /// request is sent again.
            /// </summary>
            public string Send(string path, string form = null, string contentType = "application/x-www-form-urlencoded")
            {
                // Tries at most five times and retries only a 502. After the fifth attempt the 502
                // body is returned as it is.
                for (int attempt = 1; ; attempt++)
                {
                    string page = _Send(path, form, contentType);
                    if (Status != 502 || attempt == 5)
                        return page;
                }
            }

            string _Send(string path, string form, string contentType)
            {
                var request = (HttpWebRequest)WebRequest.Create(Site + path);
                request.CookieContainer = _Cookies;
                // Redirects are not followed, so each test can check Location itself.
                request.AllowAutoRedirect = false;
                if (form != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    request.Method = "POST";
                    request.ContentType = contentType;
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Status = (int)response.StatusCode;
                    Location = response.Headers["Location"] ?? "";
                    return reader.ReadToEnd();
                }
            }

            /// <summary>Posts the login form of Default.aspx with its hidden fields.</summary>
            public string LogIn(string login, string password) =>
                Submit("/Default.aspx", "txtLoginName", login, "txtPassword", password, "btnLogin", "Log In");

            /// <summary>Gets the page's form and posts it back with its hidden fields and the given name, value pairs.</summary>
            public string Submit(string path, params string[] nameValues) => PostBack(path, Send(path), nameValues);

            /// <summary>Posts a page's form back: its hidden fields, with the given name/value pairs set.</summary>
            public string PostBack(string path, string page, params string[] fields)
            {
                // Picks up only hidden inputs whose name, id and value appear in that order.
                // ToDictionary throws if two of them share a name.
                var form = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                    .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                // Reads pairs two at a time. A given name replaces a hidden field of the same name
                // or adds a new field, and an odd count throws IndexOutOfRangeException.
                for (int i = 0; i < fields.Length; i += 2)
                    form[fields[i]] = fields[i + 1];
                return Send(path, string.Join("&", form.Select(f => _Pair(f.Key, f.Value))));
            }

            /// <summary>
            /// Only the value is escaped; names such as ctl00$cphContent$txtCustNum are sent as
            /// they are.
            /// </summary>
            static string _Pair(string name, string value) => name + "=" + Uri.EscapeDataString(value);
        }
    }
}
