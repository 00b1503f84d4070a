/*
 * Master page for signed-in pages. It registers the LoadNav startup script on every request. On a
 * first load it fills the header with the user's name and customer number, plus the customer's
 * billing name, address, status and branch read from the ImageCustomer view. Any HideNav query
 * value hides the top and bottom sections.
 */
using System;
using System.Web.UI;
using StructureMap;
using LansaLor.SWSCore;
using Authentication;
using System.Data.SqlClient;
using LansaLor.SWSSrv;

namespace LansaLor
{
    public partial class inner : MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // This is registered before the postback check, so the navigation script is added on
            // postbacks too.
            ScriptManager.RegisterStartupScript(Page, GetType(), "SubNav", "LoadNav();", true);
            if (Page.IsPostBack)
                return;

            IPrincipalSource principalSource = ObjectFactory.GetInstance<IPrincipalSource>();
            // A current user is required here, since its fields are read directly.
            AppPrincipal user = principalSource.CurrentAppUser;

            lblLoggedinAs.Text = user.Full_Name;
            lblCustomerNumber.Text = user.Customer_Number;

            using (SqlDataReader customer = ServiceTicket.FetchView("ImageCustomer", user.Customer_Number))
            {
                string City = "", St = "", Zip = "", status = string.Empty, branch = string.Empty;

                // If several rows come back, the last row's values win. With none, the company and
                // address labels keep their markup defaults and the city line shows only the comma
                // and spaces.
                while (customer.Read())
                    {
                        // Billing text is HTML-encoded before it is placed in the labels.
                        lblCompanyName.Text = Server.HtmlEncode(customer["Bill_Name"].ToString());
                        lblAddress1.Text    = Server.HtmlEncode(customer["Bill_Address1"].ToString());
                        
                        City = customer["Bill_City"].ToString();
                        St   = customer["Bill_State"].ToString();
                        Zip  = customer["Bill_ZipCode"].ToString();
                        status = customer["CustomerStatus"].ToString();
                        branch = customer["CustomerBranch"].ToString();
                    }

                lblCityStateZip.Text = Server.HtmlEncode(City + ", " + St + " " + Zip);
                lblCustomerStatus.Text = status;
                lblCustomerBranch.Text = branch;

                // Any non-empty HideNav value, for example ?HideNav=1, hides both sections and
                // skips the lines that make them visible.
                if (!string.IsNullOrEmpty(Request.QueryString["HideNav"]))
                {
                    TopSection.Visible    = false;
                    BottomSection.Visible = false;
                    return;
                }

                TopSection.Visible    = true;
                BottomSection.Visible = true;
            }
        }
    }
}
