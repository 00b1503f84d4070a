/*
 * Data contract for a funding record that maps snake_case JSON names onto PascalCase properties;
 * every member is optional and omitted when it holds its default.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    [DataContract]
    public class Funding
    {
        [DataMember(Name="location_id", EmitDefaultValue=false, IsRequired=false)]
        public string LocationId { get; set; }
        [DataMember(Name="funding_id", EmitDefaultValue=false, IsRequired=false)]
        public string FundingId { get; set; }
        [DataMember(Name="status", EmitDefaultValue=false, IsRequired=false)]
        public string Status { get; set; }
        /// <summary>
        /// Kept as a raw string, so no date parsing or format check happens here.
        /// </summary>
        [DataMember(Name="effective_date", EmitDefaultValue=false, IsRequired=false)]
        public string EffectiveDate { get; set; } 
        /// <summary>
        /// Read from net_amount; decimal is not nullable, so a missing field reads as 0 and a zero
        /// amount is left out on write.
        /// </summary>
        [DataMember(Name="net_amount", EmitDefaultValue=false, IsRequired=false)]
        public decimal FundedAmount { get; set; }
        [DataMember(Name="funding_response_code", EmitDefaultValue=false, IsRequired=false)]
        public string ResponseCode { get; set; }
    }
}
