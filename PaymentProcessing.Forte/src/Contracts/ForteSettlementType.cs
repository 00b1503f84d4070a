/*
 * Names three settlement kinds (deposit, reject and withdrawal), each serialized by its EnumMember
 * value.
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    public enum ForteSettlementType
    {
        [EnumMember(Value = "deposit")]
        Deposit,
        [EnumMember(Value = "reject")]
        Reject,
        [EnumMember(Value = "withdrawal")]
        Withdrawal
    }
}
