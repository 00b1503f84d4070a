using System.Runtime.InteropServices;

namespace MelneRex.Cryptography
{
    /// <summary>The Password Hasher interface is used as a Dependency Intjection Providor for classes
    /// that need to use encryption.</summary>
    [Guid("34C451E8-DE68-4C72-8464-DF95F99C9A5C")]
    public interface IPasswordHasher
    {
        /// <summary>Determines whether the input confirms salted hash.</summary>
        bool ConfirmInputStrings(string input, string hashedPassword, string salt);

        /// <summary>Returns a compatible Base 64 Salt, using a random number
        /// generator, which has the specified size.</summary>
        string CreateSaltString(int size);

        /// <summary>Returns the hash of a given string and Base 64 Salt pair</summary>
        string HashInputString(string input, string salt);
    }
}
