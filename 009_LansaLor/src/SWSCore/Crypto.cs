using System.Security.Cryptography;
using System.Text;

namespace LansaLor.SWSCore
{
    public static class Crypto
    {
        /// <summary>
        /// The lower-case hex HMAC-MD5 of the input, as Forte Checkout expects for its button
        /// signature (the same routine as FortePayMethodCapture's).
        /// </summary>
        public static string CalculateHMACMD5(string input, string key)
        {
            var s = new StringBuilder();
            using (var hmac = new HMACMD5(Encoding.Default.GetBytes(key)))
            {
                foreach (var b in hmac.ComputeHash(Encoding.Default.GetBytes(input)))
                    s.Append(b.ToString("x2"));
            }
            return s.ToString();
        }
    }
}
