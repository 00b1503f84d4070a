/*
 * Response contract for updating a payment method's customer token: the paymethod, location and
 * customer tokens are dropped when null, while the Response block and Links are always written.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class UpdatePayMethodCustomerTokenResponse
    {
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string paymethod_token { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string location_id { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string customer_token { get; set; }
        [DataMember]
        public Response response { get; set; }
        [DataMember]
        public Links links { get; set; }
    }
}
