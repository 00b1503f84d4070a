/*
 * Bundles a regex pattern string, a length and a type name; the constructor sets all three, and
 * each stays writable afterwards.
 */
namespace PaymentProcessing.Models.Payments
{
    public class CardTypeInfo
    {
        public CardTypeInfo(string regEx, int length, string type)
        {
            RegEx = regEx;
            Length = length;
            Type = type;
        }

        public string RegEx { get; set; }

        public int Length { get; set; }

        public string Type { get; set; }
    }
}
