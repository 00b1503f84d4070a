/*
 * Holds a dispute as the data contract serializer maps it, with its reason as a nested
 * DisputeReason contract. Every member is optional, so a reply that lacks any of them still
 * deserializes.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    /// <summary>
    /// Dispute (chargeback) record. Dates are kept as strings and parsed by the caller.
    /// </summary>
    [DataContract]
    public class DisputeInfo
    {
        [DataMember(Name = "dispute_id", EmitDefaultValue = false, IsRequired = false)]
        public string DisputeId { get; set; }
        [DataMember(Name = "transaction_id", EmitDefaultValue = false, IsRequired = false)]
        public string TransactionId { get; set; }
        /// <summary>
        /// With no Name, dispute_number and the two similar members below use the property name as
        /// the wire name.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string dispute_number { get; set; }
        /// <summary>
        /// Raw status text, e.g. documents_needed; DisputeCodes.ParseStatus maps it.
        /// </summary>
        [DataMember(Name = "status", EmitDefaultValue = false, IsRequired = false)]
        public string Status { get; set; }
        /// <summary>
        /// A decimal is never null, so an amount of 0 is left out when written, and a missing
        /// amount reads back as 0; zero and absent cannot be told apart.
        /// </summary>
        [DataMember(Name = "dispute_amount", EmitDefaultValue = false, IsRequired = false)]
        public decimal DisputeAmount { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string action_code { get; set; }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string adjustment_type { get; set; }
        [DataMember(Name = "due_date", EmitDefaultValue = false, IsRequired = false)]
        public string DueDate { get; set; }
        [DataMember(Name = "last_update_date", EmitDefaultValue = false, IsRequired = false)]
        public string LastUpdated { get; set; }
        [DataMember(Name = "comment_from_issuer", EmitDefaultValue = false, IsRequired = false)]
        public string CommentFromIssuer { get; set; }
        /// <summary>
        /// Null when the reply has no reason block, so check it before reading Code.
        /// </summary>
        [DataMember(Name = "reason", EmitDefaultValue = false, IsRequired = false)]
        public DisputeReason Reason { get; set; }
    }

    /// <summary>
    /// Reason code of a dispute, its text and what the merchant must supply.
    /// </summary>
    [DataContract]
    public class DisputeReason
    {
        [DataMember(Name = "code", EmitDefaultValue = false, IsRequired = false)]
        public string Code { get; set; }
        [DataMember(Name = "description", EmitDefaultValue = false, IsRequired = false)]
        public string Description { get; set; }
        [DataMember(Name = "info_required", EmitDefaultValue = false, IsRequired = false)]
        public string InfoRequired { get; set; }
    }
}
