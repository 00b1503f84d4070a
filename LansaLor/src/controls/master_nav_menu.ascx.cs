/*
 * Chooses which main menu links show on the first load. Every link except home starts hidden.
 * Master-account users get customer selection and reports, and the USE_BILLING and USE_SERVICE
 * settings unlock invoices, payment methods and the service queue.
 */
using LansaLor.SWSCore;
using System;
using System.Web.UI.WebControls;
using Platform = StructureMap.ObjectFactory;

namespace LansaLor.controls
{
    public class master_nav_menu : System.Web.UI.UserControl
    {
        protected HyperLink home;
        protected HyperLink invoices;
        protected HyperLink paymentmethods;
        protected HyperLink selcustomer;
        protected HyperLink servicequeue;
        protected HyperLink reports;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request sets visibility; on postbacks this method changes nothing.
            if (this.Page.IsPostBack) return;

            //Hide all menu items by default
            this.invoices.Visible = false;
            this.paymentmethods.Visible = false;
            this.selcustomer.Visible = false;
            this.servicequeue.Visible = false;
            this.reports.Visible = false;

            //Show select customer for master accounts
            var p = Platform.GetInstance<Authentication.IPrincipalSource>().CurrentAppUser;
            // If there is no current app user, both links stay hidden.
            if (p != null && p.Is_Master_Account)
            {
                this.selcustomer.Visible = true;
                this.reports.Visible = true;
            }

            //Check if we show the billing menus
            var appSettings = Platform.GetInstance<IAppSettings>();
            // Each setting defaults to false, so a missing key keeps its links hidden.
            if (appSettings.GetBool("USE_BILLING", false))
            {
                this.invoices.Visible = true;
                this.paymentmethods.Visible = true;
            }

            if (appSettings.GetBool("USE_SERVICE", false))
            {
                this.servicequeue.Visible = true;
            }
        }
    }
}
