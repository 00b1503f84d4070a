/*
 * Declares a single check that takes an app user and returns a bool.
 */
namespace Authentication
{
    public interface IAuthenticationDataService
    {
        bool Authenticate(IAppUser user);
    }
}
