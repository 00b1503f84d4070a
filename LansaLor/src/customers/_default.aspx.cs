/*
 * Customer page for a master account. A grid lists the master's sub-account systems, and choosing
 * a customer (by the id query string or a grid select command) fills an account summary and stores
 * the customer number in a hidden field. Tab link buttons hide every panel, show one and rebind
 * its data. The ledger data and the new-note insert both read the stored customer number.
 * Page_Init applies skins once, while Page_Load reassigns connection strings and the sub-account
 * query on every request before its first-load-only steps.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using LansaLor.SWSSrv;
using LansaLor.SWSCore;
using Telerik.Web.UI;
using StructureMap;
using Database = LansaLor.SWSCore.Database;
using MelneRex;
using LansaLor.MSReports;

namespace LansaLor
{
    namespace customers
    {
        public partial class _default : SWSCore.AppPageBase
        {
            protected void Page_Init(object sender, EventArgs e)
            {
                // Skins are applied from the Skin app setting only on the first request.
                if (Page.IsPostBack)
                {
                    return;
                }

                RadGridPaidInvoices.Skin = ConfigurationManager.AppSettings["Skin"];
                radIOpen.Skin = ConfigurationManager.AppSettings["Skin"];
                radIPaid.Skin = ConfigurationManager.AppSettings["Skin"];
                radLedger.Skin = ConfigurationManager.AppSettings["Skin"];
                radNotes.Skin = ConfigurationManager.AppSettings["Skin"];
                radPayments.Skin = ConfigurationManager.AppSettings["Skin"];
                radRecurring.Skin = ConfigurationManager.AppSettings["Skin"];
                radTClosed.Skin = ConfigurationManager.AppSettings["Skin"];
                radTOpen.Skin = ConfigurationManager.AppSettings["Skin"];
                radContacts.Skin = ConfigurationManager.AppSettings["Skin"];
            }
            protected void Page_Load(object sender, EventArgs e)
            {
                RequireMaster();
                // Connection strings and the sub-account query are assigned before the postback
                // check. That way, data sources bound during postback events such as tab clicks
                // still have them.
                var connStr = Database.GetConnStrMain();
                this.sqlNotes.ConnectionString = connStr;
                this.sqlIOpen.ConnectionString = connStr;
                this.sqlIPaid.ConnectionString = connStr;
                this.sqlPayments.ConnectionString = connStr;
                this.sqlRecurring.ConnectionString = connStr;
                this.sqlContacts.ConnectionString = connStr;
                this.sqlTOpen.ConnectionString = connStr;
                this.sqlTClosed.ConnectionString = connStr;
                SqlDataSource1.ConnectionString = connStr;
                // The select text is rebuilt on each request from the current user's master
                // account and the two visibility settings.
                SqlDataSource1.SelectCommand = _GetSelectCommandTextForNonCancelledSubAccountCustomers();
                if (Page.IsPostBack)
                {
                    return;
                }
                // A non-empty id query string opens that customer directly on first load.
                if (!Page.IsPostBack && !string.IsNullOrEmpty(Request.QueryString["id"]))
                {
                    _TryLoadCustomer();
                }
                // Each row stays visible only when its setting equals true, ignoring case; any
                // other value hides it.
                if (ConfigurationManager.AppSettings["USE_SERVICE"].ToLower() != "true")
                {
                    trTickets.Visible = false;
                }
                if (ConfigurationManager.AppSettings["USE_BILLING"].ToLower() != "true")
                {
                    trInvoices.Visible = false;
                }
            }
            /// <summary>
            /// Only LansaLorException is caught; it is reported through AppErrors and the user is
            /// redirected to the default page. Any other exception propagates.
            /// </summary>
            private void _TryLoadCustomer()
            {
                try
                {
                    // this API can only accept unencoded values when passed as the 'id' query string parameter.
                    // we could strictly use this encoding/decoding method on our hrefs and form actions,
                    // but we can't depend on users not accidentally passing unencoded values directly.
                    var id = Uri.UnescapeDataString(Request.QueryString["id"].ToStringOrDefault());
                    this.LoadCustomer(id);
                }
                catch (LansaLorException x)
                {
                    AppErrors.HandleError(x);
                    RedirectToDefault(true);
                }
            }
            /// <summary>
            /// Reads one customer row through CSQLBuilder.CustomerSQL and builds lblCustNum as
            /// HTML. It starts with the customer number, then appends each non-empty billing field
            /// HTML-encoded, with line breaks around name, address and phone lines and commas
            /// before state and ZIP. For example, city Springfield, state IL and ZIP 12345 render
            /// as "Springfield ,IL ,12345". If no row is found, the labels keep their earlier text
            /// and the panel is still shown.
            /// </summary>
            protected void fillAccountDetails(string ID)
            {
                using (SqlConnection conn = Database.GetConnMain())
                {
                    using (SqlCommand commCustomerSQL = new SqlCommand(CSQLBuilder.CustomerSQL(ID), conn))
                    {
                        // The command's Connection is conn, so disposing the outer using closes
                        // it.
                        commCustomerSQL.Connection.Open();
                        using (SqlDataReader customerReader = commCustomerSQL.ExecuteReader())
                        {
                            if (customerReader.Read())
                            {
                                // Each field is tested after ToString, so DBNull and empty values
                                // are skipped alike.
                                lblCustNum.Text = customerReader["Customer_Number"].ToString();
                                if (!string.IsNullOrEmpty(customerReader["Bill_Name"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "<br />" + Server.HtmlEncode(customerReader["Bill_Name"].ToString());
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_Address1"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "<br />" + Server.HtmlEncode(customerReader["Bill_Address1"].ToString());
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_Address2"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "<br />" + Server.HtmlEncode(customerReader["Bill_Address2"].ToString());
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_City"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "<br />" + Server.HtmlEncode(customerReader["Bill_City"].ToString()) + " ";
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_State"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "," + Server.HtmlEncode(customerReader["Bill_State"].ToString()) + " ";
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_ZipCode"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "," + Server.HtmlEncode(customerReader["Bill_ZipCode"].ToString());
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_ZIP4"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "-" + Server.HtmlEncode(customerReader["Bill_ZIP4"].ToString());
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_Phone1"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "<br />" + Server.HtmlEncode(customerReader["Bill_Phone1"].ToString());
                                }
                                if (!string.IsNullOrEmpty(customerReader["Bill_Phone2"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "<br />" + Server.HtmlEncode(customerReader["Bill_Phone2"].ToString());
                                }
                                if (!string.IsNullOrEmpty(customerReader["Master_Account"].ToString()))
                                {
                                    lblCustNum.Text = lblCustNum.Text + "<br /><b>Master Account:</b>" + Server.HtmlEncode(customerReader["Master_Account"].ToString());
                                }
                                // Both amounts are parsed with double.Parse and formatted as
                                // currency in the current culture. A DBNull converts to an empty
                                // string, which double.Parse rejects with a FormatException.
                                lblCurrentBalDue.Text = double.Parse(customerReader["Net_Due"].ToString()).ToString("C");
                                lblActiveRMR.Text = double.Parse(customerReader["Total_RMR"].ToString()).ToString("C");
                                lblCustType.Text = customerReader["Customer_Type"].ToString();
                                // Credit Card wins when both Auto_CC and Auto_ACH are Y, and only
                                // an exact uppercase Y counts.
                                if (customerReader["Auto_CC"].ToString() == "Y")
                                {
                                    lblAutoPay.Text = "Credit Card";
                                }
                                else if (customerReader["Auto_ACH"].ToString() == "Y")
                                {
                                    lblAutoPay.Text = "ACH";
                                }
                                else
                                {
                                    lblAutoPay.Text = "No";
                                }
                                // N/A or an empty status shows as Current; any other value is
                                // shown as stored.
                                if (customerReader["Collection_Status"].ToString() == "N/A" || customerReader["Collection_Status"].ToString() == "")
                                {
                                    lblCollectionStatus.Text = "Current";
                                }
                                else
                                {
                                    lblCollectionStatus.Text = customerReader["Collection_Status"].ToString();
                                }
                                lblCustomerBranch.Text = customerReader["CustomerBranch"].ToString();
                                // CANC adds the cancel date when present, AR and ANR map to
                                // readable names, and every other code shows Other.
                                if (customerReader["Customer_Status"].ToString() == "CANC")
                                {
                                    if (customerReader["Cancel_Date"] != System.DBNull.Value)
                                    {
                                        // Cancel_Date is cast to DateTime and shown in the current
                                        // culture's short date pattern.
                                        lblCustomerStatus.Text = "Cancelled - " + ((DateTime)customerReader["Cancel_Date"]).ToShortDateString();
                                    }
                                    else
                                    {
                                        lblCustomerStatus.Text = "Cancelled";
                                    }
                                }
                                else if (customerReader["Customer_Status"].ToString() == "AR")
                                {
                                    lblCustomerStatus.Text = "Active Recurring";
                                }
                                else if (customerReader["Customer_Status"].ToString() == "ANR")
                                {
                                    lblCustomerStatus.Text = "Active Non-Recurring";
                                }
                                else
                                    lblCustomerStatus.Text = "Other";
                            }
                        }
                    }
                }
                pnlCustomerDetails.Visible = true;
            }

            /// <summary>
            /// Only CMD_Select commands load a customer. The command argument is treated as the
            /// customer number.
            /// </summary>
            protected void RadGridPaidInvoices_ItemCommand(object source, GridCommandEventArgs e)
            {
                if (e.CommandName != "CMD_Select")
                {
                    return;
                }

                var id = e.CommandArgument.ToString();
                LoadCustomer(id);
            }

            /// <summary>
            /// Shared by the query-string path and the grid select command. The order is: point the
            /// new-ticket link at the customer, fill the details, remember the id, then expand the
            /// account section and collapse the overview.
            /// </summary>
            private void LoadCustomer(string id)
            {
                // The id is escaped so characters such as & or spaces can't break the ticket
                // page's query string.
                this.lbTNew.NavigateUrl = "~/service_tickets/_create.aspx?id="
                + Uri.EscapeDataString(id)
                + "&hidenav=y";
                this.fillAccountDetails(id);
                // Later postbacks read the selected customer from this hidden field, for example
                // the ledger load and the add-note lookup by Customer_Number.
                hfCustomerNum.Value = id;
                // Collapsed and ClientState are set together for each extender so both carry the
                // same open or closed value.
                this.cpeAccount.Collapsed = false;
                this.cpeAccount.ClientState = "false";
                this.cpeOverview.Collapsed = true;
                this.cpeOverview.ClientState = "true";
            }
            protected void radLedger_DataBound(object sender, EventArgs e)
            {

            }

            /// <summary>
            /// Builds the sub-account grid query by inserting the master account id as text into
            /// the WHERE clause. Master account 1 is excluded, and the two helpers append optional
            /// filters. With both settings absent, only the cancelled filter is added, because the
            /// inactive setting defaults to showing. With ShowCancelledSubAccounts false and the
            /// inactive setting false, both AND clauses are added.
            /// </summary>
            private string _GetSelectCommandTextForNonCancelledSubAccountCustomers()
            {
                var appSettings = ObjectFactory.GetInstance<IAppSettings>();
                return @"
SELECT cu.Customer_Number AS CustomerNumber, st.Business_Name AS CustomerName, st.Address_1 AS SiteAddress, st.GE1_Description AS SiteCity, 
st.GE2_Short AS SiteState, st.GE3_Description AS SitePostal, sys.Alarm_Account AS AlarmAccount, 
sys.Customer_System_Id, sys.Customer_Id, sys.Customer_Site_Id
FROM AR_Customer_System sys 
INNER JOIN AR_Customer cu ON sys.Customer_Id = cu.Customer_Id 
INNER JOIN AR_Customer_Site st ON sys.Customer_Site_Id = st.Customer_Site_Id
WHERE (cu.Master_Account_Id = " + AppUser.Master_Account_ID.ToString() + ") AND (cu.Master_Account_Id <> 1) " + _FilterCancelledAccounts(appSettings) + _FilterInactiveCustomerAccounts(appSettings) + @"
ORDER BY customer_number, business_name";
            }

            private static string _FilterInactiveCustomerAccounts(IAppSettings settings)
            {
                // When the setting is absent, inactive accounts are shown. Hiding them requires
                // both the system and the site to be not marked Y.
                if (settings.GetBool(WebConstants.ShowInactiveCustomerAccountsKey, true))
                {
                    return string.Empty;
                }

                return " AND (sys.Inactive <> 'Y' AND st.Inactive <> 'Y') ";
            }

            private static string _FilterCancelledAccounts(IAppSettings settings)
            {
                var showCancelledSubAccounts = settings.GetBool("ShowCancelledSubAccounts", false);
                // Customer status id 3 is excluded unless ShowCancelledSubAccounts is true; it
                // defaults to false.
                return !showCancelledSubAccounts ? " AND (cu.Customer_Status_Id <> 3) " : string.Empty;
            }

            #region Tabs

            /// <summary>
            /// Each tab click handler below calls this before showing its own panel, so only that
            /// panel stays visible.
            /// </summary>
            protected void hidePanels()
            {
                pnlContacts.Visible = false;
                pnlIOpen.Visible = false;
                pnlIPaid.Visible = false;
                pnlLedger.Visible = false;
                pnlNotes.Visible = false;
                pnlPayments.Visible = false;
                pnlRecurring.Visible = false;
                pnlTClosed.Visible = false;
                pnlTOpen.Visible = false;
            }

            protected void lbIOpen_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                pnlIOpen.Visible = true;
                sqlIOpen.DataBind();
            }

            protected void lbIPaid_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                pnlIPaid.Visible = true;
                sqlIPaid.DataBind();
            }

            protected void lbPayments_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                pnlPayments.Visible = true;
                sqlPayments.DataBind();
            }

            /// <summary>
            /// The ledger grid is rebound instead of a data source; its rows come from
            /// _HandleLedgerNeedsDataSource.
            /// </summary>
            protected void lbLedger_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                pnlLedger.Visible = true;
                radLedger.Rebind();
            }

            protected void lbTOpen_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                pnlTOpen.Visible = true;
                // These two tabs set the connection string again before binding, the same value
                // Page_Load already assigned.
                sqlTOpen.ConnectionString = Database.GetConnStrMain();
                sqlTOpen.DataBind();
            }

            protected void lbTClosed_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                pnlTClosed.Visible = true;
                sqlTClosed.ConnectionString = Database.GetConnStrMain();
                sqlTClosed.DataBind();
            }

            protected void lbCView_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                pnlContacts.Visible = true;
                sqlContacts.DataBind();
            }

            protected void lbRecurring_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                this.pnlRecurring.Visible = true;
                sqlRecurring.DataBind();
            }

            protected void lbCustomerNotes_Click(object sender, EventArgs e)
            {
                this.hidePanels();
                this.pnlNotes.Visible = true;
                radNotes.Rebind();
            }

            /// <summary>
            /// Looks up the internal Customer_Id for the stored customer number, then inserts the
            /// note through the Customer_Notes_ADD procedure. The site, system and access values
            /// are fixed at 1, and the current user and time are passed as text. If no customer
            /// matches, Customer_Id is passed as an empty string.
            /// </summary>
            protected void lbAddNote_Click(object sender, EventArgs e)
            {
                var sql = new SqlDataSource { ConnectionString = Database.GetConnStrMain() };

                sql.SelectParameters.Add("ID", hfCustomerNum.Value);
                sql.SelectCommand = "SELECT Customer_Id FROM AR_Customer WHERE Customer_Number = @ID ";

                // Select runs the query immediately, and only the first row's first column is
                // read.
                var dv = sql.Select(DataSourceSelectArguments.Empty);
                var en = dv.GetEnumerator();
                string a_cust_id = "";
                if (en.MoveNext())
                {
                    a_cust_id = ((DataRowView)en.Current)[0].ToString();
                }

                // A new data source is created for each click, and only its InsertCommand is used.
                var sqlInsert = new SqlDataSource
                {
                    ConnectionString = Database.GetConnStrMain(),
                    InsertCommand = "Customer_Notes_ADD",
                    InsertCommandType = SqlDataSourceCommandType.StoredProcedure
                };
                sqlInsert.InsertParameters.Clear();
                sqlInsert.InsertParameters.Add("Customer_Id", a_cust_id);
                sqlInsert.InsertParameters.Add("Customer_Site_Id", "1");
                sqlInsert.InsertParameters.Add("customer_sys_Id", "1");
                sqlInsert.InsertParameters.Add("Notes", txtNote.Text);
                sqlInsert.InsertParameters.Add("Username", AppUser.Full_Name.ToString());
                // Timestamp and Edit_Date are the server's local time converted with ToString, so
                // their format follows the server culture.
                sqlInsert.InsertParameters.Add("timestamp", System.DateTime.Now.ToString());
                sqlInsert.InsertParameters.Add("access_lvl", "1");
                sqlInsert.InsertParameters.Add("edit_usercode", "Web: " + AppUser.Full_Name.ToString());
                sqlInsert.InsertParameters.Add("Edit_Date", System.DateTime.Now.ToString());
                sqlInsert.InsertParameters.Add("Customer_Notes_Id", "0");

                sqlInsert.Insert();
                // Clears the input and rebinds the notes grid after the insert.
                txtNote.Text = "";
                radNotes.Rebind();
            }

            protected void btnCancel_Click(object sender, EventArgs e)
            {
                // Only clears the note text; nothing is saved.
                txtNote.Text = "";
            }

            #endregion Tabs

            /// <summary>
            /// Loads ledger rows for the customer number held in hfCustomerNum.
            /// CalculateRunningTotal runs on that data before it becomes the grid's DataSource, so
            /// the grid binds rows that already have their totals.
            /// </summary>
            protected void _HandleLedgerNeedsDataSource(object sender, GridNeedDataSourceEventArgs e)
            {
                var id = hfCustomerNum.Value;
                var ledger = new CustomerLedger();
                var ledgerData = ledger.GetData(id);
                ledger.CalculateRunningTotal(ledgerData);
                this.radLedger.DataSource = ledgerData;
            }
        }
    }
}
