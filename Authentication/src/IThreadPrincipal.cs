using System.Security.Principal;
using System.Threading;

namespace Authentication
{
    /// <summary>
    /// Thread.CurrentPrincipal wrapper. Allows us to inject Thread.CurrentPrincipal
    /// into other components that don't have direct access and rely on generic IPrincipal
    /// </summary>
    public interface IThreadPrincipal
    {
        /// <summary>
        /// Settable so the principal can be replaced in tests or by other components.
        /// </summary>
        IPrincipal CurrentPrincipal { get; set; }
    }
}
