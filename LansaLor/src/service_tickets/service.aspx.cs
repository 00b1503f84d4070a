/*
 * Shows one service ticket in an ASP.NET Web Forms page and lets the user add a comment and upload
 * documents to it. Page_Load gets the ticket number from the query string or the route, loads the
 * ticket, and redirects to the ticket list if there is no number or no match. It then fills labels
 * from the customer, site and system views, field notes, parts and stored documents. A hidden
 * field keeps the escaped ticket number across postbacks. The comment, upload and document-grid
 * handlers read the ticket back from that field instead of the URL.
 */
namespace LansaLor.service_tickets
{
    using System;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using MelneRex;
    using LansaLor.SWSCore;
    using LansaLor.SWSSrv;
    using StructureMap;
    using Telerik.Web.UI;

    public partial class service : SWSCore.AppPageBase
    {
        /// <summary>
        /// Runs on every request, postbacks included, so the whole ticket is reloaded each time.
        /// Only the customer link suffix and the UserDef3 dropdown are guarded by IsPostBack.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Each value starts as an empty string, so a reader that returns no row leaves the
            // matching labels blank rather than null.
            string lcName = "";
            string lcAddress1 = "";
            string lcAddress2 = "";
            string lcCity = "";
            string lcState = "";
            string lcZip = "";
            string lcSiteName = "";
            string lcSiteAddress1 = "";
            string lcSiteAddress2 = "";
            string lcSiteCity = "";
            string lcSiteState = "";
            string lcSiteZip = "";
            string lcSystemCode = "";
            string lcTypeCode = "";
            string lcLocation = "";
            string lcWarrantyDescription = "";
            string lcWarrantyDate = "";
            string lcServiceCode = "";
            string lcNextInspectionDate = "";

            // The query string value stays escaped here and is decoded only for the lookup. For
            // example, "A%2F1" is looked up as "A/1".
            string encodedTicket = Request.QueryString["ticket"].ToStringOrDefault(string.Empty);
            // RouteData.Route is null when the request did not come through a route, and then the
            // routed value is treated as absent.
            string routedTicket = RouteData == null || RouteData.Route == null ? string.Empty : RouteData.Values["ticket_number"].ToStringOrDefault();
            string ticketNumber;
            // When both sources are present, the query string value wins over the route value.
            if (!string.IsNullOrEmpty(encodedTicket))
            {
                ticketNumber = Uri.UnescapeDataString(encodedTicket);
                // The hidden field always holds the escaped form, so the handlers below each
                // unescape it once.
                TicketServiceNumberHiddenField.Value = encodedTicket;
            }
            else if (!string.IsNullOrEmpty(routedTicket))
            {
                ticketNumber = routedTicket;
                // The routed value is escaped before it is stored, so the hidden field has the
                // same form as a query string value.
                TicketServiceNumberHiddenField.Value = Uri.EscapeDataString(routedTicket);
            }
            else
            {
                // With no ticket number there is nothing to show, so the user goes back to the
                // ticket list.
                Response.Redirect("~/service_tickets/_default.aspx", true);
                return;
            }

            if (AppUser.Is_Master_Account)
            {
                TopMasterAccountLinks.Visible = true;
            }
            // The lookup also passes the signed-in account and the employee flag. An empty
            // TicketID on the result is treated as "not found" just below.
            var lcServiceTicket = ServiceTicket.FetchServiceTicket(ticketNumber, AppUser.Account_ID, AppUser.Is_Employee);

            if (string.IsNullOrEmpty(lcServiceTicket.TicketID))
            {
                Response.Redirect("~/service_tickets/_default.aspx", true);
                return;
            }

            // COMPANY_ID must be an integer app setting. int.Parse throws if the setting is
            // missing or not numeric.
            var companyId = int.Parse(ConfigurationManager.AppSettings["COMPANY_ID"]);
            rgUploadedDocuments.DataSource = DocumentDAL.GetServiceTicketDocuments(lcServiceTicket.TicketID, companyId);
            rgUploadedDocuments.DataBind();
            // Items.Count is only meaningful after the DataBind above. The document buttons appear
            // only when the document feature is on and at least one document was bound.
            pnlDocButtons.Visible = WebSettings.UsesQualelixDocs && rgUploadedDocuments.Items.Count > 0;
            pnlDocUploadButton.Visible = WebSettings.UsesQualelixDocs;
            UploadDocsAjaxPanel.Visible = WebSettings.UsesQualelixDocs;

            // Only the first row of the view is read, and the using block disposes the reader once
            // the values are copied.
            using (SqlDataReader rCDrdr = ServiceTicket.FetchView("ImageCustomer", lcServiceTicket.CustomerNumber))
            {
                if (rCDrdr.Read())
                {
                    lcName = rCDrdr["Bill_Name"].ToString();
                    lcAddress1 = rCDrdr["Bill_Address1"].ToString();
                    lcAddress2 = rCDrdr["Bill_Address2"].ToString();
                    lcCity = rCDrdr["Bill_City"].ToString() + " ";
                    lcState = rCDrdr["Bill_State"].ToString() + ", ";
                    lcZip = rCDrdr["Bill_ZipCode"].ToString();
                    string lcZip4 = rCDrdr["Bill_ZIP4"].ToString();
                }
            }

            //Get Site Data
            using (SqlDataReader rCDrdr = ServiceTicket.FetchView("ImageSite", lcServiceTicket.CustomerSiteID))
            {
                if (rCDrdr.Read())
                {
                    lcSiteName = rCDrdr["Site_Name"].ToString();
                    lcSiteAddress1 = rCDrdr["Site_Address1"].ToString();
                    lcSiteAddress2 = rCDrdr["Site_Address2"].ToString();
                    lcSiteCity = rCDrdr["Site_City"]?.ToString() + " ";
                    lcSiteState = rCDrdr["Site_State"]?.ToString() + ", ";
                    lcSiteZip = rCDrdr["Site_ZipCode"].ToString();
                    string lcSite_ZIP4 = rCDrdr["Site_ZIP4"].ToString();
                }
            }


            if (AppUser.Is_Master_Account)
            {
                MasterAccountLabel.Visible = true;
                MasterAccountText.Text = AppUser.Master_Account_Desc;
                MasterAccountText.Visible = true;
                // The customer number is fetched on every load but appended only on the first
                // request. HyperLink.NavigateUrl is kept in view state, so appending on each
                // postback would stack repeated "?id=" parts.
                var accountNumber = ObjectFactory.GetInstance<IWsAccount>().GetCustomerNumber(lcServiceTicket.CustomerID);
                if (!IsPostBack)
                {
                    Customer_HyperLink.NavigateUrl += "?id=" + Uri.EscapeDataString(accountNumber);
                }
            }


            //system information
            using (SqlDataReader rCDrdrSystem = ServiceTicket.FetchSystemInfo(Convert.ToInt32(lcServiceTicket.CustomerSystemID)))
            {
                if (rCDrdrSystem.Read())
                {
                    lcSystemCode = rCDrdrSystem["System_Code"].ToString();
                    lcTypeCode = rCDrdrSystem["Panel_Type_Code"].ToString();
                    lcLocation = rCDrdrSystem["Panel_Location"].ToString();
                    lcWarrantyDescription = rCDrdrSystem["Warranty_Description"].ToString();
                    lcWarrantyDate = rCDrdrSystem["Warranty_Date"].ToString();
                    lcServiceCode = rCDrdrSystem["Service_Level_Description"].ToString();
                    lcNextInspectionDate = rCDrdrSystem["Next_Inspection_Date"].ToString();
                }
            }

            CustomerNameField.Text = lcName;
            CustomerAddress1Field.Text = lcAddress1;
            CustomerAddress2Field.Text = lcAddress2;
            CustomerAddress3Field.Text = lcCity + lcState + lcZip;

            SiteNameField.Text = lcSiteName;
            SiteAddress1Field.Text = lcSiteAddress1;
            SiteAddress2Field.Text = lcSiteAddress2;
            SiteAddress3Field.Text = lcSiteCity + lcSiteState + lcSiteZip;

            SystemCustomerNumberField.Text = lcServiceTicket.AlarmAccount;
            SystemWarrantyField.Text = lcWarrantyDescription;
            TechnicianField.Text = lcServiceTicket.Technician;

            SystemTypeCodeField.Text = lcServiceTicket.SystemCode;

            // 1899-12-30 is the OLE Automation zero date, and values on or before it are treated
            // as "no date". The dispatch time is shown only when it is strictly later, and it is
            // shown as stored.
            if (!string.IsNullOrWhiteSpace(lcServiceTicket.LastDispatchTime) &&
                DateTime.Parse(lcServiceTicket.LastDispatchTime) > new DateTime(1899, 12, 30))
            { tcDispatchedText.Text = lcServiceTicket.LastDispatchTime; }

            // The warranty date uses the same zero-date rule, but it is shown in the short date
            // pattern of the current culture.
            if (!string.IsNullOrWhiteSpace(lcWarrantyDate) &&
                DateTime.Parse(lcWarrantyDate) > new DateTime(1899, 12, 30))
            {
                SystemExpiresField.Text = $"{DateTime.Parse(lcWarrantyDate):d}";
            }

            SystemPanelField.Text = lcTypeCode;
            SystemServiceLevelField.Text = lcServiceCode;
            SystemLocationField.Text = lcLocation;

            if (!string.IsNullOrWhiteSpace(lcNextInspectionDate) &&
                DateTime.Parse(lcNextInspectionDate) > new DateTime(1899, 12, 30))
            {
                SystemNextInspectionField.Text = $"{DateTime.Parse(lcNextInspectionDate):d}";
            }

            TicketNumberField.Text = lcServiceTicket.TicketNumber;
            // The status label must be set before _InitializeUserDef3DropDown runs, because that
            // method checks this label for "Closed".
            StatusField.Text = TicketStatusText(lcServiceTicket.TicketStatus);
            ProblemField.Text = lcServiceTicket.ProblemCode;
            PriorityField.Text = lcServiceTicket.Description;
            ContactField.Text = lcServiceTicket.RequestedBy;
            _InitializeUserDef3DropDown(lcServiceTicket.TicketID);
            // Only phone values that parse as a whole number are formatted. For example,
            // "5551234567" becomes "(555) 123-4567". A value with dashes or spaces fails the
            // parse, and the field keeps whatever it had.
            if (long.TryParse(lcServiceTicket.RequestedByPhone, out var numericPhone))
            {
                PhoneField.Text = $"{numericPhone:(###) ###-####}";
            }
            // CreationDate is parsed without a check, so an empty or unparseable value throws
            // here.
            CreatedOnField.Text = $"{DateTime.Parse(lcServiceTicket.CreationDate):d}";
            if (!string.IsNullOrWhiteSpace(lcServiceTicket.ScheduledFor) &&
                DateTime.Parse(lcServiceTicket.ScheduledFor) > new DateTime(1899, 12, 30))
            {
                ScheduledForField.Text = lcServiceTicket.ScheduledFor;
            }
            CreatedByField.Text = "";
            ResolutionField.Text = lcServiceTicket.ResolutionCode;
            InvoiceNumberField.Text = "";

            // show the customer and field comments
            FieldCommentsTextBox.ReadOnly = true;
            // The read-only box is rebuilt on every load: customer comments first, then the field
            // notes.
            FieldCommentsTextBox.Text = "";

            if (!string.IsNullOrEmpty(lcServiceTicket.CustomerComments))
            {
                // The customer comment is dated with the ticket's creation date, not with a date
                // of its own.
                FieldCommentsTextBox.Text = "Customer Comments: \r\n" +
                    DateTime.Parse(lcServiceTicket.CreationDate).ToShortDateString() + " " +
                    lcServiceTicket.CustomerComments + "\r\n";
            }
            // The "Field Comments" header is appended even when there are no notes.
            var commentsHeader = " \r\nField Comments: \r\n";
            // TicketID must be numeric here. The employee flag is passed through to the notes
            // lookup.
            var atTicketNotes = FieldNotes.GetNotes(Convert.ToInt32(lcServiceTicket.TicketID), AppUser.Is_Employee);
            foreach (FieldNotes fieldNotes in atTicketNotes)
            {
                {
                    // Each note becomes a "date user" line, the note text, and a blank line, in
                    // the order GetNotes returns them.
                    commentsHeader += fieldNotes.Entered_Date.ToShortDateString() + " " + fieldNotes.UserCode;
                    commentsHeader += "\r\n";
                    commentsHeader += fieldNotes.Notes;
                    commentsHeader += "\r\n";
                    commentsHeader += "\r\n";
                }
            }
            // add the field comments after the customer comments.
            FieldCommentsTextBox.Text += commentsHeader;
            
            // Service Parts
            //Check if the any related service parts
            if (ServiceTicket.FetchHasParts(Convert.ToInt32(lcServiceTicket.TicketID)).HasParts)
            {
                using (
                    var _Rs = ServiceTicket.FetchView(
                        "PartsList",
                        lcServiceTicket.TicketID))
                {
                    // DataBind reads the reader fully before the using block disposes it, so the
                    // bind must stay inside the block.
                    RadGridServiceParts.DataSource = _Rs;
                    RadGridServiceParts.DataBind();

                    HasPartsDiv.Visible = true;
                    NoPartsText.Visible = false;
                }
            }
            else
            {
                HasPartsDiv.Visible = false;
                NoPartsText.Visible = true;
            }

        }

        private void _InitializeUserDef3DropDown(string ticketID)
        {
            // Skipped on postbacks so the user's choice in the dropdown is not overwritten. Also
            // skipped for closed tickets, whose row cells keep their default visibility.
            if (IsPostBack || StatusField.Text.Equals("Closed")) return;
            // The service is resolved from the StructureMap container, which decides whether the
            // dropdown applies at all.
            IUserDef3DataService _userDef3 = ObjectFactory.GetInstance<IUserDef3DataService>();
            if (!_userDef3.ShowUserDef3Dropdown()) return;
            // The row is shown cell by cell, not by toggling the row itself.
            foreach (TableCell c in UserDef3Row.Cells)
            {
                c.Visible = true;
            }
            UserDef3DropDown.DataSource = _userDef3.GetValues();
            UserDef3DropDown.DataBind();
            // The stored value for this ticket is preselected after the list of values is bound.
            UserDef3DropDown.SelectedValue = _userDef3.GetUserDef3(int.Parse(ticketID));
            UserDef3TicketId.Value = ticketID;
        }



        protected void SubmitButton_OnClick(object sender, CommandEventArgs e)
        {
            // The hidden field value is URL-decoded here and unescaped again below. The result
            // must be an integer ticket number.
            string encodedTicket = System.Web.HttpContext.Current.Server.UrlDecode(TicketServiceNumberHiddenField.Value.ToString());

            // An empty comment only shows a message, and nothing is saved.
            if (string.IsNullOrEmpty(CommentTextBox.Text))
            {
                lblCustCommentMsg.Text = "No comment was entered!";
                return;
            }

            // Convert.ToInt32 throws if the decoded ticket number is not numeric.
            var lcTicket = Convert.ToInt32(Uri.UnescapeDataString(encodedTicket));
            // The note is saved under the signed-in account name.
            FieldNotes.Append(null, lcTicket, CommentTextBox.Text, AppUser.Account_Name);

            // refresh the page with the new comments.
            Response.Redirect("./service.aspx?ticket=" + TicketServiceNumberHiddenField.Value, false);
        }


        /// <summary>
        /// Converts a 2 letter ticket status code into a human readable format.
        /// </summary>
        /// <param name="code">The 2 letter ticket status code.</param>
        /// <returns>The human readable version of the ticket status code.</returns>
        protected static string TicketStatusText(string code)
        {
            // Any code other than SC, CL or RS, including null or empty, falls to the default and
            // reads "Open".
            var result = "";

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

        /// <summary>
        /// Validates the upload, then stores the whole file with the current ticket's number and
        /// id, and refreshes the document grid.
        /// </summary>
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            lblDocMsg.Text = "";

            if (fuDoc.HasFile)
            {
                if (string.IsNullOrEmpty(txtFileDes.Text))
                {
                    lblDocMsg.Text = "Please Enter a Description";
                    // Registers a call to the page's client function Show, so the upload panel is
                    // displayed again after the postback with the message.
                    ScriptManager.RegisterStartupScript(Page, GetType(), "ShowDocs", "Show('UploadDocument');", true);
                    return;
                }

                // The company id comes from the same COMPANY_ID setting as Page_Load. The user
                // code is the account name prefixed with "Web:".
                var doc = new Document()
                {
                    QualelixCompany_Id = int.Parse(ConfigurationManager.AppSettings["COMPANY_ID"]),
                    FileName = fuDoc.FileName,
                    UploadDate = DateTime.Now,
                    UserDescription = txtFileDes.Text,
                    UserCode = "Web:" + AppUser.Account_Name,
                };

                using (var stream = fuDoc.PostedFile.InputStream)
                {
                    using (var binaryReader = new BinaryReader(stream))
                    {
                        // The whole posted file is read into memory in one call, using the
                        // stream's length as the byte count.
                        byte[] bytes = binaryReader.ReadBytes((int)stream.Length);
                        doc.FileData = bytes;
                        doc.FileSize = doc.FileData.Length;
                        // The ticket is fetched again from the hidden field to get its number and
                        // TicketID for the document reference.
                        var ticket = ServiceTicket.FetchServiceTicket(Uri.UnescapeDataString(TicketServiceNumberHiddenField.Value), AppUser.Account_ID, AppUser.Is_Employee);
                        doc.Reference_1 = ticket.TicketNumber;
                        doc.Service_Ticket_Id = ticket.TicketID;
                        DocumentDAL.Insert(doc);
                    }
                };

                // Rebind makes the grid raise NeedDataSource, so the new document appears in the
                // list before the documents panel is shown.
                rgUploadedDocuments.Rebind();
                pnlDocButtons.Visible = true;
                ScriptManager.RegisterStartupScript(Page, GetType(), "ShowDocs", "Show('ShowDocuments');", true);
            }
            else
            {
                lblDocMsg.Text = "Please Select a Document";
                ScriptManager.RegisterStartupScript(Page, GetType(), "ShowDocs", "Show('UploadDocument');", true);
            }
        }

        /// <summary>
        /// Supplies the grid's data whenever the grid asks for it, for example after Rebind. With
        /// no signed-in user it leaves the grid without data.
        /// </summary>
        protected void rgUploadDocuments_OnNeedDataSource(object source, System.EventArgs e)
        {
            if (AppUser == null)
            {
                return;
            }
            // The ticket comes from the hidden field because a postback may not carry the ticket
            // in its URL.
            ServiceTicket ticket = ServiceTicket.FetchServiceTicket(Uri.UnescapeDataString(TicketServiceNumberHiddenField.Value), AppUser.Account_ID, AppUser.Is_Employee);
            var companyId = int.Parse(ConfigurationManager.AppSettings["COMPANY_ID"]);
            rgUploadedDocuments.DataSource = DocumentDAL.GetServiceTicketDocuments(ticket.TicketID, companyId);
            pnlDocButtons.Visible = rgUploadedDocuments.Items.Count > 0;
        }

        protected void rgUploadedDocuments_ItemCommand(object source, CommandEventArgs e)
        {
            // Only the "View" command is handled. Its argument must be a numeric document id, or
            // Int32.Parse throws.
            if (e.CommandName == "View")
            {
                // The response object is resolved from the container and handed to the download
                // helper together with the document id.
                var httpResponse = ObjectFactory.GetInstance<System.Web.HttpResponseBase>();
                SWSCore.Document.Download(httpResponse, Int32.Parse(e.CommandArgument.ToString()));
            }
        }

        #region Controls

        /// <summary>
        /// Hides the base Master property with one typed as inner. The cast throws if the page runs
        /// under a different master page.
        /// </summary>
        public new inner Master => (inner)base.Master;

	#endregion
    }
}
