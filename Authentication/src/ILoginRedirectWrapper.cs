/*
 * Declares a redirect whose returnUrl flag is false when omitted.
 */
using System.Web;

namespace Authentication
{
    public interface ILoginRedirectWrapper
    {
        void Redirect(bool returnUrl = false);
    }
}
