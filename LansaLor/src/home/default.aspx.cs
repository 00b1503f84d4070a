/*
 * On first load, puts the MessageWelcome setting into the message label and hides the label when
 * the setting is empty or missing.
 */
using LansaLor.SWSCore;
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Platform = StructureMap.ObjectFactory;

namespace LansaLor.home
{
    public class _default : AppPageBase
    {
        protected HtmlGenericControl SystemMessageDiv;
        protected Label lblMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack) return;

            var settingsProvider = Platform.GetInstance<IAppSettings>();
            lblMessage.Text = settingsProvider.GetString("MessageWelcome", "");
            lblMessage.Visible = !string.IsNullOrEmpty(lblMessage.Text);
        }
    }
}
