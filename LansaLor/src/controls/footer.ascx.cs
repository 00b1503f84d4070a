using System;
using System.Web.UI.WebControls;

namespace LansaLor.controls
{
    public class footer : FooterBase
    {
        protected Panel foot;
        protected Panel PerennialScriptPanel;

        // Methods
        //
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
