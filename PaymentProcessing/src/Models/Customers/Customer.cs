/*
 * Two property bags with overlapping address fields: a customer record keyed by CustomerNumber,
 * and a billing address keyed by BillingAddressId.
 */
namespace PaymentProcessing.Models.Customers
{
    /// <summary>
    /// Holds a customer record.
    /// </summary>
    public class Customer
    {
        public string CustomerNumber { get; set; }
        public string BusinessName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Ge1Description { get; set; }
        public string Ge2Short { get; set; }
        public string Ge3Description { get; set; }
        public int CountryId { get; set; }
        public string Phone1 { get; set; }
        
        /// <summary>
        /// Kept as text rather than bool, so callers convert it themselves.
        /// </summary>
        public string PrintCycleInvoices { get; set; }


    }

    /// <summary>
    /// Carries the same name and address fields as Customer, without customer number, country or
    /// phone.
    /// </summary>
    public class BillingAddress
    {
        public int BillingAddressId { get; set; }
        public string BusinessName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Ge1Description { get; set; }
        public string Ge2Short { get; set; }
        public string Ge3Description { get; set; }
    }
}
