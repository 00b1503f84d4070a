/*
 * Data contracts for transactions: Transaction is the full record with amounts, billing address,
 * card and echeck details, response and links, while SearchTransactionResult, EmbeddedResponse and
 * CallResponse shape the rows and call status a transaction search returns inside
 * SearchTransactionsResponse.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class Transaction
    {
        [DataMember]
        public string transaction_id { get; set; }
        [DataMember]
        public string location_id { get; set; }
        [DataMember]
        public string action { get; set; }
        /// <summary>
        /// Nullable, so an unset amount is written as null rather than 0; note it is a double while
        /// sales_tax_amount is a decimal.
        /// </summary>
        [DataMember]
        public double? authorization_amount { get; set; }
        /// <summary>
        /// Dropped when null, so it is sent only when a caller sets it to point at an earlier
        /// transaction.
        /// </summary>
        [DataMember(Name = "original_transaction_id", EmitDefaultValue = false, IsRequired = false)]
        public string original_transaction_id { get; set; }
        [DataMember]
        public string authorization_code { get; set; }
        [DataMember]
        public Address billing_address { get; set; }
        [DataMember]
        public decimal? sales_tax_amount { get; set; }
        [DataMember]
        public string order_number { get; set; }
        [DataMember]
        public Card card { get; set; }
        [DataMember]
        public Echeck echeck { get; set; }
        [DataMember]
        public Response response { get; set; }
        [DataMember]
        public string reference_id { get; set; }
        [DataMember]
        public Links links { get; set; }
        [DataMember]
        public string paymethod_token { get; set; }
        /// <summary>
        /// The wire name biller_name is read into and written from the Branch property.
        /// </summary>
        [DataMember(Name = "biller_name", EmitDefaultValue = false, IsRequired = false)]
        public string Branch { get; set; }
        /// <summary>
        /// Nullable, so leaving it unset writes null instead of false.
        /// </summary>
        [DataMember]
        public bool? recurring_indicator { get; set; }
    }

    public class SearchTransactionResult
    {
        public string transaction_id { get; set; }
        public string status { get; set; }
        public string action { get; set; }
        public string reference_id { get; set; }
        public EmbeddedResponse response { get; set; }
        /// <summary>
        /// Non-nullable, so a search row with no amount reads back as 0.
        /// </summary>
        public decimal authorization_amount { get; set; }
        public string received_date { get; set; }
    }

    public class EmbeddedResponse
    {
        /// <summary>
        /// An EmbeddedResponse created with new starts with empty strings rather than null for both
        /// codes.
        /// </summary>
        public string response_code { get; set; } = "";
        public string authorization_code { get; set; } = "";
    }
    
    public class CallResponse
    {
        public string environment { get; set; }
        public string response_desc { get; set; }
    }
    
    [DataContract]
    public class SearchTransactionsResponse
    {
        /// <summary>
        /// Search rows and the call status arrive together, and results stays null if the data has
        /// no results field.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<SearchTransactionResult> results { get; set; }
        [DataMember]
        public CallResponse response { get; set; }
    }
}
