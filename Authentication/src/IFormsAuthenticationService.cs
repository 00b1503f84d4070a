using System.Web;
using System.Web.Security;

namespace Authentication
{
    /// <summary>
    /// Need to implement an IAuthenticationService for login and backoffice systems separately.
    /// </summary>    
    public interface IFormsAuthenticationService
    {
        void SignIn(IAppUser user, bool createPersistentCookie = false);
        /// <summary>
        /// Signs out and redirects to login; returnUrl asks to come back to the current page.
        /// </summary>
        void ForciblySignOutAndRedirect(bool returnUrl = false);
    }
}
