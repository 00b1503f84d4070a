/*
 * Supports automated reconciliation and submission. It works out the settlement window for a
 * processor's next reconciliation run, records the outcome of a run, and selects ACH transactions
 * that are ready to submit. Both reconciliation queries use the processor type's integer value as
 * the payment company id, so those two must stay aligned. None of these methods catch exceptions.
 */
namespace PaymentProcessing.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using MelneRex.Data;
    using MelneRex.DalroNia;
    using Data.PaymentCompanies;
    using Data.Processors;
    using Models.Payments;
    using Models.Processors;

    public class AutoProcessesDataService : DataService, IAutoProcessesDataService
    {
        public AutoProcessesDataService(string connectionString) : base(connectionString)
        {
        }

        public AutoProcessesDataService(IQualelixConnectionFactory db) : base(db)
        {
        }

        public AutoProcessesDataService(int companyId, string companyName, string serverName, string databaseName, string documentServerName, string applicationName)
            : base(companyId, companyName, serverName, databaseName, documentServerName, applicationName)
        {
        }

        /// <summary>
        /// Builds the window from the latest timing row. If that run succeeded, the start moves to
        /// its end time. The start is then pulled back 14 days and the end is set to now. For
        /// example, with Status true and an end time 30 days ago, the window starts 44 days ago;
        /// with Status false, the 14 days come off the stored start instead.
        /// </summary>
        public ReconciliationData GetNextReconciliationData(Processors.ProcessorType type)
        {
            using (var query = Db.CreateQuery("SEFT_NextReconciliationTimings", CommandType.StoredProcedure))
            {
                query.AddParameter("@paymentCompanyId", (int)type, DbType.Int32);
                using (var reader = query.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var data = new ReconciliationData
                        {
                            ReconciliationId = reader.ReadInt("ReconcileId") ?? 0,
                            PaymentCompanyId = reader.ReadInt("PaymentCompanyId") ?? 0,
                            TransactionStartTime = reader.ReadDate("TransactionStartTime") ?? DateTime.MinValue,
                            TransactionEndTime = reader.ReadDate("TransactionEndTime") ?? DateTime.MinValue,
                            Status = reader.ReadBool("Status") ?? false
                        };
                        if (data.Status)
                        {
                            data.TransactionStartTime = data.TransactionEndTime;
                        }
                        data.TransactionStartTime = data.TransactionStartTime.AddDays(-14);
                        data.TransactionEndTime = DateTime.Now;
                        return data;
                    }
                    else
                    {
                        // With no timing row, the window runs from a fixed start date to now, with
                        // reconciliation id 0 and the type's value as company id.
                        return new ReconciliationData
                        {
                            ReconciliationId = 0,
                            PaymentCompanyId = (int)type,
                            TransactionStartTime = new DateTime(2018, 01, 01),
                            TransactionEndTime = DateTime.Now,
                            Status = false
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per run with inline, fully parameterised SQL; reason is stored exactly as
        /// given.
        /// </summary>
        public void SaveReconciliationResult(Processors.ProcessorType type, DateTime startSettlementData, DateTime endSettlementData, DateTime processStart, DateTime processEnd,
            bool status, string reason)
        {
            using (var query = Db.CreateQuery(
                    "insert into SEFT_Reconciliation (PaymentCompanyId, TransactionStartTime, TransactionEndTime, Status, ReconcileStartedOn, ReconcileEndedOn, Reason) values (@paymentCompany, @tranStartTime, @tranEndTime, @status, @reconcileStart, @reconcileEnd, @reason)",
                    CommandType.Text))
            {
                query.AddParameter("@paymentCompany", (int)type, DbType.Int32);
                query.AddParameter("@tranStartTime", startSettlementData, DbType.DateTime);
                query.AddParameter("@tranEndTime", endSettlementData, DbType.DateTime);
                query.AddParameter("@status", status, DbType.Boolean);
                query.AddParameter("@reconcileStart", processStart, DbType.DateTime);
                query.AddParameter("@reconcileEnd", processEnd, DbType.DateTime);
                query.AddParameter("@reason", reason, DbType.String);
                query.ExecuteVoid();
            }
        }

        /// <summary>
        /// Null filters return null. A null result from the handler becomes an empty list.
        /// Otherwise only transactions whose TransStatus equals the name of TransactionStatus.Ready
        /// are kept, compared ignoring case under the current culture, after the handler's query
        /// has run.
        /// </summary>
        public IList<AchTransaction> GetTransactionsForSubmission(AchTransactionFilters filters)
        {
            if (filters == null) return null;

            var handler = new ACHTransactionHandler(Db);
            var list = handler.GetAchTransactions(filters);
            if (list == null) return new List<AchTransaction>();
            return list.Where(i => string.Equals(i.TransStatus, TransactionStatus.Ready.ToString(), StringComparison.CurrentCultureIgnoreCase)).ToList();
        }
    }
}
