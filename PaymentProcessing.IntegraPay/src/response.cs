using System;
using System.Runtime.Serialization;

namespace PaymentProcessing.IntegraPay
{
    /// <summary>
    /// The base Response class - 
    /// Contains a set of status fields that will be filled in after 
    /// a response comes back
    /// </summary>
    [DataContract]
    public class response
    {
        /// <summary>
        /// Response ID field
        /// </summary>
        [DataMember]
        public string resultID { get; set; }

        /// <summary>
        /// Response Rejection Type ID field
        /// </summary>
        [DataMember]
        public int resultRejectionTypeID { get; set; }

        /// <summary>
        /// Response Result Description field
        /// </summary>
        [DataMember]
        public string resultDescription { get; set; }

        /// <summary>
        /// Response Bank Receipt ID field
        /// </summary>
        [DataMember]
        public string resultBankReceiptID { get; set; }

        /// <summary>
        /// Response Bank Settlement date
        /// </summary>
        [DataMember]
        public string resultBankSettlementDate { get; set; }

        /// <summary>
        /// Response Processed Amount
        /// </summary>
        [DataMember]
        public string resultProcessedAmount { get; set; }

    }
}
