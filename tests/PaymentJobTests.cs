/*
 * Runs the payment, posting and queue classes against a SQL Server database and a local gateway,
 * and checks results by querying the tables directly through Sql. Each test uses its own invoice,
 * so balances never overlap between tests. Pay turns the EFT licence flag on only around a payment
 * and restores it afterwards, so the refusal test sees it off. The class shares a collection named
 * after that flag, so xUnit never runs it alongside other classes in that collection. Queued
 * payments are added through the handlers in READY state and then moved on through
 * TransactionController.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PaymentProcessing;
using PaymentProcessing.Controllers;
using PaymentProcessing.Data;
using PaymentProcessing.Data.Payments;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PaymentProcessing's money flow (transaction queue, postings, payment client) through its own classes, against the SQL Server
    /// stand-in and the Forte stand-in (both started by test.sh). Customer C2001 of the seeded Forte merchant pays its
    /// own seeded invoices 200001-200009 (100.00 due on each), one invoice per test.
    /// </summary>
    [Collection("EFT licence flag")]
    public class PaymentJobTests
    {
        /// <summary>
        /// Taken from the LANSALOR_DB environment variable when it is set, otherwise a default
        /// connection to a local SQL Server.
        /// </summary>
        private static readonly string Cs = Environment.GetEnvironmentVariable("LANSALOR_DB")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=LansaLor;User ID=sa;Password=x";
        private const string Customer = "C2001";
        private readonly PaymentClient _client = new PaymentClient(Cs, "PAYTEST");

        internal static object Sql(string text, params object[] args)
        {
            using (var cn = new SqlConnection(Cs))
            using (var cmd = new SqlCommand(text, cn))
            {
                for (var i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Adds a new card on every call, so tests never share a stored card. The returned card is
        /// the one AddCreditCard gives back, whose Id and Token the tests read.
        /// </summary>
        private CreditCardInfo AddCard()
        {
            var card = new CreditCardInfo
            {
                CustomerNumber = Customer, AccountName = "Sam North", ExpirationMonth = "12", ExpirationYear = "2030", Address = "9 North Rd", PostalCode = "2067",
                SecurityCode = "123"
            };
            card.Encrypt("4111111111111111");
            return _client.AddCreditCard(card);
        }

        /// <summary>Pays with a new card, with the EFT licence flag on in this database for the payment only.</summary>
        private Transaction Pay(int invoice, decimal amount)
        {
            var card = AddCard();
            // The flag is restored in finally, so it is off again even when MakePayment throws.
            // That keeps PaymentIsRefusedWhileTheLicenceFlagIsOff valid in any test order.
            Sql("UPDATE SS_Setup_Modules SET Use_EFT_API = 'Y' WHERE Setup_Id = 1");
            try
            {
                return _client.MakePayment(card, new List<IPaymentInvoice> { new InvoicePayment { InvoiceNumber = invoice, PaymentAmount = amount } });
            }
            finally
            {
                Sql("UPDATE SS_Setup_Modules SET Use_EFT_API = 'N' WHERE Setup_Id = 1");
            }
        }

        /// <summary>
        /// Unboxes the scalar, so it throws if the invoice has no row.
        /// </summary>
        private static decimal NetDue(int invoice) => (decimal)Sql("SELECT Net_Due FROM AR_Invoice WHERE Invoice_Number = @p0", invoice);

        private static PostPayments Posting() =>
            new PostPayments("PAYTEST", Cs, "MAIN", "400101", TransactionGroup.CreditCards, false, DateTime.Today);

        // Payment client

        [Fact]
        public void CardsAndBanksAreTokenisedThroughTheGatewayAndStored()
        {
            var card = AddCard();
            var bank = _client.AddBank(Customer, "Sam North", "123456789", "021000021", BankAccountType.Checking);

            var stored = _client.GetCustomerCards(Customer).Single(c => c.Id == card.Id);
            // The stored card must match the tokenized one and carry a non-empty token.
            Assert.False(string.IsNullOrEmpty(card.Token));
            // The security code goes to the gateway only; the stored card keeps none.
            Assert.Equal(new[] { card.Token, "1111", "2067", "CC", "" }, new[] { stored.Token, stored.LastFourDigits, stored.PostalCode, stored.PaymentMethod, stored.SecurityCode });
            var storedBank = _client.GetBankPaymentInfo(bank.Id);
            // The routing number is stored as BankCode, and BankAccountType.Checking reads back as
            // "C".
            Assert.Equal(new[] { bank.Token, "021000021", "EFT", "C" }, new[] { storedBank.Token, storedBank.BankCode, storedBank.PaymentMethod, storedBank.SavingsOrChecking });

            _client.DeleteCreditCard(card.Id);
            _client.DeleteBank(bank.Id);
            Assert.DoesNotContain(_client.GetCustomerCards(Customer), c => c.Id == card.Id);
            // A deleted bank can still be fetched, but it no longer belongs to a customer.
            Assert.Null(new BankHandler(Cs).Fetch(bank.Id).CustomerNumber);
            // MAX picks one value when several log rows share this comment.
            Assert.Equal(Customer, Sql("SELECT MAX(Key_Data) FROM SS_Edit_Log WHERE Comments = 'Deleted Credit Card VISA'"));
        }

        [Fact]
        public void CustomerTokenIsMadeAtTheGatewayOnceAndKept()
        {
            var token = _client.GetCustomerToken(Customer);
            Assert.False(string.IsNullOrEmpty(token));
            // A second request returns the same token instead of making a new one at the gateway,
            // and the token is stored in AR_ACH_Customer.
            Assert.Equal(token, _client.GetCustomerToken(Customer));
            Assert.Equal(token, Sql("SELECT Customer_Token FROM AR_ACH_Customer WHERE Customer_Id = 10"));
        }

        [Fact]
        public void PaymentIsRefusedWhileTheLicenceFlagIsOff()
        {
            var card = AddCard();
            // Pay has restored the flag to 'N', so payments are disabled here. The throw happens
            // before the invoice changes, so its full 100 is still due.
            Assert.False(_client.PaymentsEnabled());
            Assert.Throws<InvalidOperationException>(() => _client.MakePayment(card, 10m, DetailType.Invoice, "200008"));
            Assert.Equal(100m, NetDue(200008));
        }

        [Fact]
        public void PaymentChargesTheCardAndPostsDepositRegisterInvoiceAndUnappliedCash()
        {
            // Pays 130 on an invoice with 100 due: the invoice goes to 0 and the extra 30 lands in
            // unapplied cash. The deposit check, the GL credits and the deposit batch named by
            // BatchCode each record the full 130.
            var trans = Pay(200001, 130m);

            Assert.Equal(0m, NetDue(200001));
            Assert.Equal("Y", Sql("SELECT Posted FROM AR_ACH WHERE ACH_Id = @p0", trans.Id));
            Assert.Equal(130m, Sql("SELECT c.Amount FROM AR_Deposit_Check c WHERE c.ACH_Id = @p0", trans.Id));
            Assert.Equal(30m, Sql("SELECT u.Amount FROM AR_Unapplied_Cash u JOIN AR_Deposit_Check c ON c.Deposit_Check_Id = u.Deposit_Check_Id WHERE c.ACH_Id = @p0", trans.Id));
            Assert.Equal(130m, Sql("SELECT SUM(r.Credit) FROM GL_Register r JOIN AR_Deposit_Check c ON c.Deposit_Check_Id = r.Deposit_Check_Id WHERE c.ACH_Id = @p0 AND r.Debit = 0", trans.Id));
            Assert.Equal(trans.BatchCode, Sql("SELECT b.Description FROM AR_Deposit_Batch b JOIN AR_Deposit_Check c ON c.Deposit_Batch_Id = b.Deposit_Batch_Id WHERE c.ACH_Id = @p0", trans.Id));
        }

        // Postings

        [Fact]
        public void ReversePostingGivesTheInvoiceItsBalanceBack()
        {
            var trans = Pay(200002, 100m);
            Assert.Equal(0m, NetDue(200002));

            // Reversal restores the 100 due, and the ACH's deposit checks then sum to 0.
            var result = Posting().ReversePosting(trans.Id);

            Assert.False(result.HasProblems, result.ToString());
            Assert.Equal(100m, NetDue(200002));
            Assert.Equal(0m, Sql("SELECT SUM(Amount) FROM AR_Deposit_Check WHERE ACH_Id = @p0", trans.Id));
        }

        [Fact]
        public void RefundPostingUsesTheCreditMemo()
        {
            var trans = Pay(200003, 100m);
            var ach = new ACHTransactionHandler(Cs).GetTransaction(trans.Id);

            // An empty string means the posting succeeded. The refund of 20 is drawn from credit
            // 10, leaving 100 - 20 = 80 across the ACH's deposit checks.
            Assert.Equal("", new PostRefunds("PAYTEST", Cs, DateTime.Today).DoPosting(Customer, 10, "300001", 20m, 0m, "4900", ach));

            Assert.Equal(20m, Sql("SELECT Used_Amount FROM AR_Credit WHERE Credit_Id = 10"));
            Assert.Equal(20m, Sql("SELECT Amount FROM AR_Credit_Detail WHERE Credit_Id = 10"));
            Assert.Equal(80m, Sql("SELECT SUM(Amount) FROM AR_Deposit_Check WHERE ACH_Id = @p0", trans.Id));
        }

        [Fact]
        public void PreviouslyFundedPostingTakesThePaymentBackOffTheInvoice()
        {
            var trans = Pay(200004, 100m);
            var ach = new ACHTransactionHandler(Cs).GetTransaction(trans.Id);

            // Posting the payment as previously funded restores the full balance. The deposit
            // check linked through ZDeposit_Check_Id holds -100.
            var message = new PostPreviouslyFundedPayments("PAYTEST", Cs, 1, "MAIN", "400101", TransactionGroup.PrevFundedTransactions, DateTime.Today)
                .DoPosting(new List<AchTransaction> { ach });

            Assert.Equal("", message);
            Assert.Equal(100m, NetDue(200004));
            Assert.Equal(-100m, Sql("SELECT c.Amount FROM AR_ACH a JOIN AR_Deposit_Check c ON c.Deposit_Check_Id = a.ZDeposit_Check_Id WHERE a.ACH_Id = @p0", trans.Id));
        }
        // Transaction queue

        /// <summary>A READY card payment of the invoice in the queue, as the back office enters it.</summary>
        private AchTransaction Queue(int invoice, decimal amount)
        {
            // Added and linked to its invoice through the handlers rather than the payment client,
            // so the payment starts READY and unposted and marks the invoice Has_Pending_EFT. It
            // is then reloaded as the AchTransaction the controller works with.
            var trans = new Transaction { PaymentInfo = AddCard(), CustomerNumber = Customer, Amount = amount, TypeUIAM = DetailType.Invoice, InvoiceNumber = invoice, Description = "Queued" };
            var handler = new TransactionHandler(Cs);
            handler.Add(trans);
            handler.AddAchInvoice(trans.Id, invoice, amount);
            return new ACHTransactionHandler(Cs).GetTransaction(trans.Id);
        }

        /// <summary>
        /// Joins status and posted flag into one string, for example "READY N" for a freshly queued
        /// payment.
        /// </summary>
        private static object Status(AchTransaction ach) => Sql("SELECT Trans_Status + ' ' + Posted FROM AR_ACH WHERE ACH_Id = @p0", ach.AchId);

        [Fact]
        public void QueuedPaymentIsSubmittedToTheGatewayAndPosted_ThenVoidedAndReversed()
        {
            var ach = Queue(200005, 100m);
            Assert.Equal("READY N", Status(ach));
            var controller = new TransactionController(Cs, "PAYTEST", 0);

            // Submitting approves and posts the payment, taking the invoice to 0. Voiding
            // afterwards unposts it and restores the 100.
            var result = controller.SubmitTransaction(ach);

            Assert.False(result.HasProblems, result.ToString());
            Assert.Equal("APPROVED Y", Status(ach));
            Assert.Equal(0m, NetDue(200005));

            result = controller.VoidTransaction(ach);

            Assert.False(result.HasProblems, result.ToString());
            Assert.Equal("VOIDED N", Status(ach));
            Assert.Equal(100m, NetDue(200005));
        }

        [Fact]
        public void ReadyPaymentIsVoidedAndLetsGoOfItsInvoice()
        {
            var ach = Queue(200006, 100m);
            Assert.Equal("Y", Sql("SELECT Has_Pending_EFT FROM AR_Invoice WHERE Invoice_Number = 200006"));

            // Voiding a payment that was never submitted releases its invoice: the pending flag
            // returns to N and its invoice links are removed.
            var result = new TransactionController(Cs, "PAYTEST", 0).VoidTransaction(ach);

            Assert.False(result.HasProblems, result.ToString());
            Assert.Equal("VOIDED N", Status(ach));
            Assert.Equal("N", Sql("SELECT Has_Pending_EFT FROM AR_Invoice WHERE Invoice_Number = 200006"));
            Assert.Equal(0, Sql("SELECT COUNT(*) FROM AR_ACH_Invoice WHERE ACH_Id = @p0", ach.AchId));
        }

        [Fact]
        public void FundingPostsThePaymentAsSettled()
        {
            var ach = Queue(200007, 40m);

            // Funding settles and posts the 40, leaving 100 - 40 = 60 due.
            var result = new TransactionController(Cs, "PAYTEST", 0).FundTransaction(ach);

            Assert.False(result.HasProblems, result.ToString());
            Assert.Equal("SETTLED Y", Status(ach));
            Assert.Equal(60m, NetDue(200007));
        }

        [Fact]
        public void SettlingAnOrphanPostsIt()
        {
            var ach = Queue(200009, 10m);

            // The orphan is posted while its status stays READY, and the invoice drops by 10 to
            // 90.
            var result = new TransactionController(Cs, "PAYTEST", 0).SettleOrphanedTransaction(ach);

            Assert.False(result.HasProblems, result.ToString());
            Assert.Equal("READY Y", Status(ach));
            Assert.Equal(90m, NetDue(200009));
        }
    }
}
