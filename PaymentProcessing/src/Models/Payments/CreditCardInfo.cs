/*
 * Card-specific payment details plus static checks on card numbers. ValidCard rejects input
 * containing non-digits or more than 16 digits. It then checks length and leading digits for the
 * known type codes, using the CreditCardType regex table for MAST and inline checks for the
 * others, and finally runs the Luhn mod-10 checksum. CreditCardType finds the code for an
 * all-digit number by trying each length and pattern pair in _cardTypeInfo in order. OnClear is
 * the hook PaymentInfo.Clear calls to reset card-only fields.
 */
using PaymentProcessing.Processors;

namespace PaymentProcessing.Models.Payments
{
    using System;
    using System.Text.RegularExpressions;

    public sealed class CreditCardInfo : PaymentInfo
    {
        public override PaymentType PaymentType => PaymentType.CreditCard;

        public override bool IsCreditCard => true;

        /// <summary>
        /// Runs last inside PaymentInfo.Clear. It clears the expiration, card type and billing
        /// address fields; SecurityCode, IsCommercial, ProcurementCode, OrderNumber and TaxAmount
        /// keep their values.
        /// </summary>
        protected override void OnClear()
        {
            ExpirationMonth = null;
            ExpirationYear = null;
            CardType = null;
            Address = null;
            PostalCode = null;
        }

        /// <summary>
        /// Returns true only if every character is a digit, there are at most 16 digits, the length
        /// and prefix fit cardType when it is MAST, VISA, AMER, DISC, DINE or JCB, and the Luhn sum
        /// is a multiple of 10. Any other cardType skips the prefix step, so only the Luhn test
        /// applies.
        /// </summary>
        public static bool ValidCard(string cardType, string cardNumber)
        {
            int digitCount = 0;
            // Fixed 16-slot buffers filled from index 0, with digitCount tracking how many slots
            // are used. cardArray holds numeric values for the checks; cardDigits holds the
            // characters passed to CreditCardType.
            byte[] cardArray = new byte[16];
            char[] cardDigits = new char[16];

            for (int i = 0; i < cardNumber.Length; i++)
            {
                // Strip out non-digit characters, then store the numeric characters for validation
                if (Char.IsDigit(cardNumber, i))
                {
                    // card numbers are at maximum 16 characters long
                    if (digitCount == 16)
                    {
                        // A 17th digit would overflow the buffers, so the number is rejected here.
                        return false;
                    }
                    // if the character is a digit, store in both char array and byte array
                    cardArray[digitCount] = byte.Parse(cardNumber[i].ToString());
                    cardDigits[digitCount] = cardNumber[i];
                    digitCount++;
                }
                // if character is not a digit, cancel all operations
                else
                {
                    // Spaces, dashes or any other non-digit make the whole number invalid, so
                    // callers must pass digits only.
                    return false;
                }
            }

            // Check if bin code matches requirement for card  
            switch (cardType)
            {
                case "MAST":
                    if (digitCount != 16)
                    {
                        return false;
                    }
                    // Mastercard prefixes are checked through the regex table, which accepts
                    // numbers starting 51-55 or 2221-2720.
                    if (CreditCardType(new string(cardDigits)) != "MAST")
                        return false;
                    break;
                case "VISA":
                    if (digitCount != 16 && digitCount != 13)
                    {
                        return false;
                    }
                    if (cardArray[0] != 4)
                    {
                        return false;
                    }
                    break;
                case "AMER":
                    if (digitCount != 15)
                    {
                        return false;
                    }
                    if (cardArray[0] != 3 || (cardArray[1] != 4 && cardArray[1] != 7))
                    {
                        return false;
                    }
                    break;
                case "DISC":
                    if (digitCount != 16)
                    {
                        return false;
                    }
                    if (cardArray[0] != 6 || cardArray[1] != 0 || cardArray[2] != 1 || cardArray[3] != 1)
                    {
                        return false;
                    }
                    break;
                case "DINE":
                    if (digitCount != 14)
                    {
                        return false;
                    }
                    // Accepts the prefixes 300-305, 36 and 38: a second digit of 0 is allowed only
                    // when the third digit is 0 to 5.
                    if (cardArray[0] != 3 || (cardArray[1] != 0 && cardArray[1] != 6 && cardArray[1] != 8) || (cardArray[1] == 0 && cardArray[2] > 5))
                    {
                        return false;
                    }
                    break;
                case "JCB":
                    if (digitCount != 16 && digitCount != 15)
                    {
                        return false;
                    }
                    if (cardArray[0] != 3 || cardArray[1] != 5)
                    {
                        return false;
                    }
                    break;
            }

            // Step 1: Alternate doubling each digit (and subtracting off numbers greater than 9, then sum all the digit)
            int checksum = 0;
            // Luhn pass from the rightmost digit. Indexes with the same parity as digitCount are
            // doubled, which is every second digit counting left from the check digit. A doubled
            // value above 9 adds its two digits, so 7 doubles to 14 and adds 1+4=5.
            for (int i = digitCount - 1; i >= 0; i--)
            {
                // run through the array alternating between 2 digits (i.e. 4415123456789019 --> 
                // evaluate all numbers at an even index, then all the numbers at an odd index)
                if (i % 2 == digitCount % 2)
                {
                    int doubled = cardArray[i] * 2;
                    // Example with the 11 digits 79927398713 and an unlisted cardType: indexes
                    // 1,3,5,7,9 hold 9,2,3,8,1, which double and add as 9+4+6+7+2=28. The rest add
                    // 7+9+7+9+7+3=42, for a total of 70, so the number passes.
                    checksum += ((doubled / 10) + (doubled % 10));
                }
                else
                    checksum += cardArray[i];
            }

            // Step 2: If the final sum is divisible by 10, the number is valid
            return ((checksum % 10) == 0);
        }

        /// <summary>
        /// Returns string.Empty for any non-digit character or when no entry matches; empty input
        /// also yields string.Empty because no entry has length 0. The first entry whose length
        /// equals the input length and whose pattern matches wins.
        /// </summary>
        public static string CreditCardType(string cardNumber)
        {
            for (int i = 0; i < cardNumber.Length; i++)
            {
                if (!Char.IsDigit(cardNumber, i))
                {
                    return string.Empty;
                }
            }

            // Each entry pairs a pattern with a required length and a type code. VISA and JCB each
            // appear twice, once per accepted length, and a 16-digit number starting with 3 falls
            // to the JCB entry.
            foreach (CardTypeInfo info in _cardTypeInfo)
            {
                // Length is compared alongside the pattern because most patterns only anchor the
                // prefix; for example, ^(4) accepts any number starting with 4 once its length is
                // 13 or 16.
                if (cardNumber.Length == info.Length && Regex.IsMatch(cardNumber, info.RegEx))
                    return info.Type;
            }

            return string.Empty;
        }

        // Class to hold card type information
        private static CardTypeInfo[] _cardTypeInfo = new CardTypeInfo[]
            {
                new CardTypeInfo(@"^5[1-5]\d{14}$|^2(?:2(?:2[1-9]|[3-9]\d)|[3-6]\d\d|7(?:[01]\d|20))\d{12}$", 16, "MAST"),
                new CardTypeInfo(@"^(4)", 16, "VISA"),
                new CardTypeInfo(@"^(4)", 13, "VISA"),
                new CardTypeInfo(@"^(34|37)", 15, "AMER"),
                new CardTypeInfo(@"^(6011)", 16, "DISC"),
                new CardTypeInfo(@"^(300|301|302|303|304|305|36|38)", 14, "DINE"),
                new CardTypeInfo(@"^(3)", 16, "JCB"),
                new CardTypeInfo(@"^(2131|1800)", 15, "JCB")
            };
    }
}
