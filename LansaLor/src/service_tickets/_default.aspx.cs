/*
 * Lists a user's service tickets in Telerik grids. Page_Init applies the configured skin to all
 * three grids. Page_Load reads the HIST and CMD query values and points SqlDataSource1 at the main
 * database, using SQL built by ServiceTicket.GetTicketListSql. It then chooses which panel shows:
 * master accounts get the queue, and other users get open or closed tickets. TicketStatusText
 * turns a status code into display text.
 */
using System;
using System.Configuration;
using LansaLor.SWSCore;
using LansaLor.SWSSrv;
using Telerik.Web.UI;

namespace LansaLor.service_tickets
{
    public class _default : AppPageBase
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            // All three grids share the Skin app setting, set during Init so it is in place before
            // the grids render.
            RadGridClosedServiceTickets.Skin = ConfigurationManager.AppSettings["Skin"];
            RadGridOpenServiceTickets.Skin = ConfigurationManager.AppSettings["Skin"];
            RadGridServiceTicketQue.Skin = ConfigurationManager.AppSettings["Skin"];
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            bool bHistory = false; //variable which stores whether to show 'open' or 'history' for the filtering of tickets
            string sCMD = "";
            // History mode is on only when HIST equals 'y' after trimming and ignoring case, so
            // 'HIST= Y ' turns it on; any other value, or none, shows open tickets.
            if (Request.QueryString["HIST"] != null && Request.QueryString["HIST"].ToLower().Trim() == "y")
                bHistory = true;

            if (Request.QueryString["CMD"] != null)
            {
                sCMD = Request.QueryString["CMD"];
                // CMD=NEW hides the open and closed panels; any other CMD value sends the user to
                // the default page and stops.
                if (sCMD == "NEW")
                {
                    this.OpenPanel.Visible = false;
                    this.ClosedPanel.Visible = false;
                }
                else
                {
                    //something else existed in the query string, give the user the defalut page
                    RedirectToDefault(true);
                    return;
                }
            }

            //build the sql statement to select the list of service tickets
            SqlDataSource1.ConnectionString = Database.GetConnStrMain();
            // The SQL depends on history mode and on the user's customer, master account and
            // contact ids.
            SqlDataSource1.SelectCommand = ServiceTicket.GetTicketListSql(bHistory,
                                                                          this.AppUser.Customer_ID,
                                                                          this.AppUser.Master_Account_ID,
                                                                          this.AppUser.Is_Master_Account,
                                                                          this.AppUser.Customer_Contact_ID);

            // Master accounts always see only the queue panel, even with CMD=NEW or HIST=y.
            if (this.AppUser.Is_Master_Account)
            {
                this.QueuePanel.Visible = true;
                this.OpenPanel.Visible = false;
                this.ClosedPanel.Visible = false;
            }
            else
            {
                // With CMD=NEW, a non-master user keeps the open and closed panels hidden as set
                // above, and the queue panel keeps its markup visibility.
                if (sCMD != "NEW")
                {
                    if (bHistory)
                    {
                        this.OpenPanel.Visible = false;
                        this.ClosedPanel.Visible = true;
                        this.QueuePanel.Visible = false;
                    }
                    else
                    {
                        this.OpenPanel.Visible = true;
                        this.ClosedPanel.Visible = false;
                        this.QueuePanel.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Maps SC, CL and RS to text; any other code, including null or empty, reads as 'Open'.
        /// </summary>
        protected static String TicketStatusText(String code)
        {
            string result = "";
            switch (code)
            {
                case "SC":
                    result = "Scheduled";
                    break;
                case "CL":
                    result = "Closed";
                    break;
                case "RS":
                    result = "Resolved";
                    break;
                default:
                    result = "Open";
                    break;
            }
            return result;
        }

        #region Web Form Designer generated code

        protected System.Web.UI.WebControls.Panel OpenPanel;
        protected Telerik.Web.UI.RadGrid RadGridOpenServiceTickets;
        protected System.Web.UI.WebControls.Panel ClosedPanel;
        protected Telerik.Web.UI.RadGrid RadGridClosedServiceTickets;
        protected System.Web.UI.WebControls.Panel QueuePanel;
        protected Telerik.Web.UI.RadGrid RadGridServiceTicketQue;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSource1;

        #endregion Web Form Designer generated code
    }
}
