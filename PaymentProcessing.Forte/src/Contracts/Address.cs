/*
 * Binds each property to its JSON key through the DataMember Name, so the wire keys stay
 * snake_case whatever the C# property is called. Every member is a reference type with
 * EmitDefaultValue false, so only null counts as unset: an empty string is still sent, as the key
 * with a blank value.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// Customer address (also the billing address of a transaction). Unset members are left out.
    /// </summary>
    [DataContract]
    public class Address
    {
        /// <summary>
        /// IsRequired false lets a body without these keys still deserialize, leaving the
        /// properties null.
        /// </summary>
        [DataMember(Name = "address_token", EmitDefaultValue = false, IsRequired = false)]
        public string address_token { get; set; }
        [DataMember(Name = "customer_token", EmitDefaultValue = false, IsRequired = false)]
        public string customer_token { get; set; }
        [DataMember(Name = "first_name", EmitDefaultValue = false, IsRequired = false)]
        public string first_name { get; set; }
        [DataMember(Name = "last_name", EmitDefaultValue = false, IsRequired = false)]
        public string last_name { get; set; }
        [DataMember(Name = "company_name", EmitDefaultValue = false, IsRequired = false)]
        public string company_name { get; set; }
        [DataMember(Name = "phone", EmitDefaultValue = false, IsRequired = false)]
        public string phone { get; set; }
        [DataMember(Name = "email", EmitDefaultValue = false, IsRequired = false)]
        public string email { get; set; }
        /// <summary>
        /// default_billing, default_shipping, both or none.
        /// </summary>
        [DataMember(Name = "address_type", EmitDefaultValue = false, IsRequired = false)]
        public string address_type { get; set; }
        /// <summary>
        /// A null instance drops the whole block, but a non-null one is sent even when none of its
        /// members are set.
        /// </summary>
        [DataMember(Name = "physical_address", EmitDefaultValue = false, IsRequired = false)]
        public PhysicalAddress physical_address { get; set; }
        /// <summary>
        /// The Name keeps the wire key lowercase, although the property is named Response.
        /// </summary>
        [DataMember(Name = "response", EmitDefaultValue = false, IsRequired = false)]
        public Response Response { get; set; }
    }
}
