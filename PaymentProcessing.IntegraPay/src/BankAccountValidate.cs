/*
 * Checks that a BSB string has exactly six characters and that each of them is an ASCII digit; the
 * length test runs first, so the digit scan only sees six-character input.
 */
using System;

namespace PaymentProcessing.IntegraPay
{
    /// <summary>
    /// IntegraPay Bank Account Validation
    /// </summary>
    public class BankAccountValidate
    {
        private static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                // Compares character codes, so only '0' to '9' pass; "06-000" has six characters
                // but fails on the '-'.
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }
        public static bool isValidBSB(string bsb)
        {
            //BSB length is 6 digit
            if (bsb.Length.Equals(6))
            {
                if (IsDigitsOnly(bsb))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }

}
