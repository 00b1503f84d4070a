/*
 * Data contract for a postal address split into six optional string parts, each written under the
 * same snake_case name as its property and dropped when null.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class PhysicalAddress
    {
        [DataMember(Name = "street_line1", EmitDefaultValue = false, IsRequired = false)]
        public string street_line1 { get; set; }
        /// <summary>
        /// A second street line that may stay null and is then not sent, so single-line addresses
        /// need only street_line1.
        /// </summary>
        [DataMember(Name = "street_line2", EmitDefaultValue = false, IsRequired = false)]
        public string street_line2 { get; set; }
        [DataMember(Name = "locality", EmitDefaultValue = false, IsRequired = false)]
        public string locality { get; set; }
        [DataMember(Name = "region", EmitDefaultValue = false, IsRequired = false)]
        public string region { get; set; }
        [DataMember(Name = "postal_code", EmitDefaultValue = false, IsRequired = false)]
        public string postal_code { get; set; }
        /// <summary>
        /// Country is a free string; this contract applies no code list or length rule to it.
        /// </summary>
        [DataMember(Name = "country", EmitDefaultValue = false, IsRequired = false)]
        public string country { get; set; }
    }
}
