using System.Security.Principal;

namespace Authentication
{
    /// <summary>
    /// Principal source wrapper to allow injecting another IPrincipal source if needed.
    /// </summary>
    public interface IPrincipalSource
    {
        IPrincipal CurrentPrincipal { get; }

        /// <summary>
        /// Current principal as the portal's own principal type.
        /// </summary>
        AppPrincipal CurrentAppUser { get; }

        /// <summary>
        /// Replaces the principal after authentication has run for the request.
        /// </summary>
        void UpdatePostAuthenticationPrincipal(IPrincipal principal);
    }
}
