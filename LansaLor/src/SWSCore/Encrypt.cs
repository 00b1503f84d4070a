using MelneRex.Cryptography;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// Encrypts values the portal hands out in links (password reset tokens, e-mail verification
    /// ids). The text is URL-safe Base 64, so it can go into a query string as it is.
    /// </summary>
    public static class Encrypt
    {
        private const string _Salt = "LansaLorWebToken";

        public static string Encrypt64(string clearText)
        {
            return Encryptor.EncryptText(clearText, _Salt).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string Decrypt64(string cryptText)
        {
            var base64 = cryptText.Replace('-', '+').Replace('_', '/');
            return Encryptor.DecryptText(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='), _Salt);
        }

        /// <summary>Hides an id in a link; Decrypt64 gives the id back as text.</summary>
        public static string Scramble(int id)
        {
            return Encrypt64(id.ToString());
        }
    }
}
