using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// JSON that Forte Checkout hands to the page's callback and the page posts back.
    /// response_event is success, abort or an error event.
    /// </summary>
    [DataContract]
    public class CheckoutResponse
    {
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string response_event { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string paymethod_token { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string last_4 { get; set; }
        /// <summary>
        /// Card type code (visa, mast...) or echeck.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string method_used { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string expire_month { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string expire_year { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string response_description { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string msg { get; set; }
    }
}
