/*
 * HTTP tests against the running portal, using the Browser helper from PortalHttpTests. Each test
 * logs in and fetches ticket pages. It posts WebForms forms back as multipart bodies through
 * _PostMultipart. It then checks the returned HTML, the redirect Location or the mail files
 * written under run/state/mail/new. Submitted text carries a fresh GUID so that a match can only
 * come from this run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using Browser = Tests.PortalHttpTests.Browser;

namespace Tests
{
    /// <summary>Service tickets through HTTP against the site that ./start.sh start serves, as demo@example.com
    /// (customer C1001: seeded tickets 5001 open and 5002 closed; 5003 belongs to another customer).</summary>
    public class PortalTicketsTests
    {
        /// <summary>
        /// Rendered name prefix of the content page's controls; posted field names must carry it or
        /// the server will not bind them.
        /// </summary>
        const string P = "ctl00$cphContent$";

        [Fact]
        public void TicketListsShowOpenTicketsAndHistory()
        {
            var browser = _LogIn();
            string open = browser.Send("/service_tickets/_default.aspx");
            Assert.Contains("service.aspx?ticket=5001", open);
            Assert.DoesNotContain("service.aspx?ticket=5002", open);

            // HIST=y switches the list to closed tickets, so the open ticket must disappear.
            string history = browser.Send("/service_tickets/_default.aspx?HIST=y");
            Assert.Contains("service.aspx?ticket=5002", history);
            Assert.DoesNotContain("service.aspx?ticket=5001", history);
        }

        [Fact]
        public void NewTicketWithANoteAndAnAttachmentIsCreatedAndMailed()
        {
            var browser = _LogIn();
            string page = browser.Send("/service_tickets/_create.aspx");
            string note = "Beeps every minute " + Guid.NewGuid().ToString("N");
            // Two-element arrays are ordinary fields; the three-element one is a file upload
            // (field name, file name, content).
            _PostMultipart(browser, "/service_tickets/_create.aspx", page,
                new[] { P + "ddlSiteList", "2" }, new[] { P + "ddlSystemList", "2" }, new[] { P + "txtRequestedBy", "Jane Citizen" },
                new[] { P + "txtPhoneNumber", "0400111222" }, new[] { P + "ddlProblemDropDownList", "KEYPAD" },
                new[] { P + "ddlPriorityDropDownList", "H" }, new[] { P + "txtComments", "Keypad fault" }, new[] { P + "txtNote1", note },
                new[] { P + "fuAttachmentFile1", "keypad.txt", "error code 42" }, new[] { P + "txtAttachmentDescription1", "Error list" },
                new[] { P + "btnSubmit", "Submit" });
            // A successful submit redirects to service.aspx?ticket=N; if it does not, the group is
            // empty and the next assertion fails.
            string number = Regex.Match(browser.Location, @"service\.aspx\?ticket=(\d+)$").Groups[1].Value;
            Assert.NotEqual("", number);

            string ticket = browser.Send("/Tkt/" + number);
            Assert.Contains(note, ticket);
            Assert.Contains("Error list", ticket);
            string mailFolder = Path.Combine(PortalHttpTests.Root, "run", "state", "mail", "new");
            // Soft line breaks ("=" then a newline) are removed first, so text the mail wrapped
            // across lines can still be found whole.
            Assert.Contains(Directory.GetFiles(mailFolder).Select(f => Regex.Replace(File.ReadAllText(f), "=\r?\n", "")),
                mail => mail.Contains("To: service-desk@localhost") && mail.Contains("Service request " + number) && mail.Contains(note));
        }

        [Fact]
        public void TicketShowsItsNotesTakesACommentAndADocument()
        {
            var browser = _LogIn();
            string page = browser.Send("/Tkt/5001");
            Assert.Contains("Technician booked for Sunday morning.", page);
            Assert.DoesNotContain("Internal: check the siren wiring first.", page); // access level 3 is not for customers

            string comment = "Gate code " + Guid.NewGuid().ToString("N");
            _PostMultipart(browser, "/Tkt/5001", page, new[] { P + "CommentTextBox", comment }, new[] { P + "SubmitButton", "Add Comment" });
            // Location is an absolute URL, but Send takes a path, so the scheme and host are
            // stripped.
            Assert.Contains(comment, browser.Send(Regex.Replace(browser.Location, "^https?://[^/]+", "")));

            string content = "wiring " + Guid.NewGuid().ToString("N");
            // The page is fetched again so the upload posts the hidden fields (such as view state)
            // of the page after the comment was added.
            page = _PostMultipart(browser, "/Tkt/5001", browser.Send("/Tkt/5001"),
                new[] { P + "txtFileDes", "Wiring diagram" }, new[] { P + "fuDoc", "wiring.txt", content }, new[] { P + "btnUpload", "Upload" });
            // The last View link's postback target in the uploaded-documents grid is taken as the
            // new file's; posting it as __EVENTTARGET should return the raw file content.
            string view = Regex.Matches(page, @"__doPostBack\(&#39;([^&]*rgUploadedDocuments[^&]*lbView)&#39;").Cast<Match>().Last().Groups[1].Value;
            Assert.Equal(content, _PostMultipart(browser, "/Tkt/5001", page, new[] { "__EVENTTARGET", view }));

            string ticketId = Regex.Match(page, "UserDef3TicketId\" value=\"(\\d+)\"").Groups[1].Value;
            // Sets the ticket's third user-defined field to entry 3; the endpoint answers "true",
            // and the ticket page must then show that entry selected.
            Assert.Equal("true", browser.Send("/UserDef/ChangeUserDef3", "ticketId=" + ticketId + "&table3Id=3"));
            Assert.Contains("<option selected=\"selected\" value=\"3\">", browser.Send("/Tkt/5001"));
        }

        [Fact]
        public void MasterAccountOpensANewTicketForItsSubAccount()
        {
            var browser = new Browser();
            browser.LogIn("master@example.com", "Demo#2024");
            string page = browser.Send("/service_tickets/_create.aspx?id=C1003&hidenav=y");
            Assert.Contains("<option selected=\"selected\" value=\"3\">BURG (1003-01)", page);
        }

        [Fact]
        public void AnotherCustomersTicketIsRefused()
        {
            var browser = _LogIn();
            browser.Send("/Tkt/5003");
            // Access to another customer's ticket ends at the error page.
            Assert.Contains("/ErrorPage.aspx", browser.Location);
        }

        static Browser _LogIn()
        {
            var browser = new Browser();
            browser.LogIn("demo@example.com", "Demo#2024");
            return browser;
        }

        /// <summary>Posts the page's form back as multipart/form-data: its hidden fields, then the given fields
        /// (name, value) and files (name, file name, content).</summary>
        static string _PostMultipart(Browser browser, string path, string page, params string[][] fields)
        {
            // A fresh random boundary keeps the delimiter from occurring inside any field value or
            // file content.
            string boundary = "----tickets" + Guid.NewGuid().ToString("N");
            // Matches hidden inputs only when rendered in name, id, value order. Values are
            // HTML-decoded because the page holds them entity-encoded. Hidden fields also given in
            // fields are dropped, so a caller's value such as __EVENTTARGET replaces the page's.
            var hidden = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) })
                .Where(h => !fields.Any(f => f[0] == h[0]));
            var body = new StringBuilder();
            // Page hidden fields go first, then the caller's. f.Last() is the value for a plain
            // field and the content for a file, which also gets a filename and a text/plain type.
            foreach (string[] f in hidden.Concat(fields))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f[0] + "\"" +
                            (f.Length == 3 ? "; filename=\"" + f[1] + "\"\r\nContent-Type: text/plain" : "") + "\r\n\r\n" + f.Last() + "\r\n");
            // The final boundary ends with "--", which closes the multipart body.
            body.Append("--" + boundary + "--\r\n");
            return browser.Send(path, body.ToString(), "multipart/form-data; boundary=" + boundary);
        }
    }
}
