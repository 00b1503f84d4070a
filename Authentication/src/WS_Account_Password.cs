/*
 * Row shape from the password lookup: account and password IDs with the stored salt and hash.
 */
namespace Authentication
{
    public class WS_Account_Password
    {
        public int PasswordId { get; set; }

        public int AccountId { get; set; }

        public string Salt { get; set; }

        public string Hash { get; set; }
    }
}
