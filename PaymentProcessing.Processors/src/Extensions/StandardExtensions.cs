namespace PaymentProcessing.Processors.Extensions
{
    public static class StandardExtensions
    {
        /// <summary>
        /// Determines if the current string instance represents the null or Empty string.
        /// </summary>
        /// <returns>
        /// Returns <c>true</c> if the string is null or Empty; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }
}
