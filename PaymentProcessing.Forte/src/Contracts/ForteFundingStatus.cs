/*
 * Lists the funding states a funding record can report, each bound by EnumMember to its lowercase
 * wire string.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    public enum ForteFundingStatus
    {
        [EnumMember(Value = "completed")]
        Completed,
        [EnumMember(Value = "pending")]
        Pending,
        [EnumMember(Value = "failed")]
        Failed,
        [EnumMember(Value = "not_applicable")]
        NotApplicable
    }
}
