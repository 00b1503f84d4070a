// Stand-ins for Telerik's RadAjaxManager, RadAjaxPanel and RadAjaxLoadingPanel (Telerik.Web.UI is not served).
// With no Telerik AJAX here the page posts back in full: the manager renders nothing, the panel is a plain
// <div> around its content, and the loading panel stays hidden.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [NonVisualControl]
    public class RadAjaxManager : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
        }
    }

    public class RadAjaxPanel : Panel
    {
        public string LoadingPanelID
        {
            get { return (string)ViewState["LoadingPanelID"] ?? ""; }
            set { ViewState["LoadingPanelID"] = value; }
        }
    }

    public class RadAjaxLoadingPanel : Panel
    {
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
        }
    }
}
