/*
 * Shapes a page of settled-transaction search results as a list of rows, each a plain class whose
 * property names match the result fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// Lacking DataContract, this type's public read-write properties are mapped by name, and
    /// settle_amount, being non-nullable, reads as 0 when absent.
    /// </summary>
    public class SearchSettledTransactionResult
    {
        public string reference_id { get; set; }
        public string transaction_id { get; set; }
        public string settle_date { get; set; }
        public string settle_type { get; set; }
        public string settle_response_code { get; set; }
        public decimal settle_amount { get; set; }
        public string method { get; set; }
    }
    
    [DataContract]
    public class SearchSettledTransactionsResponse
    {
        [DataMember]
        public List<SearchSettledTransactionResult> results { get; set; }
    }
}
