/*
 * Holds one funding or settlement record from a processor, with success, failure and exception
 * details, and renders its key fields as a single log line. String fields default to empty
 * strings, so they read as blank rather than null.
 */
using System;
using System.Text;

namespace PaymentProcessing.Processors
{
    public class FundingResult : IProcessingResult
    {
        // merch
        public string MerchantId { get; set; } = "";
        // fund
        public string FundingId { get; set; } = "";
        public decimal Amount { get; set; }
        public string Status { get; set; } = "";
        public string EffectiveDate { get; set; } = "";
   

        // for settlement
        public string ResponseCode { get; set; } = "";
        public string Message { get; set; } = "";

        // common
        public bool IsSuccess { get; set; }
        public Exception Exception { get; set; }
        public string ResultObjectJson { get; set; }
        public bool Failure { get; set; }
        /// <summary>
        /// Writes MerchantId under the label LocationId. Exception, ResultObjectJson and Failure
        /// are left out, and every field, the last one too, is followed by a comma and a space.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append("LocationId:" + MerchantId + ", ");
            sb.Append("FundingId:" + FundingId + ", ");
            sb.Append("Status:" + Status + ", ");
            sb.Append("EffectiveDate:" + EffectiveDate + ", ");
            sb.Append("Amount:" + Amount.ToString() + ", ");
            sb.Append("ResponseCode:" + ResponseCode + ", ");
            sb.Append("Success:" + IsSuccess.ToString() + " (N/A for settlements), ");
            sb.Append("Message:" + Message + ", ");

            return sb.ToString();

        }
    }
}
