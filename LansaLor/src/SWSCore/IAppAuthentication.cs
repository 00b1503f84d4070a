/*
 * Signs a user in or out and redirects, returning success as a bool.
 */
namespace LansaLor.SWSCore {
    public interface IAppAuthentication {
        bool SignInAndRedirect(string userName, string password, string returnUrl);
        bool SignOutAndRedirect();
    }
}
