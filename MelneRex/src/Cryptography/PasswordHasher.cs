using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MelneRex.Cryptography
{
    /// <summary>A managed implementation of the IPasswordHasher interface</summary>
    public class PasswordHasher : IPasswordHasher
    {
        /// <summary>A default value for the password hasher's salt length</summary>
        public const int DefaultSaltLength = 64;

        /// <summary>Determines whether the input confirms salted hash.</summary>
        public bool ConfirmInputStrings(string input, string hashedPassword, string salt)
            => ConfirmInput(input, System.Convert.FromBase64String(hashedPassword), System.Convert.FromBase64String(salt));

        /// <summary>Returns a compatible Base 64 Salt, using a random number
        /// generator, which has the specified size..</summary>
        public string CreateSaltString(int size)
        {
            byte[] saltBytes = CreateSalt(size);
            return System.Convert.ToBase64String(saltBytes);
        }

        /// <summary>Returns the hash of a given string and Base 64 Salt pair</summary>
        public string HashInputString(string input, string salt)
        {
            // The salt must be Base 64; it is decoded so the hash covers the raw salt bytes. The
            // 32-byte hash encodes to 44 characters.
            byte[] hash = Hash(input, System.Convert.FromBase64String(salt));
            return System.Convert.ToBase64String(hash);
        }

        /// <summary>Returns a random salt byte array of the specified size</summary>
        public static byte[] CreateSalt(int size)
        {
            var random = new RNGCryptoServiceProvider();
            // Produces size raw bytes; the Base 64 string is 4 * ceil(size / 3) characters long,
            // so DefaultSaltLength gives 88.
            var salt = new byte[size];
            random.GetBytes(salt);

            return salt;
        }

        /// <summary>Converts the string value into a byte array and returns a hash from the byte array and the salt.</summary>
        public static byte[] Hash(string value, byte[] salt)
            => Hash(Encoding.UTF8.GetBytes(value), salt);

        /// <summary>Combines the byte array and the salt, and returns a salted hash from them.</summary>
        public static byte[] Hash(byte[] value, byte[] salt)
        {
            //Concat the value and the salt
            byte[] saltedValue = value.Concat(salt).ToArray();
            // The value comes first, then the salt. ConfirmInput relies on Hash, so both always
            // use this same order.
            return new SHA256Managed().ComputeHash(saltedValue);
        }

        /// <summary>Determines whether a hash and unsalted input string confirm eachother according to a manual hash.</summary>
        public static bool ConfirmInput(string input, byte[] hash, byte[] salt)
        {
            byte[] inputHash = Hash(input, salt);
            // SequenceEqual compares the lengths and then every byte.
            return hash.SequenceEqual(inputHash);
        }
    }
}
