/*
 * Tests the back-office data handlers against the seeded database. They cover the ACH transaction
 * grid and edits, bank, branch and ledger lookups, customer reads, deposits, refunds, disputes
 * pulled from the card gateway, and reconciliation bookkeeping. Each test builds its handlers from
 * one connection string and calls them in the order a back-office user would. Results are read
 * back through the same handlers or through raw SQL via the Sql helper. Some tests change seeded
 * rows, such as customer C4001's print flag and transaction 4406, so their first assertions expect
 * the seed as loaded.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MelneRex.DalroNia;
using Newtonsoft.Json;
using PaymentProcessing.Data.ACHMetaData;
using PaymentProcessing.Data.Branches;
using PaymentProcessing.Data.Customers;
using PaymentProcessing.Data.Deposits;
using PaymentProcessing.Data.GeneralLedger;
using PaymentProcessing.Data.PaymentCompanies;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Data.Refunds;
using PaymentProcessing.DataServices;
using PaymentProcessing.Models.ACHMetaData;
using PaymentProcessing.Models.Deposits;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PaymentProcessing's back-office handlers against the SQL Server stand-in and the Forte stand-in (both started by
    /// test.sh), on the rows of seed-office.sql: customer C4001 of the East branch and its merchant 440101,
    /// transactions 4401-4406, invoices 440001-440003, credit memos 440101/440102.
    /// </summary>
    public class BackOfficeTests
    {
        /// <summary>
        /// The connection string comes from the LANSALOR_DB environment variable, with a local
        /// default otherwise, and every handler in the class is built from it.
        /// </summary>
        private static readonly string Cs = Environment.GetEnvironmentVariable("LANSALOR_DB")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=LansaLor;User ID=sa;Password=x";
        /// <summary>
        /// These are the seeded customer number and its merchant id, shared by the tests below.
        /// </summary>
        private const string Customer = "C4001", Merchant = "440101";
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own connection
        /// factory and ACH handler.
        /// </summary>
        private readonly IQualelixConnectionFactory _db = new QualelixConnectionFactory(Cs);
        private readonly ACHTransactionHandler _ach = new ACHTransactionHandler(Cs);

        private static object Sql(string text, params object[] args) => PaymentJobTests.Sql(text, args);

        /// <summary>
        /// Deposit gets its summary through this subclass's constructor, which supplies the item
        /// count and amount the deposit is saved with.
        /// </summary>
        private class SlipDeposit : Deposit
        {
            public SlipDeposit(int items, decimal amount) => DespositSummary = new DepositSummary { Items = items, Amount = amount };
        }

        [Fact]
        public void AchGridPagesFiltersAndOrders_AndTransactionsReadInDetail()
        {
            // Page 2 at two rows a page, ordered by amount descending, is rows three and four of
            // the merchant's four OFFICE rows, which are 4401 then 4404.
            var filters = new AchTransactionFilters { MerchantId = Merchant, HoldDate = new DateTime(2099, 1, 1), ApplyPaging = true, PageNum = 2, PageRows = 2,
                WhereClause = "UserCode = 'OFFICE'", OrderByClause = "Amount DESC" };
            var page = _ach.GetAchTransactions(filters);
            Assert.Equal(new[] { 4401, 4404 }, page.Select(t => t.AchId));
            Assert.Equal(new[] { "Visa", "EFT" }, page.Select(t => t.PaymentMethodCode));
            // TotalRows and TotalAmount are written back into the filter object and cover the
            // whole filtered set, not just the two-row page: 4 rows totalling 650.
            Assert.Equal(4, filters.TotalRows);
            Assert.Equal(650m, filters.TotalAmount);
            // With no merchant id and no paging, the READY status filter with IncludeInactive set
            // returns three OFFICE rows.
            var ready = _ach.GetAchTransactions(new AchTransactionFilters { TransactionStatus = "READY", HoldDate = new DateTime(2099, 1, 1),
                IncludeInactive = true, WhereClause = "UserCode = 'OFFICE'" });
            Assert.Equal(new[] { 4401, 4404, 4405 }, ready.Select(t => t.AchId));

            // A transaction can be read either by its numeric id or by its trace number string.
            Assert.Equal("trn_office_2", _ach.GetTransaction(4402).TraceNumber);
            Assert.Equal(4403, _ach.GetTransaction("trn_office_3").AchId);
            // The detail joins the bank code and invoice number with a masked account number that
            // shows only its last four digits.
            var detail = _ach.GetTransactionDetail(4402);
            Assert.Equal(("EASTBK", 440002, "****6789"), (detail.Code, detail.InvoiceNumber, detail.LastFourDigits));
            Assert.Equal(300m, _ach.GetAchInvoices(4403).Single().InvoiceAmount);
        }

        [Fact]
        public void AchTransactionEditsAreWritten()
        {
            var detail = _ach.GetTransactionDetail(4406);
            detail.AchDescription = "Paid by bank";
            // UpdateBankDetails is given the detail read above, and the read-back shows that it
            // clears the credit-card flag and stores the description upper-cased.
            _ach.UpdateBankDetails(detail, 4001);
            _ach.UpdateToken(4406, "mth_office_new");
            // Passing true is stored as the flag string "Y".
            _ach.SetInactiveFieldOnTransaction(4406, true);
            var edited = _ach.GetTransaction(4406);
            Assert.Equal((false, "mth_office_new", "Y", "PAID BY BANK"), (edited.IsCreditCard, edited.AchToken, edited.Inactive, edited.Description));

            edited.JobNumber = "J-77";
            edited.InvoiceAmount = 95m;
            edited.PaymentMethodCode = "EFT";
            // UpdateTransaction writes the whole object back, so the new job number, amount and
            // method are saved together with the fields read earlier.
            _ach.UpdateTransaction(edited);
            Assert.Equal(("J-77", 95m), (_ach.GetTransaction(4406).JobNumber, _ach.GetTransaction(4406).InvoiceAmount));

            // AddAchInvoice returns the new link's id, which UpdateAchInvoice then points at
            // another invoice and amount, so 4406 keeps exactly one link until it is deleted.
            int achInvoice = _ach.AddAchInvoice(4406, 440001, 40m);
            _ach.UpdateAchInvoice(achInvoice, 4406, 440003, 45m, 1);
            Assert.Equal((440003, 45m), _ach.GetAchInvoices(4406).Select(i => (i.InvoiceNumber, i.InvoiceAmount)).Single());
            _ach.DeleteAchInvoice(achInvoice);
            Assert.Empty(_ach.GetAchInvoices(4406));

            // A copy of 4406 marked unsubmitted is added as a new row, and the handler gives that
            // row status READY and no submitted date.
            var queued = _ach.GetTransaction(4406);
            (queued.Submitted, queued.SubmittedDate, queued.UserCode) = ("N", null, "OFFICE-Q");
            int queuedId = _ach.AddTransaction(queued);
            Assert.Equal(("READY", (DateTime?)null), (_ach.GetTransaction(queuedId).TransStatus, _ach.GetTransaction(queuedId).SubmittedDate));

            // Voiding sets both the status and the Voided flag.
            _ach.VoidTransaction(4406, "ADMIN");
            Assert.Equal(("VOIDED", "Y"), (_ach.GetTransaction(4406).TransStatus, _ach.GetTransaction(4406).Voided));
        }

        [Fact]
        public void MetadataBranchesAndGeneralLedgerLookupsList()
        {
            var meta = new ACHMetadataHandler(_db);
            // Response codes are listed per processor type: for ACH, exactly these three in this
            // order, while another type has its own codes such as RF.
            Assert.Equal(new[] { "A01", "R01", "U02" }, meta.GetResponseCodes(ProcessorType.Ach).Select(c => c.Code));
            Assert.Contains(meta.GetResponseCodes(ProcessorType.IntegraPay), c => c.Code == "RF");
            // The default bank list leaves out OPS, which appears only when GetBankList is passed
            // true; a bank added through AddBankToList shows in the default list under its
            // returned id.
            Assert.DoesNotContain(meta.GetBankList(), b => b.Code == "OPS");
            int bankId = meta.AddBankToList(new Bank { Code = "NEWBK", Description = "New Bank", RoutingNumber = "031000053", CustomerBank = "Y" });
            Assert.Equal("NEWBK", meta.GetBankList().Single(b => b.BankId == bankId).Code);
            Assert.Contains(meta.GetBankList(true), b => b.Code == "OPS");
            Assert.Contains(meta.GetPaymentMethods(), m => m.PaymentMethodCode == "EFT");

            var gl = new AccountHandler(_db);
            Assert.Equal("Refunds", gl.GetGLAccounts().Single(a => a.Code == "4900").Description);
            Assert.Contains(gl.GetCategoryCodes(), c => c.Code == "MON");

            var branches = new BranchHandler(_db);
            // GetBranches puts an <ANY> entry first, ahead of real branches such as EAST.
            Assert.Equal("<ANY>", branches.GetBranches()[0].Code);
            Assert.Contains(branches.GetBranches(), b => b.Code == "EAST");
            // The merchant id maps to exactly one branch, and the customer's own branch (EAST)
            // differs from the default branch (MAIN).
            Assert.Equal("EAST", branches.GetBranchInfoByMerchantId(Merchant).Single().Code);
            Assert.Equal(("EAST", "MAIN"), (branches.GetCustomerBranch(Customer).Code, branches.GetDefaultBranch().Code));
        }

        [Fact]
        public void CustomersInvoicesAndBillingAddressesRead_AndPrintCycleSaves()
        {
            var customers = new CustomerHandler(_db);
            var info = customers.GetCustomerInfo(Customer);
            // The customer row carries Ge1Description and PrintCycleInvoices, the latter as a
            // "Y"/"N" flag.
            Assert.Equal(("Eastgate Storage Pty Ltd", "Parramatta", "Y"), (info.BusinessName, info.Ge1Description, info.PrintCycleInvoices));
            // The customer's invoices come back in ascending number, while
            // GetInvoicesForTransaction returns only those linked to one ACH transaction.
            Assert.Equal(new[] { 440001, 440002, 440003 }, customers.GetCustomerInvoices(Customer).Select(i => i.InvoiceNumber));
            Assert.Equal((440002, 200m), customers.GetInvoicesForTransaction(4402).Select(i => (i.InvoiceNumber, i.InvoiceAmount)).Single());
            Assert.Equal("4 Gate St", customers.GetBillingAddresses(Customer).Single().Address1);
            // Passing false stores "N", which changes the seeded flag for the rest of the run.
            customers.UpdateCustomerPrintCycleInvoice(Customer, false);
            Assert.Equal("N", customers.GetCustomerInfo(Customer).PrintCycleInvoices);
            // A save that fails reaches the caller, not only the error mail.
            var unreachable = new QualelixConnectionFactory(new SqlConnectionStringBuilder(Cs) { DataSource = "127.0.0.1,1", ConnectTimeout = 2 }.ConnectionString);
            Assert.ThrowsAny<Exception>(() => new CustomerHandler(unreachable).UpdateCustomerPrintCycleInvoice(Customer, true));
        }

        [Fact]
        public void DepositsAreAddedUpdatedRegisteredAndDeleted()
        {
            // DepositHandler takes the connection string itself rather than the connection
            // factory.
            var deposits = new DepositHandler(Cs);
            var deposit = new SlipDeposit(3, 420m) { Description = "Office deposit", BankAccount = "EASTBK", DepositDate = DateTime.Today };
            // Add returns the new Deposit_Id, which the raw SQL checks below use.
            int id = deposits.Add(deposit);
            deposit.Reconciled = true;
            // Update and RegisterAdd are called with the same object that Add saved.
            deposits.Update(deposit);
            deposits.RegisterAdd(deposit);
            // Reconciled set to true is stored as "Y".
            Assert.Equal("Y", Sql("SELECT Reconciled FROM GL_Deposit WHERE Deposit_Id = @p0", id));
            // RegisterAdd writes register rows linked through the deposit's Register_Number, and
            // their Debit plus Credit totals 840, twice the deposit's 420.
            Assert.Equal(840m, Sql("SELECT SUM(r.Debit + r.Credit) FROM GL_Register r JOIN GL_Deposit d ON d.Register_Number = r.Register_Number "
                + "WHERE d.Deposit_Id = @p0 AND r.Description = 'Office deposit'", id));
            deposits.Delete(deposit);
            // A count of zero shows that Delete removed the GL_Deposit row.
            Assert.Equal(0, Sql("SELECT COUNT(*) FROM GL_Deposit WHERE Deposit_Id = @p0", id));
        }

        [Fact]
        public void CreditMemosList_AndRefundsAreRecordedWithinTheTransactionAmount()
        {
            var refunds = new RefundsHandler(Cs);
            // The customer's credit memos come back in this order of balances, 50 then 25, and one
            // memo can be read by customer and memo number.
            Assert.Equal(new[] { 50m, 25m }, refunds.GetCustCreditMemos(Customer).Select(c => c.Balance));
            Assert.Equal("Billing correction", refunds.GetCustustomerCreditMemo(Customer, 440102).Description);

            // RefundTransaction returns an empty string when it records the refund and a message
            // otherwise. Transaction 4403 is worth 300 (its invoice amount in the first test), so
            // a 120 refund fits, but a further 200 would bring refunds to 320 and is refused.
            Assert.Equal("", _ach.RefundTransaction(4403, 120m, "R1", "REFUNDED", "trn_office_refund", "Refunded", "REFUND"));
            Assert.NotEqual("", _ach.RefundTransaction(4403, 200m, "R2", "REFUNDED", "trn_office_refund2", "Refunded", "REFUND"));
            // The accepted refund is saved as its own credit transaction under the given trace
            // number, with the refunded amount as its InvoiceAmount.
            var refund = _ach.GetTransaction("trn_office_refund");
            Assert.Equal(("Y", 120m, "REFUNDED"), (refund.IsCredit, refund.InvoiceAmount, refund.TransStatus));
        }

        [Fact]
        public void DisputesAndDocumentsAreCachedFromTheGateway()
        {
            // The merchant record selects the gateway processor; the card is then tokenized and
            // charged 300 there so that a dispute can be raised against a real gateway transaction
            // id.
            var forte = MerchantHandler.CreateProcessor(new MerchantHandler(Cs).Fetch(Merchant));
            var card = new CreditCardInfo { CustomerNumber = Customer, AccountName = "Eve East", CardType = "VISA", ExpirationMonth = "12", ExpirationYear = "2030" };
            card.Encrypt("4111111111111111");
            Assert.True(forte.TokenizeAccount(card).IsSuccess);
            var charged = forte.ProcessTransaction(new ProcessorTransaction { Action = "sale", AuthorizationAmount = 300m, PaymentInfo = card,
                ReferenceId = Guid.NewGuid().ToString("N").Substring(0, 12), BillingAddrInfo = new BillingAddress { FirstName = "Eve", LastName = "East" } });
            // This copy of 4403 carries the gateway's transaction id, and the next assertion shows
            // that AddTransaction also copies 4403's invoice link.
            var copy = _ach.GetTransaction(4403);
            copy.TransactionReference = charged.TransactionId;
            copy.UserCode = "OFFICE-DSP";
            copy.PaymentMethodCode = "Visa";
            int achId = _ach.AddTransaction(copy);
            Assert.Equal(440003, _ach.GetAchInvoices(achId).Single().InvoiceNumber);
            // The gateway's test endpoint raises a dispute on the charge and expects the id with a
            // trn_ prefix, which the id returned by ProcessTransaction lacks.
            using (var web = new WebClient())
                web.UploadString("http://127.0.0.1:8601/_standin/dispute", JsonConvert.SerializeObject(new { transaction_id = "trn_" + charged.TransactionId, reason = "Not received" }));

            // DisputeHandler is disposable and records the given user code on the documents it
            // adds.
            using (var disputes = new DisputeHandler(Cs, "OFFICE"))
            {
                // UpdateCache pulls the merchant's disputes into the database, and the dispute
                // then matches the new ACH row through the transaction reference set above.
                disputes.UpdateCache(Merchant);
                var dispute = disputes.GetCustomerDisputes(Customer).Single();
                Assert.Equal((achId, DisputeStatus.DocumentsNeeded, 300m), (dispute.AchId, dispute.Status, dispute.Amount));
                Thread.Sleep(1100);
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
                File.WriteAllText(file, "signed delivery receipt\n");
                // Adding a document moves the dispute from DocumentsNeeded to Reviewing, and the
                // change shows in the details, the per-transaction list and the per-merchant list
                // alike.
                disputes.DocumentAdd(dispute, "Delivery receipt", file);
                File.Delete(file);
                Assert.Equal(("Delivery receipt", "OFFICE"), disputes.GetDocuments(dispute.DisputeToken).Select(d => (d.Description, d.UserCode)).Single());
                Assert.Equal(DisputeStatus.Reviewing, disputes.GetDetails(dispute).Status);
                Assert.Equal(DisputeStatus.Reviewing, disputes.GetTransactionDisputes(achId).Single().Status);
                Assert.Single(disputes.GetDisputes(Merchant, DisputeStatus.Reviewing), d => d.AchId == achId);
            }
        }

        [Fact]
        public void ReconciliationRunsAndSettingsAreKept()
        {
            var recon = new PaymentProcessing.Data.PaymentCompanies.DataService(_db);
            // Before this test records a run, the next window for 77 starts at the seeded start
            // time.
            Assert.Equal(new DateTime(2018, 1, 1), recon.GetNextReconciliationData(77).TransactionStartTime);
            var end = new DateTime(2031, 1, 1);
            // CreateReconRecord opens a run and returns its id. While that run is unfinished,
            // GetNextReconciliationData returns the same run with its original start, even after
            // UpdateReconStartTime has stored end.
            int id = recon.CreateReconRecord(77, new DateTime(2030, 12, 1), new DateTime(2030, 12, 31), DateTime.Now);
            recon.UpdateReconStartTime(id, end, DateTime.Now);
            Assert.Equal((id, new DateTime(2030, 12, 1)), (recon.GetNextReconciliationData(77).ReconciliationId, recon.GetNextReconciliationData(77).TransactionStartTime));
            // Once the run is marked successful, the next window starts at end, the time given to
            // UpdateReconStartTime, and GetLastReconTime reports that same time.
            recon.UpdateReconStatus(id, DateTime.Now, true, "Reconciled");
            Assert.Equal(end, recon.GetNextReconciliationData(77).TransactionStartTime);
            Assert.Equal(end, recon.GetLastReconTime());

            var auto = new AutoProcessesDataService(Cs);
            // The auto-process service saves a successful run for type 78 ending one day after
            // end, yet the next window it reports starts 13 days before end, not at the saved end.
            auto.SaveReconciliationResult((ProcessorType)78, end, end.AddDays(1), DateTime.Now, DateTime.Now, true, "Reconciled");
            Assert.Equal(end.AddDays(-13), auto.GetNextReconciliationData((ProcessorType)78).TransactionStartTime);

            var general = new GeneralDataService(Cs);
            // The seeded settings have automatic submission off, ADMIN as last modifier and the
            // new payment processing switched off, and the accounting period containing today is
            // open.
            var settings = general.GetApplicationSettings();
            Assert.Equal((false, "ADMIN"), (settings.AutomateSubmitTransactions, settings.LastModifiedUserCode));
            Assert.False(general.UseNewPaymentProcessing());
            Assert.True(general.IsAccountingPeriodOpen(DateTime.Today, 1));
        }
    }
}
