/*
 * Describes a customer for the data contract serializer. Each property is a string, a list or a
 * nested contract, mapped to a snake_case member name. No member is required, so a partial
 * customer reply still deserializes, with the absent members left null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// Customer record (wallet). CustomerNumber is the merchant's own id, sent as customer_id.
    /// Unset members are left out.
    /// </summary>
    [DataContract]
    public class Customer
    {
        [DataMember(Name = "organization_id", EmitDefaultValue = false, IsRequired = false)]
        public string OrganizationId { get; set; }
        [DataMember(Name = "location_id", EmitDefaultValue = false, IsRequired = false)]
        public string LocationId { get; set; }
        [DataMember(Name = "customer_token", EmitDefaultValue = false, IsRequired = false)]
        public string CustomerToken { get; set; }
        [DataMember(Name = "customer_id", EmitDefaultValue = false, IsRequired = false)]
        public string CustomerNumber { get; set; }
        [DataMember(Name = "first_name", EmitDefaultValue = false, IsRequired = false)]
        public string FirstName { get; set; }
        [DataMember(Name = "last_name", EmitDefaultValue = false, IsRequired = false)]
        public string LastName { get; set; }
        [DataMember(Name = "company_name", EmitDefaultValue = false, IsRequired = false)]
        public string CompanyName { get; set; }
        [DataMember(Name = "display_name", EmitDefaultValue = false, IsRequired = false)]
        public string DisplayName { get; set; }
        /// <summary>
        /// active or suspended.
        /// </summary>
        [DataMember(Name = "status", EmitDefaultValue = false, IsRequired = false)]
        public string Status { get; set; }
        /// <summary>
        /// No Name is given here or on the next three members, so the property name itself is the
        /// wire name; renaming one of these properties changes what is sent and read.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string default_paymethod_token { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string default_paymethod_type { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string default_billing_address_token { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string default_shipping_address_token { get; set; }
        /// <summary>
        /// An empty list is not a default value and would still be written, so leave this null when
        /// there are no addresses.
        /// </summary>
        [DataMember(Name = "addresses", EmitDefaultValue = false, IsRequired = false)]
        public List<Address> Addresses { get; set; }
        /// <summary>
        /// Nested Response block; being a reference, it is left out when null.
        /// </summary>
        [DataMember(Name = "response", EmitDefaultValue = false, IsRequired = false)]
        public Response Response { get; set; }
    }
}
