using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;

namespace PaymentProcessing.Forte.Extensions
{
    /// <summary>
    /// Helpers for Forte tokens and results. Tokens are stored without their prefixes (cst_, mth_,
    /// trn_, add_, loc_, org_, fnd_) and get them back on the way out to the gateway.
    /// </summary>
    public static class ForteExtensions
    {
        /// <summary>
        /// Puts prefix in front of s unless s already starts with it (any case). Null or empty s is
        /// returned as it is.
        /// </summary>
        public static string AppendPrefix(this string s, string prefix)
        {
            if (string.IsNullOrEmpty(s) || s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return s;

            return prefix + s;
        }

        /// <summary>
        /// Takes prefix (any case) off the front of s; any other s is returned as it is.
        /// </summary>
        public static string RemovePrefix(this string s, string prefix)
        {
            if (string.IsNullOrEmpty(s) || !s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return s;

            return s.Substring(prefix.Length);
        }

        public static string TrimTransactionId(this string s)
        {
            return s.RemovePrefix("trn_");
        }

        public static string TrimLocationId(this string s)
        {
            return s.RemovePrefix("loc_");
        }

        public static string TrimFundingId(this string s)
        {
            return s.RemovePrefix("fnd_");
        }

        /// <summary>
        /// Returns the last length characters of s, or all of s when it is shorter.
        /// </summary>
        public static string Right(this string s, int length)
        {
            if (s == null || s.Length <= length)
                return s;

            return s.Substring(s.Length - length);
        }

        /// <summary>
        /// The message of ex and of each inner exception, outermost first, joined by " - ".
        /// </summary>
        public static string AllExceptionMessages(this Exception ex)
        {
            var messages = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (messages.Length > 0)
                    messages.Append(" - ");
                messages.Append(e.Message);
            }

            return messages.ToString();
        }

        /// <summary>
        /// One column per public property of T (nullable types by their underlying type, other
        /// classes as objects) and one row per item; the table is named after T.
        /// </summary>
        public static DataTable ToDataTable<T>(this List<T> items)
        {
            var table = new DataTable(typeof(T).Name);
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            foreach (PropertyDescriptor p in properties)
            {
                table.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            }

            foreach (T item in items)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor p in properties)
                {
                    row[p.Name] = p.GetValue(item) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }

            return table;
        }
    }
}
