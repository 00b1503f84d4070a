using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// Card block of a payment method or transaction. Property names are the wire names, and an
    /// unset member is left out, so a body that sets only suppress_account_updater sends only that.
    /// </summary>
    [DataContract]
    public class Card
    {
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string card_type { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string name_on_card { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string account_number { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string masked_account_number { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string expire_month { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string expire_year { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string card_verification_value { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string customer_accounting_code { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string one_time_token { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public bool? procurement_card { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public bool? suppress_account_updater { get; set; }
        /// <summary>
        /// Account updater result code, description and date (the date is a string, parsed by the
        /// caller).
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string au_code { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string au_description { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string au_updated_date { get; set; }
    }
}
