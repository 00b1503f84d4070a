/*
 * Optional filters nested in SearchCriteria as resource_specific: paired start and end bounds for
 * due, last updated, received and au updated dates, plus a paymethod type.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class ResourceSpecific
    {
        /// <summary>
        /// Without a Name, each member keeps its property name on the wire, and with
        /// EmitDefaultValue false any bound left null is dropped, so only filters the caller sets
        /// are sent.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string start_due_date { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string end_due_date { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string start_last_updated_date { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string end_last_updated_date { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string start_received_date { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string end_received_date { get; set; }
        /// <summary>
        /// The bounds are plain strings, so their date format is whatever the caller supplies.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string start_au_updated_date { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string end_au_updated_date { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string paymethod_type { get; set; }
    }
}
