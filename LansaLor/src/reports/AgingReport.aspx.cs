/*
 * Builds an aging report for the logged-in user's master account on the first request. It reads
 * five bucket headings from the aging setup table to label the grid columns. It then loads each
 * customer's aging row with computed totals and binds it to the grid. A CMD=PRT query string adds
 * a stylesheet link to the page.
 */
using LansaLor.SWSCore;
using Telerik.Web.UI;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Web.UI.HtmlControls;
using MelneRex;

namespace LansaLor
{
    namespace reports
    {
        public partial class AgingReport : SWSCore.AppPageBase
        {
            protected void Page_Load(object sender, EventArgs e)
            {
                String CMD =  "";

                RequireMaster();

                // Headings and data are loaded only on the first request; postbacks return right
                // after RequireMaster.
                if (IsPostBack) return;

                //Sets the Skin for the Reports Grid
                rgCustomers.Skin = ConfigurationManager.AppSettings["Skin"];

                if (Request.QueryString["CMD"] != null)
                {
                    CMD = Request.QueryString["CMD"].ToString();
                }

                // Only the exact value PRT adds the stylesheet; a missing parameter leaves CMD
                // empty.
                if (CMD == "PRT")
                {
                    // Add the CSS file for the except iframe
                    HtmlLink css = new HtmlLink();
                    css.Href = "~/css/HideExceptDiv.css";
                    css.Attributes.Add("rel", "stylesheet");
                    css.Attributes.Add("type", "text/css");
                    this.Controls.Add(css);
                }

                // The connection wrapper is disposed after both queries and the bind.
                using (DbConn pConn = new DbConn())
                {
                    pConn.ConnectionString = SWSCore.Database.GetConnStrMain();

                    // Headings come from the first setup row only, so AR_Setup_Aging needs at
                    // least one row.
                    DataTable dtSetup = new DataTable();

                    //Get the Setup Values for the BEG BAL/CUr/0-30/31-60/61-90/91-180/180+
                    dtSetup = Db.GetDataTableStmt(pConn,
                    @"
                SELECT 
                 Column_One_Heading,
                 Column_Two_Heading,
                 Column_Three_Heading,
                 Column_Four_Heading,
                 Column_Five_Heading
                 FROM AR_Setup_Aging;
                ", null);

                    //Set the Columns to the correct Values.
                    rgCustomers.MasterTableView.GetColumn("Bucket_1").HeaderText = dtSetup.Rows[0].Field<string>("Column_One_Heading");
                    rgCustomers.MasterTableView.GetColumn("Bucket_2").HeaderText = dtSetup.Rows[0].Field<string>("Column_Two_Heading");
                    rgCustomers.MasterTableView.GetColumn("Bucket_3").HeaderText = dtSetup.Rows[0].Field<string>("Column_Three_Heading");
                    rgCustomers.MasterTableView.GetColumn("Bucket_4").HeaderText = dtSetup.Rows[0].Field<string>("Column_Four_Heading");
                    rgCustomers.MasterTableView.GetColumn("Bucket_5").HeaderText = dtSetup.Rows[0].Field<string>("Column_Five_Heading");

                    //Fill the Customers into the Grid.
                    DataTable dtCustomers = new DataTable();

                    // Total is the current balance plus the five buckets. Credits is the negated
                    // sum of unapplied credit, unapplied cash and advance deposits, and NetDue is
                    // Total minus those three. For example, current 100, Bucket_1 50, other
                    // buckets 0 and unapplied cash 30 give Total 150, Credits -30 and NetDue 120.
                    // Aging id 1 is skipped, and the master account is passed as a parameter.
                    dtCustomers = Db.GetDataTableStmt(pConn,
                        @"
                SELECT 
                 Customer_Aging_Id, 
                 c.Customer_Number,
                 c.Customer_Name,
                 Bal_Current,
                 Bucket_1, 
                 Bucket_2, 
                 Bucket_3, 
                 Bucket_4, 
                 Bucket_5,
                 Bal_Current + Bucket_1 + Bucket_2 + Bucket_3 + Bucket_4 + Bucket_5 AS Total,
                 (Bal_Unap_Credit + Bal_Unap_Cash + Bal_Advance_Dep) * -1 AS Credits,
                 Bal_Current + Bucket_1 + Bucket_2 + Bucket_3 + Bucket_4 + Bucket_5 - Bal_Unap_Credit - Bal_Unap_Cash - Bal_Advance_Dep AS NetDue,
                 ca.Date_Last_Aged
                 FROM AR_Customer_Aging ca
                 INNER JOIN AR_Customer c ON (ca.Customer_Id = c.Customer_Id)
                 WHERE ((ca.Customer_Aging_Id <> 1) AND (c.Master_Account_Id = @MasterAccountId));
                ", new Dictionary<string, Object>
                        {
                            {"@MasterAccountId", AppUser.Master_Account_ID }
                        });

                    rgCustomers.DataSource = dtCustomers;
                    rgCustomers.DataBind();
                }

            }
        }
    }
}
