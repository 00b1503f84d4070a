using MelneRex.Data;

namespace Authentication
{
    /// <summary>
    /// Connection factory for the database that holds the web accounts.
    /// </summary>
    public interface IAuthenticationDbConnectionFactory : IDbConnectionFactory
    {
    }
}
