/*
 * Carries a billing party's name, postal address, contact details and customer identifiers as
 * plain settable strings for the IBillingAddress contract, with no validation or defaults, so each
 * starts null.
 */
namespace PaymentProcessing.Models.Payments
{
    public class BillingAddress : PaymentProcessing.Processors.IBillingAddress
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CompanyName { get; set; }

        public string StreetLine1 { get; set; }

        public string StreetLine2 { get; set; }

        public string Locality { get; set; }

        public string Region { get; set; }

        public string PostalCode { get; set; }

        public string CountryCode { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string CustomerNumber { get; set; }

        public string CustomerToken { get; set; }
    }
}
