/*
 * Arguments for taking a row lock: the code and user to lock for. The table name, description,
 * table-or-procedure and application id default to shared constants.
 */
using PaymentProcessing.Utility;

namespace PaymentProcessing.Models.Miscellaneous
{
    public class LockTableParameters
    {
        public int LockTableId { get; set; }

        public string Code { get; set; } = "";

        public string UserCode { get; set; } = "";

        public string TableName { get; set; } = PaymentProcessingConstants.LockTableTableName;
        
        public string Form { get; set; } = "";

        public string Description { get; set; } = PaymentProcessingConstants.LockTableDescription;

        public string TableOrProcedure { get; set; } = PaymentProcessingConstants.LockTableTableOrProc;

        public int ApplicationId { get; set; } = PaymentProcessingConstants.LockTableApplicationId;

        /// <summary>
        /// A lock counts as acquired only when LockTableId has been set to a positive id; the
        /// default of 0 means no lock is held.
        /// </summary>
        public bool LockAcquired() { return LockTableId > 0; }
    }
}
