/*
 * Names the two settlement methods, mapping ECheck to "echeck" and CreditCard to "cc".
 */
using System.Runtime.Serialization;

namespace PaymentProcessing.Forte.Contracts
{
    public enum ForteSettlementMethod
    {
        [EnumMember(Value = "echeck")]
        ECheck,
        [EnumMember(Value = "cc")]
        CreditCard
    }
}
