/*
 * Holds the outcome of one processor transaction or settled-transaction lookup. It records ids,
 * response type and code, date, action, message, amount, payment method, authorization code,
 * success, any exception and settlement fields. String members start as empty strings, and
 * ToString joins the main ones into one log line.
 */
using System;
using System.Text;

namespace PaymentProcessing.Processors
{
    public class TransactionResult : IProcessingResult
    {
        #region IPaymentProcessingResult Members
        public string ResultId { get; set; } = string.Empty;
        public string TransactionId { get; set; } = "";
        public string ReferenceId { get; set; } = "";
        public string ResponseType { get; set; } = "";
        public string ResponseCode { get; set; } = "";
        public string ResultDate { get; set; } = "";
        public string Action { get; set; } = "";
        public string Message { get; set; } = "";
        public string SubStatusCode { get; set; } = "";

        public PaymentType Method { get; set; }
        public decimal Amount { get; set; }

        public bool IsSuccess { get; set; }
        public Exception Exception { get; set; }

        #endregion

        #region ISEFTTransactionProcessingResult Members
        public bool ImmediateSettlement { get; set; }

        // Used in SEFT full service .v6 with void transactions that need to wait until settlement day to be processed
        public DateTime? SettlementDate { get; set; }
        public string ResultObjectJson { get; set; }
        public bool Inappropriate { get; set; }

        #endregion

        public string AuthCode { get; set; } = "";
        /// <summary>
        /// Fields are written in a fixed order, each as Label:value followed by a comma and a
        /// space, ending with AuthCode and a period. Method prints its enum member name, and Amount
        /// uses the current culture's number format. SubStatusCode, Action, Exception and the
        /// settlement fields are left out.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("ReferenceId:" + ReferenceId + ", ");
            sb.Append("Method:" + Method.ToString() + ", ");
            sb.Append("ResultId:" + ResultId + ", ");
            sb.Append("TransactionId:" + TransactionId + ", ");
            sb.Append("ResponseType:" + ResponseType + ", ");
            sb.Append("ResponseCode:" + ResponseCode + ", ");
            sb.Append("Amount:" + Amount.ToString() + ", ");
            sb.Append("ResultDate:" + ResultDate + ", ");
            sb.Append("Success:" + IsSuccess.ToString() + " (N/A for settlements), ");
            sb.Append("Message:" + Message + ", ");
            sb.Append("AuthCode:" + AuthCode + ". ");

            return sb.ToString();
        }
    }
}
