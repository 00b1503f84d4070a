/*
 * Holds a customer record exchanged with a processor: identity tokens, organization and location
 * ids, default payment-method and address tokens, status, names and a list of billing addresses.
 * All members are plain settable properties, and Addresses is null until a list is assigned.
 */
using System.Collections.Generic;

namespace PaymentProcessing.Processors
{
    public class CustomerInProcessors : ICustomer
    {
        public string CustomerToken { get; set; }

        public string OrganizationId { get; set; }

        public string LocationId { get; set; }

        public string DefaultPaymethodType { get; set; }

        public string DefaultPaymethodToken { get; set; }

        public string DefaultShippingAddressToken { get; set; }

        public string DefaultBillingAddressToken { get; set; }

        public string Status { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CompanyName { get; set; }

        public string DisplayName { get; set; }

        public List<IBillingAddress> Addresses { get; set; }
    }
}
