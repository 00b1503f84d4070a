/*
 * Shows the MessageWelcome app setting in lblMessage and makes the label visible only when that
 * text is not empty.
 */
using System;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace LansaLor
{
    namespace reports
    {
        public partial class _default : SWSCore.AppPageBase
        {
            protected void Page_Load(object sender, EventArgs e)
            {
                lblMessage.Text = ConfigurationManager.AppSettings["MessageWelcome"];
                if (lblMessage.Text != "")
                    lblMessage.Visible = true;
            }
        }
    }
}
