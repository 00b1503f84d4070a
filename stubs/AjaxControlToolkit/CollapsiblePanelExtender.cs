// Stand-in for AjaxControlToolkit.CollapsiblePanelExtender (the toolkit is not served). It shows or hides the
// target control in the browser, toggled by clicks on CollapseControlID/ExpandControlID, and posts the state back
// in a hidden field, so Collapsed and ClientState ("true"/"false") hold the user's choice on the server.
using System;
using System.Collections.Specialized;
using System.Web.UI;

namespace AjaxControlToolkit
{
    [NonVisualControl]
    public class CollapsiblePanelExtender : Control, IPostBackDataHandler
    {
        public string TargetControlID
        {
            get { return (string)ViewState["TargetControlID"] ?? ""; }
            set { ViewState["TargetControlID"] = value; }
        }

        public string CollapseControlID
        {
            get { return (string)ViewState["CollapseControlID"] ?? ""; }
            set { ViewState["CollapseControlID"] = value; }
        }

        public string ExpandControlID
        {
            get { return (string)ViewState["ExpandControlID"] ?? ""; }
            set { ViewState["ExpandControlID"] = value; }
        }

        // Keeps a click on a collapse/expand control (a LinkButton, say) from posting the page back.
        public bool SuppressPostBack
        {
            get { return (bool?)ViewState["SuppressPostBack"] ?? false; }
            set { ViewState["SuppressPostBack"] = value; }
        }

        public bool Collapsed
        {
            get { return (bool?)ViewState["Collapsed"] ?? false; }
            set { ViewState["Collapsed"] = value; }
        }

        public string ClientState
        {
            get { return (string)ViewState["ClientState"] ?? ""; }
            set { ViewState["ClientState"] = value; }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string state = postCollection[postDataKey];
            if (state != "true" && state != "false")
                return false;
            ClientState = state;
            Collapsed = state == "true";
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        /// <summary>
        /// The toggle script goes through the page's ClientScript, so it runs on a page without a
        /// ScriptManager. The toolkit's extender requires one and throws when the page has none.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Collapsing sets the target's display to none at once. The toolkit's extender instead
            // animates the panel's size down to its CollapsedSize, a property this stub does not
            // have.
            string script = string.Format(
                "(function(){{var t=document.getElementById('{0}'),s=document.getElementById('{1}');" +
                "function set(c){{if(t)t.style.display=c?'none':'';s.value=c?'true':'false';}}" +
                "function hook(id,f){{var el=id&&document.getElementById(id);if(el)el.addEventListener('click',function(e){{f();if({4})e.preventDefault();}});}}" +
                "set(s.value=='true');" +
                "if('{2}'=='{3}')hook('{2}',function(){{set(s.value!='true');}});" +
                "else{{hook('{2}',function(){{set(true);}});hook('{3}',function(){{set(false);}});}}}})();",
                _ClientIdOf(TargetControlID), ClientID, _ClientIdOf(CollapseControlID), _ClientIdOf(ExpandControlID),
                SuppressPostBack ? "true" : "false");
            Page.ClientScript.RegisterStartupScript(GetType(), ClientID, script, true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            bool collapsed = ClientState.Length > 0 ? ClientState == "true" : Collapsed;
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, collapsed ? "true" : "false");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        private string _ClientIdOf(string id)
        {
            if (string.IsNullOrEmpty(id))
                return "";
            Control control = NamingContainer.FindControl(id) ?? Page.FindControl(id);
            return control != null ? control.ClientID : id;
        }
    }
}
