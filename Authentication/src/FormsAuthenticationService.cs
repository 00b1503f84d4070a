/*
 * Ties sign-in and sign-out together. SignIn writes the ticket cookie and then updates the
 * principal source, while a forced sign-out abandons the session, removes the cookie and redirects
 * to the login page.
 */
using System.Web;

namespace Authentication
{
    /// <seealso cref="Authentication.IFormsAuthenticationService" />
    public class FormsAuthenticationService : IFormsAuthenticationService
    {
        private readonly IPrincipalSource _PrincipalSource;
        private readonly IFormsAuthenticationCookie _AuthCookie;
        private readonly ILoginRedirectWrapper _Login;
        private readonly HttpSessionStateBase _Session;

        public FormsAuthenticationService( HttpSessionStateBase session, IPrincipalSource principalSource, IFormsAuthenticationCookie authCookie, ILoginRedirectWrapper login )
        {
            _Session = session;
            _PrincipalSource = principalSource;
            _AuthCookie = authCookie;
            _Login = login;
        }

        public void SignIn(IAppUser user, bool createPersistentCookie = false)
        {
            _AuthCookie.SetAuthCookie(user, createPersistentCookie);

            // Each sign-in creates a fresh AppPrincipal; an AppUser argument is shared with it
            // rather than copied.
            _PrincipalSource.UpdatePostAuthenticationPrincipal(new AppPrincipal(user));
        }

        public void ForciblySignOutAndRedirect( bool returnUrl )
        {
            _Session.Abandon();

            _AuthCookie.RemoveAuthCookie();

            // The redirect ends the response, so it has to come after the session and cookie
            // cleanup.
            _Login.Redirect( returnUrl );
        }
    }
}
