using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// eCheck (bank account) block of a payment method or transaction. Property names are the wire
    /// names; an unset member is left out.
    /// </summary>
    [DataContract]
    public class Echeck
    {
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string account_holder { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string account_number { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string last_4_account_number { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string routing_number { get; set; }
        /// <summary>
        /// "checking" or "savings".
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string account_type { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string item_description { get; set; }
        /// <summary>
        /// PPD for consumers, CCD for commercial accounts.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string sec_code { get; set; }
    }
}
