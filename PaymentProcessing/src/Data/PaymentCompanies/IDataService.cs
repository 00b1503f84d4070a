/*
 * Declares a payment company's reconciliation record operations: getting the next reconciliation
 * data, creating a record, and updating its start time and then its final status.
 */
using System;
using System.Data.SqlClient;

namespace PaymentProcessing.Data.PaymentCompanies
{
    public interface IDataService
    {
        ReconciliationData GetNextReconciliationData(int paymentCompanyId);

        void UpdateReconStartTime(int id, DateTime? endTime, DateTime startTime);

        void UpdateReconStatus(int id, DateTime endTime, bool status, string reason);

        int CreateReconRecord(int paymentCompanyId, DateTime startTime, DateTime endTime, DateTime reconStartTime);
    }
}
