namespace MelneRex.Cryptography
{
    /// <summary>An interface which outlines the methods required to use the encryption
    /// implementation in the Cryptography name space.</summary>
    public interface IEncryptable
    {
        ///<summary>Encrypts the clear text argument, or returns the clear text if no salt
        /// is set.</summary>
        string Encrypt(string clearText);

        ///<summary>Decrypts the encrypted text, or returns the encrypted text if no salt
        /// is set.</summary>
        string Decrypt(string cryptoText);
    }
}
