/*
 * Reads and writes reconciliation timing records for payment companies through stored procedures,
 * each on a query created from the injected connection factory and disposed after one call.
 * GetNextReconciliationData returns the next window to reconcile, and ReconciliationData turns the
 * first returned row, or no row, into a record whose end time is the current time. The other
 * methods create a reconciliation record and return its id, set its start time or final status,
 * and read the last reconciliation time through an output parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MelneRex;
using MelneRex.Data;
using MelneRex.DalroNia;

namespace PaymentProcessing.Data.PaymentCompanies
{
    /// <summary>
    /// Payment company service methods.
    /// </summary>
    public class DataService : IDataService
    {
        IQualelixConnectionFactory _db;

        /// <summary>
        /// Initializes the <see cref="DataService"/> class.
        /// </summary>
        public DataService(IQualelixConnectionFactory db)
        {
            _db = db;
        }


        #region Reconciliation Methods


        /// <summary>
        ///     Get Next ReconcileTiming Data for specified PaymentCompany
        /// </summary>
        public ReconciliationData GetNextReconciliationData(int paymentCompanyId)
        {
            // Only the first row is used. If its Status is true, the new window starts at the
            // stored end time, otherwise at the stored start time. With no row, a record for
            // paymentCompanyId is built with id 0 and a fixed start date.
            using (var query = _db.CreateQuery("SEFT_NextReconciliationTimings", CommandType.StoredProcedure))
            {
                query.AddParameter("@paymentCompanyId", paymentCompanyId, DbType.Int32, ParameterDirection.Input);
                // The reader is disposed once ReconciliationData has read its single row.
                using (var reader = query.ExecuteReader())
                    return ReconciliationData.GetNextReconciliationData(reader, paymentCompanyId);
            }
        }

        /// <summary>
        ///     Update Reconciliation Start Time
        /// </summary>
        public void UpdateReconStartTime(int id, DateTime? endTime, DateTime startTime)
        {
            using (var query = _db.CreateQuery("SEFT_UpdateReconStartTime", CommandType.StoredProcedure))
            {
                query.AddParameter("@reconcileId", id, DbType.Int32, ParameterDirection.Input);
                // With no end time, the @transEndTime parameter is left out entirely rather than
                // sent as null.
                if (endTime.HasValue)
                    query.AddParameter("@transEndTime", endTime.Value, DbType.DateTime, ParameterDirection.Input);
                query.AddParameter("@reconStartTime", startTime, DbType.DateTime, ParameterDirection.Input);
                query.ExecuteVoid();
            }
        }

        /// <summary>
        ///     Update Reconciliation Status
        /// </summary>
        public void UpdateReconStatus(int id, DateTime endTime, bool status, string reason)
        {
            using (var query = _db.CreateQuery("SEFT_UpdateReconStatus", CommandType.StoredProcedure))
            {
                query.AddParameter("@reconcileId", id, DbType.Int32, ParameterDirection.Input);
                query.AddParameter("@reconEndTime", endTime, DbType.DateTime, ParameterDirection.Input);
                query.AddParameter("@status", status, DbType.Boolean, ParameterDirection.Input);
                query.AddParameter("@reason", reason, DbType.String, ParameterDirection.Input);
                query.ExecuteVoid();
            }
        }

        /// <summary>
        ///     Create Reconciliation Record
        /// </summary>
        /// <returns>ID of new reconciliation record.</returns>
        public int CreateReconRecord(int paymentCompanyId, DateTime startTime, DateTime endTime, DateTime reconStartTime)
        {
            using (var query = _db.CreateQuery("SEFT_CreateReconRecord", CommandType.StoredProcedure))
            {
                query.AddParameter("@paymentCompanyId", paymentCompanyId, DbType.Int32, ParameterDirection.Input);
                query.AddParameter("@transStartTime", startTime, DbType.DateTime, ParameterDirection.Input);
                query.AddParameter("@transEndTime", endTime, DbType.DateTime, ParameterDirection.Input);
                query.AddParameter("@reconStartTime", reconStartTime, DbType.DateTime, ParameterDirection.Input);
                // This parameter is declared as an output, and its value is read only after
                // ExecuteVoid returns, since output values are filled in when the procedure
                // finishes.
                var outputParam = query.AddParameter("@reconcileId", 0, DbType.Int32,
                    ParameterDirection.Output);
                query.ExecuteVoid();

                return Convert.ToInt32(outputParam.Value);
            }
        }

        /// <summary>
        ///     Get Last ReconcileTiming EndTime
        /// </summary>
        public DateTime? GetLastReconTime()
        {
            using (var query = _db.CreateQuery("SEFT_GetLastReconciliationTime",
                CommandType.StoredProcedure))
            {
                // No initial value is given, so after the call Value holds either the procedure's
                // time or DBNull.
                var outputParam = query.AddParameter("@lastReconciliationTime", null, DbType.DateTime,
                    ParameterDirection.Output);
                query.ExecuteVoid();

                // A DBNull output is returned as null, and any other value is converted to a
                // DateTime.
                if (outputParam.Value != DBNull.Value)
                    return Convert.ToDateTime(outputParam.Value);

                return null;
            }
        }

        #endregion

    } // end class
} // end namespace
