using System;
using System.Web.UI.WebControls;

namespace LansaLor.controls
{
    public class outside_footer : FooterBase
    {
        protected Panel footer;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
