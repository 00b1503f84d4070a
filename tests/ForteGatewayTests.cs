/*
 * Drives ForteProcessor against a local gateway at Gateway. Each test gets its own merchant
 * location, so one test's customers, charges, settlements and disputes never show up in another's
 * results. Shared helpers tokenize cards and banks, build sales, and charge them. A charged sale
 * carries its trace number and authorization code, so later void, refund and capture calls can
 * name it. Network and issuer events (settlement, card updates, disputes) are injected by posting
 * to the gateway's /_standin/ paths through Post, always scoped by this test's location or by
 * tokens it created.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using PaymentProcessing.Forte;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PaymentProcessing.Forte's ForteProcessor against the Forte stand-in (stubs/Forte, started by test.sh). Each test works in a
    /// location of its own; what the networks and issuers do comes from the stand-in's /_standin/ calls.
    /// </summary>
    public class ForteGatewayTests
    {
        /// <summary>
        /// Base for everything the tests reach: the processor's API and checkout URLs in Options,
        /// and every Post call, are built by appending paths to it.
        /// </summary>
        private const string Gateway = "http://127.0.0.1:8601";
        /// <summary>
        /// Ten hex characters from a new GUID. xUnit makes a new class instance per test, so each
        /// test gets a fresh location. It is the processor's MerchantId, and injected events name
        /// it as "loc_" + _location.
        /// </summary>
        private readonly string _location = Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly ForteProcessor _forte;
        /// <summary>
        /// Read once, so every date range a test builds (today to tomorrow) uses the same day even
        /// if the test runs across midnight.
        /// </summary>
        private readonly DateTime _today = DateTime.Today;

        public ForteGatewayTests()
        {
            // The Options JSON puts both test URLs under Gateway and is set together with
            // UseTestServer; the constructor argument is an empty string.
            _forte = new ForteProcessor(string.Empty)
            {
                UseTestServer = true,
                ProcessorInfo = new ProcessorInfo
                {
                    Login = "fortegw-tests", SecureKey = "fortegw-secret", OrganizationId = "300100", MerchantId = _location,
                    Options = "{\"BaseUrlTest\":\"" + Gateway + "/api/v3\",\"CheckoutUrlTest\":\"" + Gateway + "/checkout/v2/js\"}"
                }
            };
        }

        /// <summary>
        /// Serializes body with Json.NET, POSTs it to Gateway + path (UploadString's default verb),
        /// and returns the response body as text. The checkout test also uses this raw string as
        /// the capture response.
        /// </summary>
        internal static string Post(string path, object body)
        {
            using (var web = new WebClient())
                return web.UploadString(Gateway + path, JsonConvert.SerializeObject(body));
        }

        /// <summary>
        /// Builds and tokenizes a card. The plain number is handed over only through Encrypt.
        /// Success is asserted here, so a refused tokenization fails the test at this point. The
        /// card is returned carrying the token that later calls read as card.Token. Passing
        /// customerToken ties the card to an existing customer.
        /// </summary>
        private CreditCardInfo Card(string number, string type = "VISA", string customerToken = null)
        {
            var card = new CreditCardInfo { CustomerNumber = "C1001", AccountName = "Jane Citizen", CardType = type, ExpirationMonth = "12", ExpirationYear = "31", CustomerToken = customerToken };
            card.Encrypt(number);
            Assert.True(_forte.TokenizeAccount(card).IsSuccess);
            return card;
        }

        /// <summary>
        /// Same as Card for a savings account, with no customer token, so the bank starts
        /// unattached.
        /// </summary>
        private BankPaymentInfo Bank()
        {
            var bank = new BankPaymentInfo { CustomerNumber = "C1001", AccountName = "Jane Citizen", RoutingNumber = "021000021", AccountType = BankAccountType.Savings };
            bank.Encrypt("123456789");
            Assert.True(_forte.TokenizeAccount(bank).IsSuccess);
            return bank;
        }

        /// <summary>
        /// Each sale gets its own 12-character random ReferenceId, so SearchTransactionsById finds
        /// exactly that sale.
        /// </summary>
        private static ProcessorTransaction Sale(IPaymentInfo pay, decimal amount) => new ProcessorTransaction
        {
            Action = "sale", AuthorizationAmount = amount, ReferenceId = Guid.NewGuid().ToString("N").Substring(0, 12), PaymentInfo = pay,
            BillingAddrInfo = new BillingAddress { FirstName = "Jane", LastName = "Citizen" }
        };

        /// <summary>
        /// Must run before any void or refund of the same sale. It copies TransactionId into
        /// TraceNumber and AuthCode into AuthorizationCode on the sale object, which
        /// VoidTransaction and RefundTransaction are then given. A failed charge reports the
        /// gateway's message as the assertion text.
        /// </summary>
        private TransactionResult Charge(ProcessorTransaction sale)
        {
            var result = _forte.ProcessTransaction(sale);
            Assert.True(result.IsSuccess, result.Message);
            sale.TraceNumber = result.TransactionId;
            sale.AuthorizationCode = result.AuthCode;
            return result;
        }

        [Fact]
        public void CustomersAreFoundOrCreatedWithTheirAddresses()
        {
            var bill = new BillingAddress { CustomerNumber = "C1001", FirstName = "Jane", LastName = "Citizen", StreetLine1 = "1 Test Rd", CountryCode = "AU" };
            // In a fresh location the customer does not exist yet, so the lookup returns a null
            // token rather than failing.
            Assert.Null(_forte.FindCustomerToken("C1001").Paymethod_Token);
            string token = _forte.FindOrCreateCustomer("C1001", bill).Paymethod_Token;
            // The second FindOrCreateCustomer must find the customer the first one created, not
            // create another.
            Assert.Equal(token, _forte.FindOrCreateCustomer("C1001", bill).Paymethod_Token);

            // Created with AddressType "default_shipping". The last assertion checks that this
            // makes it the customer's default shipping address.
            var shipping = _forte.CreateAddress(token, new BillingAddress { FirstName = "Jane", LastName = "Citizen", StreetLine1 = "9 Dock St", AddressType = "default_shipping" }).Address;
            shipping.StreetLine1 = "10 Dock St";
            Assert.Equal("10 Dock St", _forte.UpdateAddress(token, shipping).Address.StreetLine1);

            var customer = _forte.GetCustomerByCustomerNumber("C1001").Customer;
            // The billing address given at creation comes first and the added shipping address
            // second; the street shows the update took effect.
            Assert.Equal(new[] { "1 Test Rd", "10 Dock St" }, customer.Addresses.Select(a => a.StreetLine1));
            Assert.Equal(shipping.AddressToken, customer.DefaultShippingAddressToken);
            Assert.False(_forte.GetCustomerByToken("nosuchcustomer").IsSuccess);
        }

        [Fact]
        public void CardsAndBanksAreTokenisedForACustomerAndReadBack()
        {
            string customer = _forte.CreateCustomer("C1001", new BillingAddress { CustomerNumber = "C1001", FirstName = "Jane", LastName = "Citizen" }).Paymethod_Token;
            var card = Card("4111111111111111", customerToken: customer);
            var bank = Bank();
            // Differs from the good number only in its last digit, and it has a four-digit year;
            // tokenizing it must fail.
            var badNumber = new CreditCardInfo { CardType = "VISA", ExpirationMonth = "12", ExpirationYear = "2030" };
            badNumber.Encrypt("4111111111111112");
            Assert.False(_forte.TokenizeAccount(badNumber).IsSuccess);

            var storedCard = _forte.GetPaymethodByToken(card.Token);
            Assert.Equal(customer, storedCard.CustomerToken);
            Assert.Equal("1111", storedCard.LastFourDigits);
            Assert.Equal("12", _forte.GetCardInfo(card.Token).ExpirationMonth);
            var storedBank = _forte.GetPaymentInfo(bank.Token);
            Assert.Equal("021000021", storedBank.RoutingNumber);
            // BankAccountType.Savings reads back as "S".
            Assert.Equal("S", storedBank.SavingsOrChecking);

            // The bank was tokenized without a customer, so it is attached here afterwards.
            Assert.True(_forte.UpdatePaymethodCustomerToken(bank.Token, customer).IsSuccess);
            Assert.Equal(customer, _forte.GetPaymethodByToken(bank.Token).CustomerToken);
            // Attaching the bank later does not change the customer's default payment method,
            // which stays the card.
            Assert.Equal(card.Token, _forte.GetCustomerByToken(customer).Customer.DefaultPaymethodToken);
        }

        [Fact]
        public void ChargesAreFoundVoidedAndRefundedUpToTheirAmount()
        {
            var card = Card("4111111111111111");
            var voided = Sale(card, 40m);
            var charged = Charge(voided);
            var found = _forte.SearchTransactionsById(voided.ReferenceId);
            Assert.True(found.IsSuccess);
            Assert.Equal(charged.TransactionId, found.TransactionId);
            Assert.True(_forte.VoidTransaction(voided).IsSuccess);
            // A second void of the same charge is refused.
            Assert.False(_forte.VoidTransaction(voided).IsSuccess);
            // The reference matches nothing, but passing the transaction id still finds the
            // charge, and Message reports its status.
            Assert.Equal("voided", _forte.SearchTransactionsById("no-such-ref", charged.TransactionId).Message);

            var refunded = Sale(card, 50m);
            Charge(refunded);
            Assert.True(_forte.RefundTransaction(refunded, 30m).IsSuccess);
            // 30 has already been refunded from 50, so another 30 would total 60 and is refused.
            // The following 20 brings the total to exactly 50 and succeeds.
            Assert.False(_forte.RefundTransaction(refunded, 30m).IsSuccess);
            Assert.True(_forte.RefundTransaction(refunded, 20m).IsSuccess);
        }

        [Fact]
        public void AuthorisationsAreCapturedOnce_AndTheAsynchronousProcessorCharges()
        {
            // IsSale false makes this an authorization only; the random AchId keeps runs from
            // reusing one.
            var auth = _forte.LiveCreditCardTransaction(new TransactionInfo
            {
                IsSale = false, Amount = 12.5m, AchId = new Random().Next(1, 1000000), CardType = "MAST", CardNumber = "5555555555554444",
                CardExpirationMonth = "11", CardExpirationYear = "2031", CardName = "Jane Citizen", FirstName = "Jane", LastName = "Citizen"
            });
            Assert.True(auth.IsSuccess, auth.Message);
            // A capture needs only the authorization's transaction id and code; the second capture
            // of the same authorization must fail.
            var capture = new ProcessorTransaction { TraceNumber = auth.TransactionId, AuthorizationCode = auth.AuthCode };
            var captured = _forte.CaptureTransaction(capture);
            Assert.True(captured.IsSuccess);
            Assert.Equal(auth.TransactionId, captured.TransactionId);
            Assert.False(_forte.CaptureTransaction(capture).IsSuccess);

            // The asynchronous processor is disposed after use, and .Result blocks until the
            // charge completes.
            using (var asynchronous = _forte.GetAsynchronousProcessor())
                Assert.True(asynchronous.ProcessTransactionAsync(Sale(Card("4111111111111111"), 5m)).Result.IsSuccess);
        }

        [Fact]
        public void SettledChargesAndRefundsAreFundedPerMethod()
        {
            var cardSale = Sale(Card("4111111111111111"), 80m);
            Charge(cardSale);
            Charge(Sale(Bank(), 25m));
            // The refund result is kept for its TransactionId, which the withdrawal check below
            // looks up.
            var refund = _forte.RefundTransaction(cardSale, 30m);
            // Settles only this test's location, so settlements from other tests never appear in
            // the counts below.
            Post("/_standin/settle", new { location_id = "loc_" + _location });

            var settled = _forte.GetSettledTransactions(_today, _today.AddDays(1));
            // In order: the 80 card sale, the 25 bank sale as a Check, and the 30 refund as a
            // negative amount.
            Assert.Equal(new[] { 80m, 25m, -30m }, settled.Select(s => s.Amount));
            Assert.Equal(PaymentType.Check, settled[1].Method);
            Assert.Equal("withdrawal", _forte.GetSettledTransaction(refund.TransactionId).ResponseType);
            Assert.Equal(3, _forte.SearchSettledTransactions(_today, _today.AddDays(1)).Tables[0].Rows.Count);

            var fundings = _forte.GetFundings(_today, _today.AddDays(1));
            // Funded per method: the card nets 80 - 30 = 50, and the bank funds 25 on its own.
            Assert.Equal(new[] { 50m, 25m }, fundings.Select(f => f.Amount));
            // The card funding breaks down into the sale and the refund it netted.
            Assert.Equal(new[] { 80m, -30m }, _forte.GetFundingSettlements(fundings[0].FundingId).Select(s => s.Amount));
        }

        [Fact]
        public void UpdaterNewsReachesOnlyCardsStillUpdated()
        {
            var kept = Card("4111111111111111");
            var deleted = Card("4012888888881881");
            // Deleted before any update news arrives, so only the kept card should come back from
            // GetUpdatedCards.
            _forte.DeletePaymentInfo(deleted);
            foreach (var card in new[] { kept, deleted })
                Post("/_standin/card-update", new { paymethod_token = "mth_" + card.Token, expire_month = "3", expire_year = "2033" });

            var updated = _forte.GetUpdatedCards(_today, _today.AddDays(1)).Single();
            Assert.Equal(kept.Token, updated.Token);
            Assert.Equal("2033", updated.ExpirationYear);
            // The kept card's stored info is marked with update code "E" after the news.
            Assert.Equal("E", _forte.GetCardInfo(kept.Token).UpdateCode);
        }

        [Fact]
        public void DisputesAreListedAndTakeDocuments()
        {
            var sale = Sale(Card("4111111111111111"), 60m);
            var charged = Charge(sale);
            // The dispute refers to the charge with a "trn_" prefix on its transaction id.
            Post("/_standin/dispute", new { transaction_id = "trn_" + charged.TransactionId, reason_code = "10.4", reason = "Card absent fraud", action_code = "PMDB" });
            var range = new DateRange(_today, _today.AddDays(1));
            var dispute = (Dispute)_forte.GetDisputes(FilterEvent.ReceivedDate, range).Single();
            Assert.Equal(charged.TransactionId, dispute.TraceNumber);
            Assert.Equal(60m, dispute.Amount);
            Assert.Equal(DisputeStatus.DocumentsNeeded, dispute.Status);
            // Action is the action code followed by its description.
            Assert.Equal("PMDB - Arbitration/Pre-Compliance Debit Merchant", dispute.Action);
            Assert.Equal(dispute.DisputeToken, _forte.GetDisputesByTransaction(charged.TransactionId).Single().DisputeToken);

            // The temporary file is deleted right after UploadDocument. The size checked
            // afterwards therefore comes from the gateway, not the disk.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(file, "signed delivery receipt\n");
            var document = PaymentProcessing.Processors.Document.MakeDocument(file);
            // Setting ReferenceId to the dispute token attaches the document to that dispute,
            // which moves it to Reviewing.
            document.ReferenceId = dispute.DisputeToken;
            _forte.UploadDocument(document);
            File.Delete(file);
            // 24 is the byte length of "signed delivery receipt\n": 6 + 1 + 8 + 1 + 7 + 1.
            Assert.Equal(24, _forte.GetDocuments(range).Single(d => d.DocumentId == document.DocumentId).Size);
            Assert.Equal(DisputeStatus.Reviewing, _forte.GetDisputeDtail(dispute.DisputeToken).Status);
            // From a thread whose context runs posted work only on that (now waiting) thread, as a window's does.
            var left = new PaymentProcessing.Processors.Document[0];
            // The calls run on a background thread, so a hung call does not keep the test process
            // alive. If either call blocked until work posted to the current context had run, it
            // would never return, because the context drops posted work.
            var call = new Thread(() =>
            {
                // Set inside the new thread, so it applies to that thread only.
                SynchronizationContext.SetSynchronizationContext(new WaitingThreadContext());
                _forte.DeleteDocument(document);
                left = _forte.GetDocuments(range).ToArray();
            }) { IsBackground = true };
            call.Start();
            // Join times out after 30 seconds with this message if the thread hangs. left is read
            // only after Join succeeds.
            Assert.True(call.Join(TimeSpan.FromSeconds(30)), "the calls waited for their own thread");
            Assert.DoesNotContain(left, d => d.DocumentId == document.DocumentId);
        }

        /// <summary>
        /// Post discards the callback, so nothing posted to this context ever runs. Send is not
        /// overridden and still runs inline.
        /// </summary>
        private class WaitingThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback work, object state) { }
        }

        [Fact]
        public void CheckoutEntriesAreCapturedForTheCustomer_AndMethodsNotAllowedAreRefused()
        {
            string customer = _forte.CreateCustomer("C1002", new BillingAddress { CustomerNumber = "C1002", FirstName = "Mark", LastName = "Harbour" }).Paymethod_Token;
            var capture = _forte.GetPayMethodCapture();
            // Only bank accounts and Visa are allowed, and entries are bound to this customer's
            // token.
            capture.ExecutePreCapture(AllowedMethods.Ach | AllowedMethods.Visa, new BillingAddress { FirstName = "Mark", LastName = "Harbour", CustomerToken = customer });
            // What the checkout script posts on Save: the button's signed attributes and the entry.
            string button = Regex.Match(capture.GetDocument(), "<button([^>]*)>").Groups[1].Value;
            // Collects name="value" pairs from the first button's opening tag, HTML-decoding the
            // values. ToDictionary throws on a repeated attribute name.
            var attributes = Regex.Matches(button, "(\\w+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Posts the button's attributes unchanged together with one card entry. The response
            // text is handed to Capture.
            Func<string, CaptureResult> enter = number => capture.Capture(Post("/checkout/v2/token",
                new { attributes, card = new { name_on_card = "M Harbour", account_number = number, expire_month = "7", expire_year = "2032" } }));

            var captured = enter("4111111111111111");
            Assert.True(captured.IsSuccess);
            Assert.Equal("M Harbour", captured.AccountName);
            // The entered year "2032" comes back as two digits.
            Assert.Equal("32", captured.ExpirationYear);
            Assert.Equal(customer, _forte.GetPaymethodByToken(captured.Paymethod_Token).CustomerToken);
            // A MasterCard number is outside the allowed methods, so it is refused with a message
            // naming its method.
            Assert.Equal("Method mast is not allowed", enter("5555555555554444").Message);
        }
    }
}
