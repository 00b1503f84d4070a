/*
 * Checks two helpers from MelneRex.Cryptography. A salted password hash must confirm only the
 * exact password, and case matters. An encryptor keyed by a salt string must decrypt its own
 * ciphertext, and decrypting with another salt string must fail.
 */
using MelneRex.Cryptography;
using Xunit;

namespace Tests
{
    public class MelneRexTests
    {
        [Fact]
        public void StoredPasswordHashConfirmsOnlyTheSamePassword()
        {
            var hasher = new PasswordHasher();
            var salt = hasher.CreateSaltString(PasswordHasher.DefaultSaltLength);
            var hash = hasher.HashInputString("Secret#1", salt);

            Assert.True(hasher.ConfirmInputStrings("Secret#1", hash, salt));
            Assert.False(hasher.ConfirmInputStrings("secret#1", hash, salt));
        }

        [Fact]
        public void EncryptorRoundTripsOnlyWithItsOwnSalt()
        {
            var cipher = new Encryptor("smtpSettings").Encrypt("smtp.local;user;pw;25");

            Assert.NotEqual("smtp.local;user;pw;25", cipher);
            Assert.Equal("smtp.local;user;pw;25", new Encryptor("smtpSettings").Decrypt(cipher));
            // ThrowsAny also accepts derived types, so the test does not fix which exception a
            // different salt raises.
            Assert.ThrowsAny<System.Exception>(() => new Encryptor("SmtpEncryptCredentials").Decrypt(cipher));
        }
    }
}
