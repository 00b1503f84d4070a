/*
 * On each load it reads two menu settings into properties for the markup, and both are shown when
 * their keys are missing. It also hides the add-ticket link from master-account users.
 */
using Authentication;
using LansaLor.SWSCore;
using StructureMap;
using System;
using System.Web.UI.HtmlControls;
using Platform = StructureMap.ObjectFactory;

namespace LansaLor.controls
{
    public class nav : System.Web.UI.UserControl
    {
        protected HtmlAnchor hlAddTicket;

        // Properties
        //
        protected bool ShowNewAndManagedCustomerMenuItems { get; set; }

        protected bool ShowAddServiceTicketMenuItem { get; private set;}

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, unlike the main menu.
            var settingsProvider = Platform.GetInstance<IAppSettings>();
            ShowNewAndManagedCustomerMenuItems = settingsProvider.GetBool("ShowNewAndManageCustomerMenuItems", true);
            ShowAddServiceTicketMenuItem = settingsProvider.GetBool("ShowAddServiceTicket", true);

            var currentUser = Platform.GetInstance<IPrincipalSource>().CurrentAppUser;
            // With no current user, the add-ticket link keeps whatever visibility it had, but the
            // settings above are already set.
            if (currentUser == null) return;
            
            hlAddTicket.Visible = !currentUser.Is_Master_Account;
        }
    }
}
