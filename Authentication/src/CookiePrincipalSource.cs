/*
 * Supplies the request's principal from the forms-authentication cookie: on first use it rebuilds
 * an AppPrincipal from the ticket's user data and caches it for later reads. When there is no
 * cookie or no user, an anonymous GenericPrincipal with no roles stands in.
 */
using System.Security.Principal;
using System.Web;

namespace Authentication
{
    public class CookiePrincipalSource : IPrincipalSource
    {
        private readonly IFormsAuthenticationCookie _AuthCookie;
        private readonly HttpContextBase _Context;
        private readonly IThreadPrincipal _Thread;
        /// <summary>
        /// Per-instance cache; while it is null, the next access reads the cookie again.
        /// </summary>
        private AppPrincipal _Principal;

        public AppPrincipal CurrentAppUser
        {
            get
            {
                if (_Principal != null)
                    return _Principal;

                if (_AuthCookie.GetCurrentAuthCookie() == null)
                    return null;

                var user = _AuthCookie.GetAppUserFromAuthenticationCookie();

                return user == null
                    ? null
                    : _Principal = new AppPrincipal(user);
            }
        }

        public CookiePrincipalSource(IFormsAuthenticationCookie authCookie, HttpContextBase context, IThreadPrincipal thread)
        {
            _AuthCookie = authCookie;
            _Context = context;
            _Thread = thread;
        }

        public IPrincipal CurrentPrincipal
        {
            get => (IPrincipal)CurrentAppUser ?? _GetDefaultPrincipal();
            set
            {
                // Assigning an AppPrincipal changes nothing; any other value, including null,
                // clears the cache.
                if (!(value is AppPrincipal))
                    _Principal = null;
            }
        }

        private static GenericPrincipal _GetDefaultPrincipal()
        {
            return new GenericPrincipal(new GenericIdentity("Anonymous"), new string[0]);
        }

        public void UpdatePostAuthenticationPrincipal(IPrincipal principal)
        {
            _Principal = principal as AppPrincipal;
            var user = principal ?? _GetDefaultPrincipal();

            // Context and thread get the same object, with null replaced by the anonymous
            // principal; only an AppPrincipal is cached.
            _Context.User = _Thread.CurrentPrincipal = user;
        }
    }
}
