// Stand-in for AjaxControlToolkit.ToolkitScriptManager (the toolkit is not served): the plain ASP.NET AJAX
// ScriptManager does its work here.
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : ScriptManager
    {
    }
}
