/*
 * Exposes Thread.CurrentPrincipal through IThreadPrincipal, passing reads and writes straight
 * through.
 */
using System.Threading;
using System.Security.Principal;
namespace Authentication
{
    public class ThreadPrincipalWrapper : IThreadPrincipal
    {
        public IPrincipal CurrentPrincipal
        {
            get => Thread.CurrentPrincipal;
            set => Thread.CurrentPrincipal = value;
        }
    }
}
