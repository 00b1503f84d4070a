/*
 * Static helpers that reformat phone numbers, strip them back to raw characters, check the basic
 * shape of an email address and flatten an exception chain into one message. The phone methods
 * work together: FormatPhoneNumber calls OnlyDigits on the part before any extension.
 */
using System;
using System.Text.RegularExpressions;

namespace LansaLor.SWSCore
{
    public static class Util
    {
        /// <summary>
        /// The number is split on 'x' or 'X' and only the digits of the first part are formatted,
        /// chosen by count: "555.123.4567" gives digits "5551234567", hence "(555) 123-4567", or
        /// "555-123-4567" when dashesOnly is set.
        /// </summary>
        public static string FormatPhoneNumber(string phoneNumber, bool dashesOnly = false)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return phoneNumber;
            }

            string[] phoneExt = phoneNumber.Split(new char[2] { 'x', 'X' });
            string num = Util.OnlyDigits(phoneExt[0]);

            Regex regex;
            string newNumber;
            switch (num.Length)
            {
                case 7:
                    regex = new Regex(@"(\d{3})(\d{4})");
                    newNumber = "$1-$2";
                    break;
                case 10:
                    regex = new Regex(@"(\d{3})(\d{3})(\d{4})");
                    if (!dashesOnly)
                    {
                        newNumber = "($1) $2-$3";
                    }
                    else
                    {
                        newNumber = "$1-$2-$3";
                    }
                    break;
                // Eleven digits are read as a one-digit prefix plus ten: "15551234567" becomes "+1
                // (555) 123-4567".
                case 11:
                    regex = new Regex(@"(\d)(\d{3})(\d{3})(\d{4})");
                    if (!dashesOnly)
                    {
                        newNumber = "+$1 ($2) $3-$4";
                    }
                    else
                    {
                        newNumber = "$1-$2-$3-$4";
                    }
                    break;
                // Any other digit count returns the caller's original string untouched, extension
                // and punctuation included, not the stripped digits.
                default:
                    return phoneNumber;
            }

            // The extension is appended after " x", so "5551234567x12" gives "(555)
            // 123-4567 x12".
            string phoneNum = regex.Replace(num, newNumber);
            if (phoneExt.Length > 1)
            {
                phoneNum += " x" + phoneExt[1];
            }

            return phoneNum;
        }

        /// <summary>
        /// Removes every character the regex treats as a non-digit; a null or empty input is
        /// returned as it came.
        /// </summary>
        public static string OnlyDigits(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            Regex regex = new Regex(@"[\D]");
            return regex.Replace(str, string.Empty);
        }

        /// <summary>
        /// Returns the phone number with its formatting characters removed
        /// </summary>
        /// <param name="formattedPhoneNum">phone number, eg "(999) 555-6789"</param>
        /// <returns>The phone number without parentheses, dashes, periods or spaces</returns>
        public static string GetUnFormattedPhoneNumber(string formattedPhoneNum)
        {
            if (string.IsNullOrWhiteSpace(formattedPhoneNum))
            {
                return string.Empty;
            }

            // Only these five characters are removed, so letters survive: "(555) 123-4567 x12"
            // becomes "5551234567x12".
            string phoneExt = formattedPhoneNum.Replace("(", string.Empty);
            phoneExt = phoneExt.Replace(")", string.Empty);
            phoneExt = phoneExt.Replace("-", string.Empty);
            phoneExt = phoneExt.Replace(".", string.Empty);
            phoneExt = phoneExt.Replace(" ", string.Empty);
            phoneExt = phoneExt.Trim();
            return phoneExt;
        }

        public static bool ValidEmailAddressFormat(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return true;
            }

            int at = email.IndexOf("@");
            if (at < 1)
            {
                return false;
            }

            if (email.LastIndexOf("@") != at)
            {
                return false;
            }

            int period = email.LastIndexOf(".");
            if ((period < at + 2) || (period == (email.Length - 1)))
            {
                return false;
            }

            if (email.IndexOf(" ") >= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the outer message with each non-empty inner message using " - ". ex must not be
        /// null.
        /// </summary>
        public static string GetErrorMsg(Exception ex)
        {
            Exception e = ex;
            string errorMsg = e.Message;
            while (e.InnerException != null)
            {
                e = e.InnerException;
                if (!string.IsNullOrEmpty(e.Message))
                {
                    errorMsg += " - " + e.Message;
                }
            }

            return errorMsg;
        }
    }
}
