/*
 * Data contract for the response block attached to transactions, payment methods and token
 * updates, holding codes, descriptions, authorization, preauth, AVS and CVV results and the raw
 * response, all as strings.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class Response
    {
        [DataMember]
        public string response_desc { get; set; }
        [DataMember]
        public string environment { get; set; }
        [DataMember]
        public string authorization_code { get; set; }
        [DataMember]
        public string preauth_result { get; set; }
        [DataMember]
        public string preauth_desc { get; set; }
        [DataMember]
        public string preauth_neg_report { get; set; }
        [DataMember]
        public string response_type { get; set; }
        [DataMember]
        public string response_code { get; set; }
        [DataMember]
        public string avs_result { get; set; }
        [DataMember]
        public string cvv_result { get; set; }
        /// <summary>
        /// Every member uses plain DataMember, so unset values are written as null rather than left
        /// out.
        /// </summary>
        [DataMember]
        public string raw_response { get; set; }
    }
}
