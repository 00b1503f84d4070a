/*
 * Data contract for one settlement entry that links customer, order, reference and transaction ids
 * to a settle batch, date, type, response code, amount and method; every member is optional and
 * omitted when null.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class Settlement
    {
        [DataMember(Name="customer_token", EmitDefaultValue=false, IsRequired=false)]
        public string CustomerToken { get; set; }
        [DataMember(Name="customer_id", EmitDefaultValue=false, IsRequired=false)]
        public string CustomerId { get; set; }
        [DataMember(Name="order_number", EmitDefaultValue=false, IsRequired=false)]
        public string OrderNumber { get; set; }
        [DataMember(Name="reference_id", EmitDefaultValue=false, IsRequired=false)]
        public string ReferenceId { get; set; }
        [DataMember(Name="settle_id", EmitDefaultValue=false, IsRequired=false)]
        public string SettleId { get; set; }
        [DataMember(Name="transaction_id", EmitDefaultValue=false, IsRequired=false)]
        public string TransactionId { get; set; }
        [DataMember(Name="settle_batch_id", EmitDefaultValue=false, IsRequired=false)]
        public string SettleBatchId { get; set; }
        /// <summary>
        /// SettleDate stays a raw string, with no date parsing in this contract.
        /// </summary>
        [DataMember(Name="settle_date", EmitDefaultValue=false, IsRequired=false)]
        public string SettleDate { get; set; } 
        /// <summary>
        /// SettleType is a plain string, although ForteSettlementType lists matching wire values;
        /// any string the data holds is accepted.
        /// </summary>
        [DataMember(Name="settle_type", EmitDefaultValue=false, IsRequired=false)]
        public string SettleType { get; set; }
        [DataMember(Name="settle_response_code", EmitDefaultValue=false, IsRequired=false)]
        public string SettleResponseCode { get; set; }
        /// <summary>
        /// Nullable, unlike settle_amount in SearchSettledTransactionResult, so an absent amount
        /// stays null; a zero amount is still written, since only null counts as the default here.
        /// </summary>
        [DataMember(Name="settle_amount", EmitDefaultValue=false, IsRequired=false)]
        public decimal? SettleAmount { get; set; }
        /// <summary>
        /// Method is a string as well, so values outside ForteSettlementMethod's "echeck" and "cc"
        /// pass through unchanged.
        /// </summary>
        [DataMember(Name = "method", EmitDefaultValue = false, IsRequired = false)]
        public string Method { get; set; }
    }
}
