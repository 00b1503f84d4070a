/*
 * Holds the name, company, postal, contact, customer and token fields of a billing address as
 * plain settable strings for the IBillingAddress contract. Nothing is validated or formatted, so
 * each value is whatever was assigned, and null until set.
 */
namespace PaymentProcessing.Processors
{
    public class BillingAddress : IBillingAddress
    {
        #region Properties

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string StreetLine1 { get; set; }
        public string StreetLine2 { get; set; }
        public string Locality { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string CountryCode { get; set; }
        public string CustomerNumber { get; set; }
        public string CustomerToken { get; set; }
        public string AddressToken { get; set; }
        public string AddressType { get; set; }

        #endregion
    }
}
