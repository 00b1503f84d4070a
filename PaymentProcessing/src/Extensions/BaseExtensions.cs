/*
 * Extension helpers that convert between booleans, "Y"/"N" strings, dates and integers, and that
 * read typed values from IDataRecord rows. BaseExtensions works on plain values. DataExtentions
 * reads record columns, most methods coming in a by-name and a by-ordinal form, where the name is
 * resolved with GetOrdinal first. Each reader checks IsDBNull before touching the value, so a null
 * column yields default(T), an empty string, false, null or a caller default rather than DBNull.
 * OAZeroDate is the shared floor that MinDate clamps to.
 */
using System;
using System.Data;
using PaymentProcessing;

namespace PaymentProcessing.Extensions
{
    public static class BaseExtensions
    {
        /// <summary>
        /// Converts a boolean true/false to 'Y' or 'N'.
        /// </summary>
        public static string ToYN(this bool a)
        {
            return a ? "Y" : "N";
        }

        /// <summary>
        /// OLE Automation day zero, the lower bound MinDate enforces.
        /// </summary>
        internal static readonly DateTime OAZeroDate = DateTime.FromOADate(0);

        /// <summary>
        /// Converts a string "Y" (or "y") to true, anything else to false.
        /// </summary>
        public static bool YNToBool(this string s)
        {
            // Only an exact "Y" or "y" counts, so "Yes" or " Y" give false, and a null string
            // gives false without throwing.
            return s == "Y" || s == "y";
        }

        /// <summary>
        /// Returns length# right chars from string.
        /// </summary>
        public static string Right(this string s, int length)
        {
            // The start index is Length minus length, so "123456789".Right(4) starts at 5 and
            // gives "6789"; a length longer than the string makes the start negative and Substring
            // throws.
            return s.Substring(s.Length - length);
        }

        /// <summary>
        /// Returns a string of MM/dd/yy H:mm:ss
        /// </summary>
        public static string ToShortDateTimeString(this DateTime d)
        {
            // H is the 24-hour clock without a leading zero, so nine in the morning prints as
            // "9:05:00"; "/" and ":" are culture date and time separators.
            return string.Format("{0:MM/dd/yy H:mm:ss}", d);
        }

        public static DateTime ToDateTime(this string s)
        {
            DateTime result = System.DateTime.MinValue;
            // Text that fails to parse, including null, yields the current local time, not
            // MinValue; parsing follows the current culture.
            return System.DateTime.TryParse(s, out result) ? result : DateTime.Now;
        }

        public static int ToIntOrZero(this string s)
        {
            if (s.IsNullOrEmpty()) return 0;
            int result;
            // Non-numeric or out-of-range text such as "99999999999" fails TryParse and gives 0.
            return Int32.TryParse(s, out result) ? result : 0;
        }

        public static bool CaselessCompare(this string o, string s)
        {
            // Calling this on a null o throws, since Equals is an instance call; a null s just
            // gives false.
            return o.Equals(s, StringComparison.CurrentCultureIgnoreCase);
        }

        public static DateTime MinDate(this DateTime d)
        {
            // Any date before OAZeroDate, DateTime.MinValue for one, becomes OAZeroDate; later
            // dates pass through unchanged.
            return d < OAZeroDate ? OAZeroDate : d;
        }
    }

    internal static class DataExtentions
    {
        public static T Get<T>(this IDataRecord dr, string name)
        {
            // GetOrdinal throws if the record has no column of that name.
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return default(T);
            // The cast unboxes, so T must match the stored type exactly: an Int64 column read as
            // Get<int> throws InvalidCastException.
            return (T)dr.GetValue(i);
        }


        public static T Get<T>(this IDataRecord dr, int i)
        {
            if (dr.IsDBNull(i))
                return default(T);
            return (T)dr.GetValue(i);
        }

        public static string GetFormatted(this IDataRecord dr, string name, string format)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return string.Empty;
            // The format is pasted into a composite format string, so "C2" becomes "{0:C2}";
            // braces inside format would break it.
            return string.Format("{0:" + format + "}", dr.GetValue(i));
        }

        public static string GetFormatted(this IDataRecord dr, int i, string format)
        {
            if (dr.IsDBNull(i))
                return string.Empty;
            return string.Format("{0:" + format + "}", dr.GetValue(i));
        }

        public static string Nz(this IDataRecord dr, string name)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return string.Empty;
            // ToString uses the current culture, so numbers and dates follow its formatting.
            return dr.GetValue(i).ToString();
        }

        public static string Nz(this IDataRecord dr, int i)
        {
            if (dr.IsDBNull(i))
                return string.Empty;
            return dr.GetValue(i).ToString();
        }

        /// <summary>
        /// Converts a value "Y" to true, anything else to false.
        /// </summary>
        public static bool GetYN(this IDataRecord dr, int i)
        {
            if (dr.IsDBNull(i))
                return false;

            // Unlike YNToBool, only uppercase "Y" is true here; "y" gives false.
            return (dr.GetValue(i).ToString()) == "Y";
        }

        /// <summary>
        /// Converts a value "Y" to true, anything else to false.
        /// </summary>
        public static bool GetYN(this IDataRecord dr, string name)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return false;

            return (dr.GetValue(i).ToString()) == "Y";
        }

        public static bool? ReadBool(this IDataRecord dr, string name)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return null;

            // A non-bool column value throws on the unbox instead of converting.
            return (bool)dr.GetValue(i);
        }

        public static DateTime? ReadDate(this IDataRecord dr, string name)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return null;

            return (DateTime)dr.GetValue(i);
        }

        public static decimal? ReadDecimal(this IDataRecord dr, string name)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return null;

            return (decimal)dr.GetValue(i);
        }

        public static double? ReadDouble(this IDataRecord dr, string name)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return null;

            return (double)dr.GetValue(i);
        }

        public static int? ReadInt(this IDataRecord dr, string name)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return null;

            return (int)dr.GetValue(i);
        }

        public static string ReadString(this IDataRecord dr, string name, string defaultValue = null)
        {
            var i = dr.GetOrdinal(name);
            if (dr.IsDBNull(i))
                return defaultValue;

            // defaultValue applies only to DBNull; an empty string in the column comes back as is.
            return (string)dr.GetValue(i);
        }
    }
}
