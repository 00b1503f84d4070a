/*
 * Shows one customer's invoices in one of two grids: the open grid by default, or the paid grid
 * when the query string asks for history. A master account user may view another customer through
 * the "cn" query value; every other user sees only their own Customer_ID. The invoices are fetched
 * once per load and bound to whichever grid is shown, and the other grid is hidden.
 */
using System;
using System.Configuration;
using LansaLor.SWSBill;
using LansaLor.SWSCore;

namespace LansaLor.invoices
{
    public partial class _default : AppPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            RadGridOpenInvoices.Skin = ConfigurationManager.AppSettings["Skin"];
            RadGridPaidInvoices.Skin = ConfigurationManager.AppSettings["Skin"];

            var customerId = 0;

            // AppUser is read many times below, so a missing user stops the page here with a
            // LansaLorException.
            if (AppUser == null)
            {
                throw new LansaLorException("AppUser is null on invoices page. Why? Why, Pat?");
            }

            // The "cn" value is used only for master accounts and only when it is non-empty; a
            // non-master user who passes cn still gets their own Customer_ID.
            customerId = AppUser.Is_Master_Account
                             ? (string.IsNullOrEmpty(Request.QueryString["cn"])
                                    ? AppUser.Customer_ID
                                    : _TryGetCustomerIdFromQueryString())
                                    : AppUser.Customer_ID;

            var showPaidInvoices = false;

            radgrid_invoices_label.Text = "Open Invoices";
            // The match is exact after trimming, so "Y" or " Y " selects paid invoices but "y"
            // does not; paid mode also hides the pay button.
            if (Request.QueryString["HIST"] != null && Request.QueryString["HIST"].Trim() == "Y")
            {
                showPaidInvoices = true;
                radgrid_invoices_label.Text = "Paid Invoices";
                PaySelectedInvoicesButton.Visible = false;
            }

            // Stays 0 unless the user has a positive Customer_Contact_ID, so zero or negative ids
            // are passed on as 0.
            var rightNowContactId = 0;

            // was this a rightnow user?
            if (AppUser.Customer_Contact_ID > 0)
            {
                rightNowContactId = AppUser.Customer_Contact_ID;
            }

            // The same result set feeds either grid; showPaidInvoices picks both what is fetched
            // and which grid gets it.
            var myData = Invoices.FetchInvoices(showPaidInvoices, string.Empty, customerId, 0, rightNowContactId);

            if (showPaidInvoices)
            {
                RadGridPaidInvoices.DataSource = myData;
                RadGridPaidInvoices.DataBind();

                RadGridPaidInvoices.Visible = true;
                RadGridOpenInvoices.Visible = false;

            }
            else
            {
                RadGridOpenInvoices.DataSource = myData;
                RadGridOpenInvoices.DataBind();

                RadGridPaidInvoices.Visible = false;
                RadGridOpenInvoices.Visible = true;
            }


        }

        /// <summary>
        /// The raw value is URL-unescaped and then parsed, so "12" gives 12, while "abc" or an
        /// empty result throws and goes to the catch.
        /// </summary>
        private int _TryGetCustomerIdFromQueryString()
        {
            try
            {
                return int.Parse(Uri.UnescapeDataString(Request.QueryString["cn"]));
            }
            catch (Exception exception)
            {
                // Any error other than a LansaLorException is replaced by a new LansaLorException,
                // so AppErrors always receives that type with the extra Data entry.
                var lansaLorException = exception as LansaLorException
                                         ?? new LansaLorException("Error reading customer id (cn) from query string.");
                lansaLorException.Data.Add("DecodeQueryStringValue", "Error reading customer id (cn) from query string.");
                AppErrors.HandleError(lansaLorException);

                RedirectToDefault(true);

                // After the error is logged and RedirectToDefault is called, the method returns 1
                // as the customer id.
                return 1;
            }
        }
    }
}
