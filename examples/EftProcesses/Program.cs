// Example host of PaymentProcessing's background EFT processes: the part of the outside multi-company service that runs
// them for one company database. For each merchant of the database, in order: submission of the queued transactions
// (when the company automates it), settlement, orphans, card updates (when the merchant takes the account updater)
// and customer linking.
// Usage: mono EftProcesses.exe [server [database]]   (default: the QualelixServer and QualelixCompany settings)
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using MelneRex.DalroNia;
using PaymentProcessing.AutoProcesses;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.DataServices;
using PaymentProcessing.Utility;

namespace EftProcesses
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["QualelixServer"];
            var database = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["QualelixCompany"];
            var db = new QualelixConnectionFactory(0, database, server, database, server);
            var settings = new GeneralDataService(db).GetApplicationSettings();

            foreach (var merchantId in MerchantIds(db.ConnectionString))
            {
                var merchant = new MerchantHandler(db.ConnectionString).Fetch(merchantId);
                Console.WriteLine("Merchant " + merchantId + " (" + merchant.ProviderName + ")");
                try
                {
                    Console.WriteLine("  submission: " + (settings.AutomateSubmitTransactions
                        ? Text(new TransactionSubmissionProcessor(db.CompanyId, db.CompanyName, server, database, db.DocumentServerName).SubmitTransactions(merchant))
                        : "not automated"));
                    Console.WriteLine("  settlement: " + Text(new TransactionSettlementProcessor(db).SettleTransactions(merchant)));
                    new OrphanProcessor(db).ProcessOrphans(merchant);
                    if (merchant.CardUpdateService)
                        new CardUpdateProcessor(db).Run(merchant);
                    new CustomerLinkingProcessor(db).Run(merchant);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  " + e);
                }
            }
        }

        private static string Text(ProcessResult result) => result.HasProblems ? result.ToString().Trim() : "done";

        private static IEnumerable<string> MerchantIds(string connectionString)
        {
            var ids = new List<string>();
            using (var cn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("SELECT Merchant_Id FROM dbo.AR_ACH_Direct ORDER BY ACH_Direct_Id", cn))
            {
                cn.Open();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) ids.Add(reader.GetString(0));
            }
            return ids;
        }
    }
}
