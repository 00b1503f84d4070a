using System;
using System.Data;
using MelneRex.Data;

namespace PaymentProcessing.Data.PaymentCompanies
{
    /// <summary>
    /// Reconciliation Data from DataReader
    /// </summary>
    public class ReconciliationData
    {
        /// <summary>
        /// Transaction ReconcileId
        /// </summary>
        public int ReconciliationId { get; set; }

        /// <summary>
        /// PaymentCompanyId
        /// </summary>
        public int PaymentCompanyId { get; set; }

        /// <summary>
        /// Transaction StartTime
        /// </summary>
        public DateTime TransactionStartTime { get; set; }

        /// <summary>
        /// Transaction EndTime
        /// </summary>
        public DateTime TransactionEndTime { get; set; }

        /// <summary>
        /// Transaction Status
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// Gets the reconciliation data from data reader
        /// </summary>
        /// <param name="reader">Data reader instance.</param>
        /// <returns>Returns the next <see cref="ReconciliationData"/> model object.</returns>
        public static ReconciliationData GetNextReconciliationData(IDataReader reader, int paymentCompanyId)
        {
            // Only the first row is used.
            if (reader.Read())
            {
                var rd = new ReconciliationData
                {
                    ReconciliationId = reader.ReadInt("ReconcileId") ?? 0,
                    PaymentCompanyId = reader.ReadInt("PaymentCompanyId") ?? 0,
                    TransactionStartTime = reader.ReadDate("TransactionStartTime") ?? default(DateTime),
                    TransactionEndTime = reader.ReadDate("TransactionEndTime") ?? default(DateTime),
                    Status = reader.ReadBool("Status") ?? false
                };
                // After a successful run, the next window starts where the last one ended. After a
                // failed run, the old start is kept, so the failed span is covered again.
                if (rd.Status) // Continue Reconciliation from last transaction
                {
                    rd.TransactionStartTime = rd.TransactionEndTime;
                }

                // The end always moves to the current local time. A run from 08:00 to 09:00
                // followed at 10:00 gives 09:00–10:00 if it succeeded and 08:00–10:00 if it
                // failed.
                rd.TransactionEndTime = DateTime.Now;
                
                return rd;
            }
            else
            {
                // With no earlier record, the id is 0 and the company id comes from the argument.
                // The window runs from a fixed start date up to now.
                var rd = new ReconciliationData
                {
                    ReconciliationId = 0,
                    PaymentCompanyId = paymentCompanyId,
                    TransactionStartTime = new DateTime(2018,1,1),
                    TransactionEndTime = DateTime.Now,
                    Status = false
                };
                 return rd;
            }
        }
    }
}
