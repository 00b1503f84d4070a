/*
 * Code-behind for a header with the same panel, image and labels as the logo control. Its empty
 * Page_Load leaves display to the markup.
 */
using System;
using System.Web.UI.WebControls;

namespace LansaLor.controls
{
    public class outside_Header : System.Web.UI.UserControl
    {
        protected Panel pnlMain;
        protected Image company_logo1;
        protected Label QualelixLabel;
        protected Label lblQualelix;
        protected Label lblWeb;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
