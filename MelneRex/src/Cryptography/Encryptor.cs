using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MelneRex.Cryptography
{
    /// <summary>An implementation of the IEncryptable interface</summary>
    public class Encryptor : IEncryptable
    {
        /// <summary>The private salt string used to DeCrypt any encrypted values.</summary>
        private readonly string _Salt;

        /// <summary>
        /// The salt is kept as given; it is normalized and hashed into the key on every call, so
        /// each Encrypt or Decrypt call repeats that work.
        /// </summary>
        public Encryptor(string salt)
        {
            _Salt = salt;
        }

        /// <summary>Encrypts the clear text argument, or returns the clear text if no salt
        /// is set.</summary>
        public string Encrypt(string clearText)
        {
            // A null or empty salt makes Encrypt and Decrypt return their input unchanged, so both
            // sides must agree on whether a salt is set.
            if (!string.IsNullOrEmpty(_Salt))
                return EncryptText(clearText, _Salt);
            return clearText;
        }

        /// <summary>Decrypts the encrypted text argument, or returns the encrypted text if no salt
        /// is set.</summary> 
        public string Decrypt(string cryptoText)
        {
            if (!string.IsNullOrEmpty(_Salt))
                return DecryptText(cryptoText, _Salt);
            return cryptoText;
        }

        ///<summary>Length to which the salt string is truncated or padded before it is
        ///hashed into the encryption key.</summary>
        public static int EncryptionSaltLength => 18;

        /// <summary>Takes the encryption salt string and plain text, and returns the encrypted text
        /// as a byte array, prefixed by the initialization vector.</summary>
        public static byte[] EncryptBytes(string plainText, string salt)
        {
            var rijndael = new RijndaelManaged();
            // Salts are cut or padded to 18 characters before hashing. Salts that agree in their
            // first 18 characters give the same key, and "abc" pads to 15 '@' plus "abc", the same
            // as "@abc".
            salt = ToEncryptionSalt(salt, EncryptionSaltLength);
            byte[] key = Encoding.UTF8.GetBytes(salt);
            var sha256 = new SHA256Managed();
            // SHA-256 always yields 32 bytes, so the key is a 256-bit key whatever the salt
            // length.
            rijndael.Key = sha256.ComputeHash(key);
            // A fresh random IV is made on every call, so equal plain texts encrypt differently.
            // The IV must therefore travel with the cipher text.
            rijndael.GenerateIV();
            ICryptoTransform encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);
            var msEncrypt = new MemoryStream();
            var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
            var bytePlainText = Encoding.UTF8.GetBytes(plainText);

            csEncrypt.Write(bytePlainText, 0, bytePlainText.Length);
            // FlushFinalBlock writes the last padded block. Without it the output would lack its
            // final block and could not be decrypted.
            csEncrypt.FlushFinalBlock();

            byte[] encrypted = msEncrypt.ToArray();
            // Layout is a 16-byte IV followed by the cipher text. For example, 5 plain bytes pad
            // to 16, giving 32 bytes and 44 Base 64 characters.
            var combinedIvCryptoText = new byte[encrypted.Length + 16];

            // Copy the IV and cipher text into one array, overwriting the first
            // 16 empty bytes with the initialization vector in the array...
            rijndael.IV.CopyTo(combinedIvCryptoText, 0);
            encrypted.CopyTo(combinedIvCryptoText, 16);

            return combinedIvCryptoText;
        }

        /// <summary>Returns the given salt string as a defined length salt (standard length: EncryptionSaltLength) 
        /// string to be passed to the encryptor.</summary> 
        public static string ToEncryptionSalt(string salt, int saltLength)
        {
            // A salt already of the exact length is returned unchanged; a null salt throws here.
            if (salt.Length > saltLength)
                salt = salt.Substring(0, saltLength);
            else if (salt.Length < saltLength)
                salt = salt.PadLeft(saltLength, '@');
            return salt;
        }

        /// <summary>Decrypts the Base 64 cipher text, using the provided encrypted text and
        /// the salt which encrypted it in the first place.</summary> 
        public static string DecryptText(string cryptText, string salt)
        {
            // The input must be the Base 64 form produced by EncryptText, including the leading
            // IV.
            byte[] cipherBytes = System.Convert.FromBase64String(cryptText);
            string clearText = DecryptBytes(cipherBytes, salt);
            return clearText;
        }

        /// <summary>Encrypts the plain text, using the provided words to be encrypted,
        /// and the salt string with which to encrypt.</summary> 
        public static string EncryptText(string plainText, string salt)
        {
            var plainBytes = EncryptBytes(plainText, salt);
            string cryptText = System.Convert.ToBase64String(plainBytes);
            return cryptText;
        }

        /// <summary>Decrypts text which has been encrypted in the appropriate fashion (defined in the current file.) Uses 
        /// the AES encryption implementaion.</summary> 
        public static string DecryptBytes(byte[] cryptText, string salt)
        {
            var rijndael = new RijndaelManaged();
            salt = ToEncryptionSalt(salt, EncryptionSaltLength);

            // Get the initial vector from the encrypted text.
            byte[] initVector = new byte[16];
            // Input shorter than 16 bytes gives a negative length here and throws.
            byte[] cipherCopy = new byte[cryptText.Length - 16];

            // Get the encryption initialization vector from the encrypted array...
            System.Array.Copy(cryptText, 0, initVector, 0, 16);
            System.Array.Copy(cryptText, 16, cipherCopy, 0, cipherCopy.Length);

            var sha256 = new SHA256Managed();
            byte[] key = Encoding.UTF8.GetBytes(salt);
            // Key derivation must match EncryptBytes step for step, or decryption produces a
            // different key.
            rijndael.Key = sha256.ComputeHash(key);

            var transform = rijndael.CreateDecryptor(rijndael.Key, initVector);

            var memoryStream = new MemoryStream(cipherCopy);
            var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);

            // Padding only removes bytes, so the cipher length is an upper bound on the plain
            // length. The buffer then only needs trimming, not growth.
            byte[] plainText = ReadFully(cryptoStream, cipherCopy.Length);

            return Encoding.UTF8.GetString(plainText);
        }

        /// <summary>Static method which reads a stream of data in bytes, detecting the
        /// total number of bytes read and returning it as a byte array.</summary> 
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
                initialLength = 32768;

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            // Read may return fewer bytes than asked for, so reading repeats until it returns 0.
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    // When the buffer is exactly full, one extra byte is probed to tell an exact
                    // fit from more pending data. On an exact fit the full buffer is returned
                    // without copying.
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                        return buffer;

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    System.Array.Copy(buffer, newBuffer, buffer.Length);
                    // The probed byte goes at index read, the first free slot after the copy, so
                    // no data is lost; a 16-byte buffer grows to 32.
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            // Trims the buffer to the bytes actually read.
            System.Array.Copy(buffer, ret, read);
            return ret;
        }
    }
}
