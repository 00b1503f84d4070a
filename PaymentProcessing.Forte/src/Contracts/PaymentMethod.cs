/*
 * Data contract for a stored payment method that ties a location, customer token and paymethod
 * token to card and echeck details, plus the Response returned with it; property names match the
 * JSON keys.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class PaymentMethod
    {
        [DataMember]
        public string location_id { get; set; }
        [DataMember]
        public string customer_token { get; set; }
        [DataMember]
        public string paymethod_token { get; set; }
        [DataMember]
        public string label { get; set; }
        [DataMember]
        public string customer_id { get; set; }
        [DataMember]
        public string notes { get; set; }
        /// <summary>
        /// Plain DataMember keeps EmitDefaultValue true, so null card or echeck objects are still
        /// written as null.
        /// </summary>
        [DataMember]
        public Card card { get; set; }
        [DataMember]
        public Echeck echeck { get; set; }
        [DataMember]
        public Response response { get; set; }
    }
}
