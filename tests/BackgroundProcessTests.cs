/*
 * Runs the background EFT jobs end to end. Each test puts a customer's payment or card into the
 * database, runs one job class against a merchant, and checks the rows the job leaves behind.
 * Submission, settlement, orphan recovery, card updates and customer linking each get one test,
 * with its own seeded customer so their rows don't overlap. Helpers add a tokenized card, queue a
 * READY invoice payment, and read an ACH row's status with its Posted flag or an invoice's Net_Due
 * straight from the tables.
 */
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using MelneRex.DalroNia;
using PaymentProcessing;
using PaymentProcessing.AutoProcesses;
using PaymentProcessing.Data;
using PaymentProcessing.Data.Payments;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PaymentProcessing's background EFT processes through their own classes, against the SQL Server stand-in and the Forte
    /// and IntegraPay stand-ins (all started by test.sh). Forte merchant 400201 (branch AUTO) and IntegraPay merchant
    /// IP4600 (branch AUTOIP) and their customers C4601-C4605 are seed-auto.sql's; each test has a customer of its own.
    /// </summary>
    public class BackgroundProcessTests
    {
        /// <summary>
        /// The connection string comes from LANSALOR_DB, with a local default otherwise.
        /// </summary>
        private static readonly string Cs = Environment.GetEnvironmentVariable("LANSALOR_DB")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=LansaLor;User ID=sa;Password=x";
        /// <summary>
        /// One connection factory is shared by every test, for the job classes that take a factory
        /// instead of a string.
        /// </summary>
        private static readonly IQualelixConnectionFactory Db = new QualelixConnectionFactory(Cs);

        private static object Sql(string text, params object[] args) => PaymentJobTests.Sql(text, args);

        /// <summary>
        /// The merchant is fetched afresh on each call, so values a job stores on it, such as
        /// UpdateServiceLastRun, are read back from the database.
        /// </summary>
        private static MerchantInfo Merchant(string merchantId) => new MerchantHandler(Cs).Fetch(merchantId);

        /// <summary>
        /// The card number is encrypted, then the card is saved through PaymentClient under user
        /// AUTOTEST, which returns the stored card with the token and id that later steps use.
        /// </summary>
        private static CreditCardInfo AddCard(string customer)
        {
            var card = new CreditCardInfo { CustomerNumber = customer, AccountName = "Alex Auto", ExpirationMonth = "12", ExpirationYear = "2030", Address = "4 Auto Rd", PostalCode = "2112" };
            card.Encrypt("4111111111111111");
            return new PaymentClient(Cs, "AUTOTEST").AddCreditCard(card);
        }

        /// <summary>A READY card payment of the invoice in the queue, as the back office enters it.</summary>
        private static int Queue(string customer, int invoice, CreditCardInfo card)
        {
            var trans = new Transaction { PaymentInfo = card, CustomerNumber = customer, Amount = 100m, TypeUIAM = DetailType.Invoice, InvoiceNumber = invoice, Description = "Queued" };
            var handler = new TransactionHandler(Cs);
            // Add fills in trans.Id, which both the invoice link and the caller use, and the link
            // covers the payment's full 100.
            handler.Add(trans);
            handler.AddAchInvoice(trans.Id, invoice, 100m);
            return trans.Id;
        }

        /// <summary>
        /// Status and Posted flag come back joined by a space: "APPROVED Y" for an approved, posted
        /// payment, or "READY N" for one back in the queue.
        /// </summary>
        private static object Status(int achId) => Sql("SELECT Trans_Status + ' ' + Posted FROM AR_ACH WHERE ACH_Id = @p0", achId);

        private static decimal NetDue(int invoice) => (decimal)Sql("SELECT Net_Due FROM AR_Invoice WHERE Invoice_Number = @p0", invoice);

        [Fact]
        public void ReadyPaymentIsSubmittedToTheGatewayAndPosted()
        {
            var achId = Queue("C4601", 460001, AddCard("C4601"));
            var builder = new SqlConnectionStringBuilder(Cs);

            // The submission processor is built from the connection string's server and catalog,
            // and it submits the merchant's READY payments.
            var result = new TransactionSubmissionProcessor(0, "LansaLor", builder.DataSource, builder.InitialCatalog, builder.DataSource)
                .SubmitTransactions(Merchant("400201"));

            // The result's ToString is used as the failure message, so any problem shows its
            // details.
            Assert.False(result.HasProblems, result.ToString());
            // Approval also posts the payment, which brings the invoice's Net_Due to 0.
            Assert.Equal("APPROVED Y", Status(achId));
            Assert.Equal(0m, NetDue(460001));
        }

        [Fact]
        public void IntegraPayStatusUpdateSettlesTheApprovedPaymentAndIsReconciled()
        {
            var merchant = Merchant("IP4600");
            var processor = MerchantHandler.CreateProcessor(merchant);
            var bank = new BankPaymentInfo { AccountName = "Alex Auto", RoutingNumber = "062-000", SavingsOrChecking = "C" };
            bank.Encrypt("12345678");
            // A bank account is tokenized and debited 40 at the gateway. The debit is then
            // recorded as an approved, submitted and posted ACH row, with the gateway id as both
            // its reference and its trace number.
            Assert.True(processor.TokenizeAccount(bank).IsSuccess);
            var debit = processor.ProcessTransaction(new ProcessorTransaction { Action = "sale", AuthorizationAmount = 40m, PaymentInfo = bank });
            Sql("INSERT INTO AR_ACH (Customer_Id, Amount, Trans_Status, Trans_Reference, Trace_Number, Merchant_Id, Submitted, Posted) " +
                "VALUES (4603, 40, 'APPROVED', @p0, @p0, 'IP4600', 'Y', 'Y')", debit.TransactionId);

            // Settlement moves that row to SETTLED and writes a successful reconciliation row for
            // the payment company, both checked below.
            var result = new TransactionSettlementProcessor(Db).SettleTransactions(merchant);

            Assert.False(result.HasProblems, result.ToString());
            Assert.Equal("SETTLED", Sql("SELECT Trans_Status FROM AR_ACH WHERE Trans_Reference = @p0", debit.TransactionId));
            Assert.Equal(true, Sql("SELECT TOP 1 Status FROM SEFT_Reconciliation WHERE PaymentCompanyId = 1 ORDER BY ReconcileId DESC"));
        }

        [Fact]
        public void OrphanFoundAtTheGatewayIsApprovedAndPosted_AndOneNotFoundIsReadyAgain()
        {
            var card = AddCard("C4602");
            // Two payments share one card: found is charged at the gateway under a known
            // reference, while lost later gets a fresh reference the gateway never saw.
            int found = Queue("C4602", 460002, card), lost = Queue("C4602", 460003, card);
            var reference = Guid.NewGuid().ToString("N");
            // The gateway took the first charge, then its submission was lost.
            var charge = MerchantHandler.CreateProcessor(Merchant("400201"))
                .ProcessTransaction(new ProcessorTransaction
                {
                    Action = "sale", AuthorizationAmount = 100m, PaymentInfo = card, ReferenceId = reference,
                    BillingAddrInfo = new PaymentProcessing.Processors.BillingAddress { FirstName = "Alex", LastName = "Auto" }
                });
            Assert.True(charge.ResponseType == "A", charge.Message + charge.Exception);
            // Both rows are marked ORPHANED and submitted, each with its own reference, and only
            // the first matches the gateway charge.
            foreach (var (achId, trans) in new[] { (found, reference), (lost, Guid.NewGuid().ToString("N")) })
                Sql("UPDATE AR_ACH SET Trans_Status = 'ORPHANED', Submitted = 'Y', Trans_Reference = @p1 WHERE ACH_Id = @p0", achId, trans);

            // The orphan job leaves found APPROVED and posted, with its invoice cleared, and puts
            // lost back to READY, unposted, to be submitted again.
            new OrphanProcessor(Db).ProcessOrphans(Merchant("400201"));

            Assert.Equal("APPROVED Y", Status(found));
            Assert.Equal(0m, NetDue(460002));
            Assert.Equal("READY N", Status(lost));
        }

        [Fact]
        public void AccountUpdaterNewsIsStoredOnTheCard()
        {
            var card = AddCard("C4604");
            // The gateway's test endpoint queues an account-updater record for the card, and the
            // gateway's token carries an mth_ prefix that the stored token lacks.
            using (var http = new HttpClient())
                http.PostAsync("http://127.0.0.1:8601/_standin/card-update", new StringContent(
                    "{\"paymethod_token\": \"mth_" + card.Token + "\", \"expire_month\": \"11\", \"expire_year\": \"2034\"}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

            // The updater run stores the new expiry with the four-digit year cut to its last two
            // digits, and it stamps the merchant's UpdateServiceLastRun with today.
            new CardUpdateProcessor(Db).Run(Merchant("400201"));

            var stored = new CreditCardHandler(Cs).Fetch(card.Id);
            Assert.Equal(("11", "34"), (stored.ExpirationMonth, stored.ExpirationYear));
            Assert.Equal(DateTime.Today, Merchant("400201").UpdateServiceLastRun.Date);

            // An updater record whose token carries the prefix still finds the card, which keeps its own token.
            new CreditCardHandler(Cs).Update(new PaymentProcessing.Processors.UpdatedCardInfo
                { Token = "mth_" + card.Token, ExpirationMonth = "10", ExpirationYear = "2035", LastFourDigits = "1111" });
            stored = new CreditCardHandler(Cs).Fetch(card.Id);
            Assert.Equal(("10", "35", card.Token), (stored.ExpirationMonth, stored.ExpirationYear, stored.Token));
        }

        [Fact]
        public void UnlinkedCustomerIsCreatedAtTheGatewayAndItsCardLinked()
        {
            // C4605 has a card but no gateway customer token before the linking job runs.
            var card = AddCard("C4605");

            // The linking job creates the customer at the gateway and stores its token for this
            // merchant; the gateway's record for the card token must then show the same customer
            // token.
            new CustomerLinkingProcessor(Db).Run(Merchant("400201"));

            var token = new CustomerBillingHandler(Cs).GetCustomerToken("C4605", "400201");
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Equal(token, MerchantHandler.CreateProcessor(Merchant("400201")).GetPaymethodByToken(card.Token).CustomerToken);
        }
    }
}
