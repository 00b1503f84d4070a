using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Security;

namespace Authentication
{
    /// <summary>
    /// Provides hooks for working directly with the Forms Authentication cookie.
    /// </summary>
    public class FormsAuthenticationCookieWrapper : IFormsAuthenticationCookie
    {
        private readonly Func<HttpResponseBase> _GetResponse;
        private readonly Func<HttpRequestBase> _GetRequest;
        private readonly JavaScriptSerializer _Serializer;

        public FormsAuthenticationCookieWrapper( Func<HttpResponseBase> getResponse, Func<HttpRequestBase> getRequest )
        {
            _GetResponse = getResponse;
            _GetRequest = getRequest;
            _Serializer = new JavaScriptSerializer();
        }

        /// <summary>
        /// Caches the serialized <paramref name="userToCache"/> in an authentication cookie.
        /// </summary>
        /// <param name="userToCache">The user to cache.</param>
        /// <param name="createPersistentCookie">if set to <c>true</c> [create persistent cookie].</param>
        public void SetAuthCookie(IAppUser userToCache, bool createPersistentCookie)
        {
            // The password is blanked on a copy, so it never goes into the cookie and the caller's
            // user is left as it was.
            var convertedUser = new AppUser( userToCache ) { Account_PWD = string.Empty };
            // The serialized user rides in the ticket UserData; the lifetime follows the Forms
            // Authentication timeout, rounded down to whole minutes.
            var authenticationTicket = new FormsAuthenticationTicket(
                1,
                userToCache.Account_Name,
                DateTime.Now,
                DateTime.Now.AddMinutes((int)FormsAuthentication.Timeout.TotalMinutes),
                createPersistentCookie,
                _Serializer.Serialize( convertedUser ) );
            var encodedAuthTicket = FormsAuthentication.Encrypt(authenticationTicket);
            // HttpOnly keeps the cookie away from client-side script.
            var authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encodedAuthTicket)
            {
                HttpOnly = true
            };

            // Without a set expiry the browser treats it as a session cookie and drops it when
            // closed.
            if (createPersistentCookie)
            {
                authCookie.Expires = authenticationTicket.Expiration;
            }

            _GetResponse.Invoke().Cookies.Add(authCookie);
        }

        /// <summary>
        /// Gets the current authentication cookie.
        /// </summary>
        /// <returns>
        /// A cookie object, <c>null</c> if the current authentication cookie doesn't exist.
        /// </returns>
        public HttpCookie GetCurrentAuthCookie()
        {
            return _GetRequest.Invoke().Cookies[FormsAuthentication.FormsCookieName];
        }

        /// <summary>
        /// Destroys the current authentication cookie.
        /// </summary>
        /// <remarks>
        /// Wrapper for <code>FormsAuthentication.SignOut()</code>
        /// </remarks>
        // ReSharper disable once UnusedMember.Global
        public void RemoveAuthCookie()
        {
            FormsAuthentication.SignOut();
        }

        /// <summary>
        /// Recasts the authentication cookie back into its serailized user object.
        /// </summary>
        /// <returns>An <code>AppUser</code> object, or null</returns>
        public AppUser GetAppUserFromAuthenticationCookie()
        {
            var authCookie = _GetRequest.Invoke().Cookies[FormsAuthentication.FormsCookieName];

            if (authCookie == null || string.IsNullOrEmpty(authCookie.Value))
                return null;

            // Decrypt throws or gives null for a ticket that cannot be read; such a ticket, or one
            // that has expired, yields no user.
            FormsAuthenticationTicket authenticationTicket;
            try
            {
                authenticationTicket = FormsAuthentication.Decrypt(authCookie.Value);
            }
            catch (Exception)
            {
                return null;
            }

            if (authenticationTicket == null || authenticationTicket.Expired)
                return null;

            return _Serializer.Deserialize<AppUser>(authenticationTicket.UserData);
        }
    }
}
