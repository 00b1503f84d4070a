/*
 * Serves IAuthenticationDbConnectionFactory by handing its connection string unchanged to
 * DbConnectionFactory.
 */
using MelneRex.Data;

namespace Authentication
{
    public class AuthenticationDbConnectionFactory : DbConnectionFactory, IAuthenticationDbConnectionFactory
    {
        public AuthenticationDbConnectionFactory(string connectionString) : base(connectionString)
        {
        }
    }
}
