using System.Web;
using System.Web.Security;

namespace Authentication
{
    /// <summary>
    /// Need to implement an IFormsAuthenicationCookie for login and backoffice systems separately.
    /// </summary>    
    public interface IFormsAuthenticationCookie
    {
        /// <summary>
        /// Stores the user in the forms sign-in cookie; a persistent cookie survives browser
        /// restarts.
        /// </summary>
        void SetAuthCookie(IAppUser userToCache, bool createPersistentCookie);

        void RemoveAuthCookie();

        HttpCookie GetCurrentAuthCookie();

        /// <summary>
        /// Rebuilds the user from the current sign-in cookie.
        /// </summary>
        AppUser GetAppUserFromAuthenticationCookie(); 
    }
}
