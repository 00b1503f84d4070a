/*
 * Sends the user to the forms login page, and either path ends the response.
 */
using System.Web;
using System.Web.Security;

namespace Authentication
{
    public class LoginRedirectWrapper : ILoginRedirectWrapper
    {
        private readonly HttpResponseBase _Response;
        public LoginRedirectWrapper( HttpResponseBase response )
        {
            _Response = response;
        }

        public void Redirect( bool returnUrl = false )
        {
            // True lets FormsAuthentication add the current page as the return URL; false goes to
            // the bare login URL.
            if ( returnUrl )
            {
                FormsAuthentication.RedirectToLoginPage();
                _Response.End();
                return;
            }
            _Response.Redirect( FormsAuthentication.LoginUrl, true );
        }
    }
}
