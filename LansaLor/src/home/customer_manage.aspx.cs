/*
 * Lets a signed-in user manage the customers linked to their web account and lists the web
 * accounts of their current customer, with activate and deactivate links. Page_Load redirects home
 * when the ShowNewAndManageCustomerMenuItems setting is off. It sets the data source connection on
 * every request and binds the account grid only on first load. rgCustomers_ItemCommand first
 * resolves the chosen customer number within the user's own customer list. Selecting a customer
 * rewrites WS_Account and AppUser and signs in again. Deleting one removes its list row, any site
 * contact and the customer contact, then reloads the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

using LansaLor.SWSCore;
using MelneRex;
using Authentication;
using StructureMap;
using System.Data;

namespace LansaLor.home
{
    public partial class customer_manage : AppPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            var settings = ObjectFactory.GetInstance<IAppSettings>();

            // Return to default if setting not on
            if (!settings.GetBool("ShowNewAndManageCustomerMenuItems", true)) {
                RedirectToDefault(true);
                return;
            }

            // This runs before the postback check, so sqlCustomers also has its connection on
            // postbacks.
            sqlCustomers.ConnectionString = Database.GetConnStrMain();

            if (Page.IsPostBack) return;
            rgCustomers.Skin = settings.GetString("Skin", "");
            
            // Stash AppUser Account.Id in page so that AppUserId could be 
            // correctly partial bound from OnNeedDataSource event.
            hfAccount_Id.Value = AppUser.Account_ID.ToString();


            // UsersGrid takes the same skin as rgCustomers, which defaults to an empty string.
            UsersGrid.Skin = rgCustomers.Skin;
            var service = ObjectFactory.GetInstance<IWsAccountDataService>();
            UsersGrid.DataSource = service.GetCustomerAccounts(AppUser.Customer_ID);
            UsersGrid.DataBind();
        }

        protected string ActiveLabel
        {
            get { return Resource1.ActiveLabel; }
        }

        protected string InactiveLabel
        {
            get { return Resource1.InactiveLabel; }
        }

        protected string ActivateLink
        {
            get { return Resource1.ActivateLink; }
        }

        protected string DeactivateLink
        {
            get { return Resource1.DeactivateLink; }
        }

        protected string SetInactiveUrl
        {
            get { return Page.ResolveUrl("~/UserAccount/SetInactive"); }
        }

        /// <summary>
        /// Returns "-" for a null account. Otherwise it returns a span with the Inactive or Active
        /// resource label, plus any title from _GetLabelTitle.
        /// </summary>
        protected string GetActiveLabel(WebAccount account)
        {
            if (account == null) {
                return "-";
            }

            var result = account.Inactive ? InactiveLabel : ActiveLabel;
            return "<span class=\"active-label\"" + _GetLabelTitle(account) + ">"
                + result
                + "</span>";
        }

        /// <summary>
        /// Adds a title only when both InactivatedBy and DateInactivated are set. The text is the
        /// name, a space and the date in the current culture's short format,
        /// HTML-attribute-encoded.
        /// </summary>
        string _GetLabelTitle(WebAccount account)
        {
            var shouldReturnEmptyString = string.IsNullOrEmpty(account.InactivatedBy) 
                || !account.DateInactivated.HasValue;
            
            if (shouldReturnEmptyString) {
                return string.Empty;
            }

            return " title=\"" + HttpUtility.HtmlAttributeEncode(account.InactivatedBy + " " + account.DateInactivated.Value.ToShortDateString()) + "\"";
        }

        /// <summary>
        /// The current user's own row gets no link, so they cannot toggle their own account here.
        /// Inactive rows show ActivateLink and active rows show DeactivateLink. The row id goes in
        /// data-account-id.
        /// </summary>
        protected string GetActiveLink(bool inactive, int rowAccountId)
        {
            var result = !inactive ? DeactivateLink : ActivateLink;
            if (rowAccountId == AppUser.Account_ID) {
                return string.Empty;
            }
            return " <a href=\"#\" class=\"activate-link\" data-account-id=\""
                        + rowAccountId + "\">" + result + "</a>";  
        }

        protected void rgCustomers_ItemCommand(object source, GridCommandEventArgs e)
        {
            var details = new DbConn();
            details.ConnectionString = Database.GetConnStrMain();

            // The connection is created before the using block but disposed by it, which covers
            // every early return below.
            using (details) {
                var custNum        = ((CommandEventArgs)e).CommandArgument.ToString();
                var custId         = 0;
                var custContactId  = 0;

                // Get the user's current customer ID & customer contact ID                
                const string sql =
                    "SELECT c.Customer_Id, cl.Customer_Contact_Id " +
                    "FROM AR_Customer c " +
                    "INNER JOIN WS_CustomerList cl ON cl.Customer_Id = c.Customer_Id " +
                    "WHERE (Customer_Number = @Customer_Number) AND" +
                    "      (Account_Id = @Account_Id);";

                // Matching on the current user's Account_Id means a customer number outside their
                // own list returns no row, and the command then does nothing.
                var sqlParams =
                    new Dictionary<string, object>
                    {
                        {"@Customer_Number", custNum},
                        {"@Account_Id", AppUser.Account_ID}
                    };
                
                var dt = Db.GetDataTableStmt(details, sql, sqlParams);
                if (dt.Rows.Count == 0) return;

                // Only the first matching row is used.
                custId = dt.Rows[0].Field<int>("Customer_Id");
                custContactId = dt.Rows[0].Field<int>("Customer_Contact_Id");

                switch (((CommandEventArgs)e).CommandName)
                {
                    // Stores the new customer and contact on the user's WS_Account row, copies
                    // them into AppUser, then calls SignIn with the updated AppUser before
                    // redirecting.
                    case "CMD_CustSelect":
                        //Set the login to point to new customer
                        Db.Update(details, "WS_Account", 
                            new Db.DbCol("Account_Id", AppUser.Account_ID),
                            new Db.DbCol("Customer_Id", custId), 
                            new Db.DbCol("Customer_Contact_Id", custContactId));

                        AppUser.Customer_Number = custNum;
                        AppUser.Customer_ID = custId;
                        AppUser.Customer_Contact_ID = custContactId;

                        var authenticationService = ObjectFactory.GetInstance<IFormsAuthenticationService>();
                        authenticationService.SignIn(AppUser, false);

                        // reload the page
                        RedirectToDefault(true);
                        break;

                    case "CMD_CustDelete":
                        // The customer currently in use cannot be deleted, so the command returns
                        // without change.
                        if (custNum == AppUser.Customer_Number) return;
                        
                        // Delete the beast
                        var customerListId = (int)Db.GetScalarStmt(details, 
                                    " SELECT CustomerList_Id" +
                                    " FROM WS_Account a" +
                                    " INNER JOIN WS_CustomerList cl ON (a.Account_Id = cl.Account_Id)" +
                                    " INNER JOIN AR_Customer c ON (cl.Customer_Id = c.Customer_Id)" +
                                    " WHERE ((a.Account_Id = @Account_Id) AND " +
				                    "          (c.Customer_Number = @Customer_Number));",
                               new Dictionary<string, object> {
                                    {"@Account_Id", AppUser.Account_ID}, 
                                    {"@Customer_Number", custNum}
                                });
                        
                        // Uses the first customer site found. The id is null if no site
                        // contact row exists.
                        var siteContactId = Db.GetScalarStmt(details, 
                                    @"
                            SELECT Site_Contact_Id
                            FROM AR_Site_Contact
                            WHERE 
                            (
                                Site_Id = 
                                (
                                SELECT TOP 1 Customer_Site_Id
                                FROM AR_Customer_Site 
                                WHERE Customer_Id = @Customer_Id
                                )
                            AND Contact_Id = @Contact_Id
                            )",
                               new Dictionary<string, object> {
                                    {"@Customer_Id", custId}, 
                                    {"@Contact_Id", custContactId}
                                }) as int?;

                        // Deletes the list row first. The site contact delete runs only when the
                        // scalar query returned a value, and the customer contact is deleted last.
                        Db.Delete(details, "WS_CustomerList", 
                                    new Db.DbCol("CustomerList_Id", customerListId));
                        if (siteContactId.HasValue)
                            Db.Delete(details, "AR_Site_Contact",
                                    new Db.DbCol("Site_Contact_Id", siteContactId.Value));
                        Db.Delete(details, "AR_Customer_Contact",  
                                    new Db.DbCol("Customer_Contact_Id", custContactId));

                        // refresh the page
                        Response.Redirect(Request.RawUrl);

                        break;
                }
            }
        }
    }
}
