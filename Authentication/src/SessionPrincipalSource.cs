/*
 * Keeps the signed-in AppPrincipal in the session under "AppUser" and copies the latest principal
 * onto the HTTP context and the thread.
 */
using System.Security.Principal;
using System.Web;

namespace Authentication
{
    public class SessionPrincipalSource : IPrincipalSource
    {
        private readonly HttpContextBase _Context;
        private readonly HttpSessionStateBase _Session;
        private readonly IThreadPrincipal _Thread;

        public SessionPrincipalSource(HttpContextBase context, HttpSessionStateBase session, IThreadPrincipal thread)
        {
            _Context = context;
            _Session = session;
            _Thread = thread;
        }

        /// <summary>
        /// The session value wins; without it, the thread principal is used.
        /// </summary>
        public virtual IPrincipal CurrentPrincipal => _Session["AppUser"] as IPrincipal ?? _Thread.CurrentPrincipal;
        public virtual AppPrincipal CurrentAppUser => _Session["AppUser"] as AppPrincipal;

        public void UpdatePostAuthenticationPrincipal(IPrincipal principal)
        {
            var user = principal ?? new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);

            _Context.User = _Thread.CurrentPrincipal = user;
            // Any principal that is not an AppPrincipal stores null, which signs the session out.
            // Context and thread still get the given principal, or an empty-named one for null.
            _Session["AppUser"] = principal as AppPrincipal;
        }
    }
}
