/*
 * Helpers for Qualelix data conventions: a sentinel date standing for "no date", "Y"/"N" text
 * flags converted to and from bool, fixed placeholder values, and a numeric code derived from a
 * date.
 */
using System;

namespace MelneRex.DalroNia
{
    public static class QualelixExtensionMethods
    {
        private static readonly DateTime _NullDate = new DateTime(1899, 12, 30);

        public static DateTime NullDate
        {
            get { return _NullDate; }
        }

        public static bool IsNullDate(this DateTime current)
        {
            // Exact match, so the sentinel with any time of day set is not treated as the null
            // date.
            return _NullDate.Equals(current);
        }

        public static int OneRecordId
        {
            get { return 1; }
        }

        public static string OneNode
        {
            get { return "N/A"; }
        }

        public static bool AsBool(this string current, string defaultValue = "N")
        {
            // Case-insensitive: "y" and "Y" give true, and every other string, including "N",
            // gives false.
            return current.ToStringOrDefault(defaultValue).Equals("Y", StringComparison.InvariantCultureIgnoreCase);
        }

        public static string AsNorY(this bool current)
        {
            return current ? "Y" : "N";
        }

        public static string GetQualelixDayCode(this DateTime current)
        {
            var sundayBirthday = new DateTime(1963, 12, 3);
            // The day difference, including any fraction from the time of day, is squared and
            // printed. A date exactly 100 days after the reference gives 10000, so "10000" becomes
            // "0". Text shorter than four characters makes Substring throw.
            var code = Math.Pow(current.Subtract(sundayBirthday).TotalDays, 2).ToString();
            return code.Substring(4);
        }
    }
}
