/*
 * Shared values for payment processing: record-id and sentinel numbers, a masking string, a date
 * named NullDate, file and log prefixes, and the identifiers used for lock-table entries.
 */
using System;

namespace PaymentProcessing.Utility
{
    internal class PaymentProcessingConstants
    {
        public const int OneRecordId = 1;
        public const int NegativeOne = -1;
        public const string FourAsterisks = "****";
        /// <summary>
        /// This is a static field rather than a const because C# allows no DateTime constants.
        /// </summary>
        public static DateTime NullDate = new DateTime(1899, 12, 30);

        public const string RoutingNumberFileNamePrefix = "RoutingNumbers";
        public const string LogMessagePrefix = "QualelixPaymentProcessing: ";

        #region LockTable consistency
        public const string LockTableTableName = "AR ACH";
        public const string LockTableDescription = "Qualelix Payment Processing";
        public const string LockTableTableOrProc = "T";
        public const int LockTableApplicationId = 5;
        #endregion
    }
}
