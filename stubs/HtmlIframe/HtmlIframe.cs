// Stand-in for System.Web.UI.HtmlControls.HtmlIframe (.NET 4.5), which Mono 6.8's System.Web lacks: a server-side
// <iframe> whose attributes (src, name, ...) pass through as on any HTML control.
namespace System.Web.UI.HtmlControls
{
    public class HtmlIframe : HtmlContainerControl
    {
        public HtmlIframe()
            : base("iframe")
        {
        }
    }
}
