/*
 * Builds and handles the form for creating a service ticket. On first load Page_Load fills the
 * site and problem lists from ServiceModule readers, prefills the requester name and phone, and
 * shows, relabels or hides the comment and three note fields according to app settings. Choosing a
 * site goes through LoadSystems and PopulateSystemDropDownList to refill the system list.
 * btnSubmit_Click gathers the form, turns uploads into documents with GetDoc and creates the
 * ticket. When the ticket's service company has an email address, it sends a templated message
 * built from the new ticket, its site and its system, then redirects to the ticket page.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using LansaLor.SWSCore;
using LansaLor.SWSSrv;
using StructureMap;

namespace LansaLor.service_tickets
{
    public class _create : AppPageBase
    {
        /// <summary>
        /// Resolved once per page instance in the constructor and read throughout for feature
        /// flags, field labels and email values.
        /// </summary>
        private IAppSettings _Settings;
        /// <summary>
        /// Sends the new-ticket notification in btnSubmit_Click.
        /// </summary>
        private IEmail _Email;

        public _create()
		{
            // Both services come from the StructureMap container, so the concrete implementations
            // are whatever that container is configured to return.
            _Settings = ObjectFactory.GetInstance<IAppSettings>();
            _Email = ObjectFactory.GetInstance<IEmail>();
        }

        protected void Page_Load(object sender, EventArgs e)
		{
            // Cleared on every request, including postbacks, so a message set during an earlier
            // request does not carry over.
            this.lblMsg.Text = string.Empty;

            // Lists and labels are built only on the first request; postbacks such as a site
            // change or a submit are handled by their own event handlers and are not rebuilt here.
            if (this.Page.IsPostBack)
                return;

            // :NOTE: ideally we would not render this page at all, instead redirect users
            // away but just don't provide a UI. This would make this more defensive against
            // other things such as deep-linking
            if (_Settings.GetBool("ShowAddServiceTicket", true) == false)
            {
                // GetBool defaults to true, so only an explicit false redirects; the return keeps
                // the rest of Page_Load from running after the redirect call.
                RedirectToDefault(true);
                return;
            }

            // Exactly one customer identifier is set: custNum stays 0 when an id is in the query
            // string, and encryptedCustNum stays null when it is not.
            int custNum = 0;
            string encryptedCustNum = null;

            // determine if the customer number was sent
            if (string.IsNullOrEmpty(Request.QueryString["id"]))
                custNum = this.AppUser.Customer_ID;
            else
                encryptedCustNum = Uri.UnescapeDataString(Request.QueryString["id"]);

            //fill in the site dropdown list
            using (SqlDataReader sqlreader = ServiceModule.PopulateSiteList(Convert.ToInt32(this.AppUser.Service_Company_ID),
                                                                             Convert.ToBoolean(this.AppUser.Is_Master_Account),
                                                                             custNum,
                                                                             Convert.ToInt32(this.AppUser.Customer_Contact_ID),
                                                                             encryptedCustNum))
            {
                // The first Read both detects an empty result and positions on the first row,
                // which is why the loop below is do-while rather than while.
                if (sqlreader.Read())
                {
                    // Both lists are rebuilt from scratch; the site placeholder added by
                    // Items.Add(string) gets a Value equal to its text, which is what later checks
                    // compare against.
                    this.ddlSiteList.Items.Clear();
                    this.ddlSystemList.Items.Clear();
                    this.ddlSiteList.Items.Add("--Select Site--");
                    this.ddlSystemList.Items.Add("--None Available--");
                    int countRows = 0;
                    do
                    {
                        string sBusiness_Name = sqlreader["Business_Name"].ToString();
                        string sAddress = sqlreader["Address_1"].ToString();
                        string sSite_Id = sqlreader["Customer_Site_Id"].ToString();

                        ListItem oNewItem = new ListItem();
                        // Each item shows 'Business_Name - Address_1', for example 'Depot - 5 Main
                        // St', and carries the trimmed site id as its value, which LoadSystems
                        // later converts to an int.
                        oNewItem.Text = sBusiness_Name + " - " + sAddress;
                        oNewItem.Value = sSite_Id.Trim();
                        this.ddlSiteList.Items.Add(oNewItem);
                        countRows++;
                    } while (sqlreader.Read());

                    // With exactly one site, index 1 is that site, so it is selected and its
                    // systems are loaded at once instead of waiting for the user to pick it.
                    if (countRows == 1)
                    {
                        this.ddlSiteList.SelectedIndex = 1;
                        this.LoadSystems();
                    }
                    //this is here to handle the case where they select a site, then backspace to delete "Select site", which results in the -1 index
                    else
                    {
                        // With several sites the placeholder at index 0 is the selected item, so
                        // the system list starts disabled until
                        // PopulateSystemDropDownList_OnIndexChanged sees a real site.
                        this.ddlSystemList.Enabled = (this.ddlSiteList.SelectedItem.Value == "--Select Site--") ? false : true;
                    }
                }
                else
                {
                    // No sites at all: both lists show a single disabled entry and submit is
                    // turned off, so no ticket can be created from this page.
                    this.ddlSiteList.Items.Clear();
                    this.ddlSystemList.Items.Clear();
                    this.ddlSiteList.Items.Add("--None Available--");
                    this.ddlSystemList.Items.Add("--None Available--");
                    this.ddlSiteList.Enabled = false;
                    this.ddlSystemList.Enabled = false;
                    this.btnSubmit.Enabled = false;
                    lblMsg.Text = "User does not have access to Site and/or System information! Cannot add a Service Ticket!";
                }
            }

            //fill in the problem dropdown list
            using (SqlDataReader sqlreaderProb = ServiceModule.PopulateProblemList())
            {
                // If the problem query returns no rows, the list is left exactly as declared in
                // the markup.
                if (sqlreaderProb.Read())
                {
                    this.ddlProblemDropDownList.Items.Clear();
                    this.ddlProblemDropDownList.Items.Add("--Problem Code--");
                    do
                    {
                        // Problem_Code is the submitted value; the description is what the user
                        // sees and what the email later reports as ProblemDescription.
                        ListItem oNewProbItem = new ListItem() { Value = sqlreaderProb["Problem_Code"].ToString(), Text = sqlreaderProb["description"].ToString() };
                        this.ddlProblemDropDownList.Items.Add(oNewProbItem);
                    } while (sqlreaderProb.Read());
                }
            }

            // Defaults the requester to the signed-in user; whatever text is posted back in this
            // box is what submit sends.
            this.txtRequestedBy.Text = this.AppUser.Full_Name;
            this._TryShowPhoneNumber();

            // The Note0 flag has three cases: 'false' hides the comments field, an empty or
            // missing value leaves the markup label untouched, and any other value shows
            // ServiceTicketCreateNote0Label or the default text.
            string enabled = _Settings.GetString("ShowServiceTicketCreateNote0", "");
            if (enabled == "false")
            {
                this.lblComments.Visible = false;
                this.txtComments.Visible = false;
            }
            else if (enabled != "")
            {
                string noteLabel = _Settings.GetString("ServiceTicketCreateNote0Label", "");
                if (noteLabel != "")
                    this.lblComments.Text = noteLabel;
                else
                    this.lblComments.Text = "Comments: ";
            }

            // Notes 1 to 3 use a different rule for an empty flag: the label text comes from
            // ServiceTicketCreateNoteN, and the field is hidden if that is also empty. For
            // example, an empty flag with ServiceTicketCreateNote1 set to 'Details' shows
            // 'Details'. A flag of 'false' hides the field; any other flag uses
            // ServiceTicketCreateNoteNLabel or a built-in default.
            enabled = _Settings.GetString("ShowServiceTicketCreateNote1", "");
            if (enabled == "")
            {
                // The same setting is read again on submit as the email's note title, so it labels
                // both the field and the email.
                string noteText = _Settings.GetString("ServiceTicketCreateNote1", "");
                if (noteText != "")
                    this.lblNote1.Text = noteText;
                else
                {
                    this.lblNote1.Visible = false;
                    this.txtNote1.Visible = false;
                }
            }
            else if (enabled == "false")
            {
                this.lblNote1.Visible = false;
                this.txtNote1.Visible = false;
            }
            else
            {
                string noteLabel = _Settings.GetString("ServiceTicketCreateNote1Label", "");
                if (noteLabel != "")
                    this.lblNote1.Text = noteLabel;
                else
                    this.lblNote1.Text = "Full Description: ";
            }

            // Same three-way rule as note 1, with 'Steps to Recreate: ' as the fallback label.
            enabled = _Settings.GetString("ShowServiceTicketCreateNote2", "");
            if (enabled == "")
            {
                string noteText = _Settings.GetString("ServiceTicketCreateNote2", "");
                if (noteText != "")
                    this.lblNote2.Text = noteText;
                else
                {
                    this.lblNote2.Visible = false;
                    this.txtNote2.Visible = false;
                }
            }
            else if (enabled == "false")
            {
                this.lblNote2.Visible = false;
                this.txtNote2.Visible = false;
            }
            else
            {
                string noteLabel = _Settings.GetString("ServiceTicketCreateNote2Label", "");
                if (noteLabel != "")
                    this.lblNote2.Text = noteLabel;
                else
                    this.lblNote2.Text = "Steps to Recreate: ";
            }

            // Same rule again for note 3, falling back to 'Other Notes: '.
            enabled = _Settings.GetString("ShowServiceTicketCreateNote3", "");
            if (enabled == "")
            {
                string noteText = _Settings.GetString("ServiceTicketCreateNote3", "");
                if (noteText != "")
                    this.lblNote3.Text = noteText;
                else
                {
                    this.lblNote3.Visible = false;
                    this.txtNote3.Visible = false;
                }
            }
            else if (enabled == "false")
            {
                this.lblNote3.Visible = false;
                this.txtNote3.Visible = false;
            }
            else
            {
                string noteLabel = _Settings.GetString("ServiceTicketCreateNote3Label", "");
                if (noteLabel != "")
                    this.lblNote3.Text = noteLabel;
                else
                    this.lblNote3.Text = "Other Notes: ";
            }
        }

        /// <summary>
        /// Fills the phone box from the stored phone. It does nothing when the phone is empty and
        /// shows the raw value when it is shorter than ten characters. Otherwise it formats the
        /// first ten characters as (XXX)XXX-XXXX: '5551234567' becomes '(555)123-4567', and any
        /// characters past the tenth are dropped.
        /// </summary>
        private void _TryShowPhoneNumber()
        {
            try
            {
                if (string.IsNullOrEmpty(this.AppUser.Phone))
                    return;

                if (this.AppUser.Phone.Length < 10)
                {
                    this.txtPhoneNumber.Text = this.AppUser.Phone;
                    return;
                }

                this.txtPhoneNumber.Text = string.Format("({0}){1}-{2}",
                                                    this.AppUser.Phone.Substring(0, 3),
                                                    this.AppUser.Phone.Substring(3, 3),
                                                    this.AppUser.Phone.Substring(6, 4));
            }
            catch (Exception ex)
            {
                // A formatting failure is passed to AppErrors and then swallowed, leaving the
                // phone box as it was so the rest of the page still loads.
                AppErrors.HandleError(ex);
                //the user already has a number in the database, so this try catch is just for the formatting,
                //which leaves the user to their own discretion
            }
        }

        /// <summary>
        /// Runs on submit: reads every field, applies length limits, builds the attachment list,
        /// creates the ticket and its user-defined row, then emails the service company and
        /// redirects. The selected site value must be numeric for Convert.ToInt32 below; a
        /// non-numeric value throws.
        /// </summary>
        protected void btnSubmit_Click(object sender, CommandEventArgs e)
        {
            string nSite_ID = "";
            string nSystem_ID = "";
            string sTemp = "";  //temp string for munging data in a textbox

            nSite_ID = this.ddlSiteList.SelectedItem.Value;
            nSystem_ID = this.ddlSystemList.SelectedItem.Value;
            string sRequestedBy = this.txtRequestedBy.Text;

            string sPhoneNumber = this.txtPhoneNumber.Text;
            //strip unwanted info from this parameter, 
            sPhoneNumber = sPhoneNumber.Replace("(", "");
            // Only these five characters are removed, so '(555) 123-4567' becomes '5551234567',
            // while any other character, such as '+' or a letter, passes through unchanged.
            sPhoneNumber = sPhoneNumber.Replace(")", "");
            sPhoneNumber = sPhoneNumber.Replace(".", "");
            sPhoneNumber = sPhoneNumber.Replace("-", "");
            sPhoneNumber = sPhoneNumber.Replace(" ", "");

            string sProbDescriptionCode = this.ddlProblemDropDownList.SelectedItem.Value;
            string sPriority = this.ddlPriorityDropDownList.SelectedItem.Value;

            string sServiceComments = this.txtComments.Text;
            // Comments are cut to their first 250 characters; a 300-character entry loses its last
            // 50.
            if (sServiceComments.Length > 250)
            {
                sServiceComments = sServiceComments.Substring(0, 250);
            }

            //collect the notebox entries in a list
            //then pass that list to the ticket_note[#]'s 
            List<string> sNoteList = new List<string>();

            // Empty notes are skipped, so list positions are not tied to note numbers: if only
            // notes 2 and 3 are filled, note 2 is element 0. Each kept note is cut to 1024
            // characters.
            if (this.txtNote1.Text != "")
            {
                sTemp = this.txtNote1.Text;
                if (sTemp.Length > 1024)
                    sTemp = sTemp.Substring(0, 1024);

                sNoteList.Add(sTemp);
            }

            if (this.txtNote2.Text != "")
            {
                sTemp = this.txtNote2.Text;
                if (sTemp.Length > 1024)
                    sTemp = sTemp.Substring(0, 1024);

                sNoteList.Add(sTemp);
            }

            if (this.txtNote3.Text != "")
            {
                sTemp = this.txtNote3.Text;
                if (sTemp.Length > 1024)
                    sTemp = sTemp.Substring(0, 1024);

                sNoteList.Add(sTemp);
            }

            // One Document is added per file box that actually holds an upload, with its
            // description taken from the paired text box.
            List<Document> oDocumentList = new List<Document>();

            if (this.fuAttachmentFile1.HasFile)
            {
                oDocumentList.Add(this.GetDoc(this.fuAttachmentFile1, this.txtAttachmentDescription1));
            }

            if (this.fuAttachmentFile2.HasFile)
            {
                oDocumentList.Add(this.GetDoc(this.fuAttachmentFile2, this.txtAttachmentDescription2));
            }

            if (this.fuAttachmentFile3.HasFile)
            {
                oDocumentList.Add(this.GetDoc(this.fuAttachmentFile3, this.txtAttachmentDescription3));
            }

            // Without an id in the query string, the signed-in user's own customer number is used;
            // with one, the unescaped query value is sent as is.
            string encryptedCustomerNumber;
            // CreateTicket adds the service ticket and returns the id of the service ticket

            if (Request.QueryString["id"] == null)
                encryptedCustomerNumber = this.AppUser.Customer_Number;
            else
                encryptedCustomerNumber = Uri.UnescapeDataString(Request.QueryString["id"]);

            // The site id is converted to int here, while the system id is passed as the selected
            // string; the DefaultSubCode setting defaults to empty.
            int nServiceTicketId = ServiceModule.CreateTicket(
                               this.AppUser.Account_Name,
                               encryptedCustomerNumber,
                               Convert.ToInt32(nSite_ID),
                               nSystem_ID,
                               sRequestedBy,
                               sPhoneNumber,
                               sProbDescriptionCode,
                               sPriority,
                               sServiceComments,
                               this.AppUser.Tech_ID.ToString(),
                               sNoteList,
                               oDocumentList,
                               _Settings.GetString("DefaultSubCode", "")
                               );

            // Runs right after creation, using the id that CreateTicket returned.
            ServiceModule.CreateUserDefRowForNewTicket(nServiceTicketId);

            // The ticket number, not the id, is what the user sees and what service.aspx receives;
            // a value of 0 is treated as a failed save.
            int nServiceTicketNumber = ServiceTicket.GetServiceTicketNumber(nServiceTicketId);

            // On failure the user lands on the ticket list; Redirect's false argument lets the
            // request finish instead of ending it with a thread abort.
            if (nServiceTicketNumber == 0)
            {
                //something went wrong, and the service ticket was not stored in the database
                Response.Redirect("./_default.aspx", false);
            }
            else
            {
                //get the service company email so we can send it a message of the new ticket created
                using (SqlDataReader readerServiceCompanyEmail = ServiceTicket.GetServiceCompanyAndEmail(nServiceTicketId))
                {
                    // Email is sent only when the service-company row exists and has a non-empty
                    // Email; otherwise nothing is sent and the redirect still happens.
                    if (readerServiceCompanyEmail.Read()
                        && !string.IsNullOrEmpty(readerServiceCompanyEmail["Email"].ToString()))
                    {
                        // Every key is seeded with an empty string, so a value that a later lookup
                        // cannot find, such as one from a missing site or system row, is still
                        // present and blank.
                        Dictionary<string, string> oEmailVariableList = new Dictionary<string, string>() 
                        {    { "CustomerName", "" }, 
                            { "CustomerEmail", "" }, 
                            { "CustomerNumber", "" }, 
                            { "CustomerSystem", "" }, 
                            { "CustomerComments", "" }, 
                            { "CustomerNoteTitle1", "" }, 
                            { "CustomerNoteText1", "" }, 
                            { "CustomerNoteTitle2", "" }, 
                            { "CustomerNoteText2", "" }, 
                            { "CustomerNoteTitle3", "" }, 
                            { "CustomerNoteText3", "" }, 
                            { "ServiceTicketNumber", "" }, 
                            { "CreateDate", "" }, 
                            { "RequestorName", "" }, 
                            { "RequestorPhoneNumber", "" }, 
                            { "ProblemDescription", "" }, 
                            { "SiteName", "" }, 
                            { "ServiceCompanyName", "" }, 
                            { "SystemType", "" },
                            { "SystemPanel", "" },
                            { "SystemLocation", "" },
                            { "SystemWarranty", "" },
                            { "SystemWarrantyExpires", "" },
                            { "SystemServiceLevel", "" },
                            { "SystemNextInspection", "" }
                        };

                        oEmailVariableList["ServiceCompanyName"] = readerServiceCompanyEmail["Description"].ToString();

                        // The saved ticket is read back by its number so the email reports the
                        // stored creation date, requester, phone, comments and alarm account.
                        ServiceTicket oServTkt = ServiceTicket.FetchServiceTicket(nServiceTicketNumber.ToString(),
                                                                                    this.AppUser.Account_ID,
                                                                                    this.AppUser.Is_Master_Account);

                        oEmailVariableList["CreateDate"] = oServTkt.CreationDate;
                        oEmailVariableList["RequestorName"] = oServTkt.RequestedBy;
                        oEmailVariableList["RequestorPhoneNumber"] = oServTkt.RequestedByPhone;
                        oEmailVariableList["CustomerComments"] = oServTkt.CustomerComments;

                        // Titles come from the same settings that label the note fields; the texts
                        // are the full textbox contents, not the 1024-character copies sent to
                        // CreateTicket.
                        oEmailVariableList["CustomerNoteTitle1"] = _Settings.GetString("ServiceTicketCreateNote1", "");
                        oEmailVariableList["CustomerNoteText1"] = this.txtNote1.Text;
                        oEmailVariableList["CustomerNoteTitle2"] = _Settings.GetString("ServiceTicketCreateNote2", "");
                        oEmailVariableList["CustomerNoteText2"] = this.txtNote2.Text;
                        oEmailVariableList["CustomerNoteTitle3"] = _Settings.GetString("ServiceTicketCreateNote3", "");
                        oEmailVariableList["CustomerNoteText3"] = this.txtNote3.Text;

                        oEmailVariableList["CustomerName"] = this.AppUser.Full_Name;
                        oEmailVariableList["CustomerEmail"] = this.AppUser.E_Mail;
                        // This is the same value sent to CreateTicket, so when the page was opened
                        // with an id it is the unescaped query value.
                        oEmailVariableList["CustomerNumber"] = encryptedCustomerNumber;
                        oEmailVariableList["ProblemDescription"] = ddlProblemDropDownList.SelectedItem.Text;
                        oEmailVariableList["ServiceTicketNumber"] = nServiceTicketNumber.ToString();
                        oEmailVariableList["CustomerSystem"] = oServTkt.AlarmAccount;

                        //get site info
                        using (SqlDataReader siteReader = ServiceTicket.FetchView("ImageSite", oServTkt.CustomerSiteID))
                        {
                            // When no site row comes back, SiteName stays blank.
                            if (siteReader.Read())
                            {
                                oEmailVariableList["SiteName"] = siteReader["Site_Name"].ToString();
                            }
                        }

                        //get system info
                        using (SqlDataReader sysReader = ServiceTicket.FetchSystemInfo(Convert.ToInt32(oServTkt.CustomerSystemID)))
                        {
                            // When no system row comes back, every System value stays blank.
                            if (sysReader.Read())
                            {
                                oEmailVariableList["SystemType"] = sysReader["System_Code"].ToString();
                                oEmailVariableList["SystemPanel"] = sysReader["Panel_Type_Code"].ToString();
                                oEmailVariableList["SystemLocation"] = sysReader["Panel_Location"].ToString();
                                oEmailVariableList["SystemWarranty"] = sysReader["Warranty_Description"].ToString();
                                // DateTime.Parse needs a parseable date in the column and throws
                                // on an empty value. The date is shortened, parsed again and
                                // blanked when it is on or before the fixed cutoff date, so such
                                // dates are not shown.
                                oEmailVariableList["SystemWarrantyExpires"] = DateTime.Parse(sysReader["Warranty_Date"].ToString()).ToShortDateString();
                                if (DateTime.Parse(oEmailVariableList["SystemWarrantyExpires"]) <= new DateTime(1899, 12, 30))
                                    oEmailVariableList["SystemWarrantyExpires"] = String.Empty;
                                oEmailVariableList["SystemServiceLevel"] = sysReader["Service_Level_Description"].ToString();
                                // Next inspection goes through the same parse, shorten and cutoff
                                // steps.
                                oEmailVariableList["SystemNextInspection"] = DateTime.Parse(sysReader["Next_Inspection_Date"].ToString()).ToShortDateString();
                                if (DateTime.Parse(oEmailVariableList["SystemNextInspection"]) <= new DateTime(1899, 12, 30))
                                    oEmailVariableList["SystemNextInspection"] = String.Empty;
                            }
                        }

                        // The template is read from disk again on every submit that sends an
                        // email.
                        string sServiceEmailBody = this.GetServiceTicketEmailBody();

                        List<EmailFile> oEmailFiles = new List<EmailFile>();
                        // Only uploads that Email.IsImage accepts are attached; other files were
                        // passed to CreateTicket but are not emailed.
                        foreach (Document oDoc in oDocumentList)
                        {
                            if (Email.IsImage(oDoc.FileName))
                            {
                                EmailFile oEmailFile = new EmailFile(oDoc.FileName, oDoc.FileData);
                                oEmailFiles.Add(oEmailFile);
                            }
                        }
                        // An empty attachment list is replaced by null before it is passed on.
                        if (oEmailFiles.Count == 0)
                            oEmailFiles = null;

                        // The recipient is the service company's Email column, and the subject
                        // comes from ServiceEmailSubject with 'Service Request' as the fallback.
                        this._Email.SendFromService(
                            readerServiceCompanyEmail["Email"].ToString(), 
                            _Settings.GetString("ServiceEmailSubject", "Service Request"),
                            sServiceEmailBody, 
                            oEmailVariableList,
                            this.AppUser.E_Mail,
                            null,
                            oEmailFiles
                            );
                    }
                }

                //rdirect to service.aspx with the new ticket
                Response.Redirect("./service.aspx?ticket=" + Uri.EscapeDataString(nServiceTicketNumber.ToString()), false);
            }
        }

        /// <summary>
        /// Reads the whole customizable HTML template into a string. The virtual path is mapped
        /// through the container's HttpServerUtilityBase, and File.OpenText throws if the file is
        /// absent.
        /// </summary>
        private String GetServiceTicketEmailBody()
        {
            using (StreamReader streamReader = File.OpenText(ObjectFactory.GetInstance<HttpServerUtilityBase>().MapPath("~/Customizable/ServiceTicketEmail.html")))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Handler for site-list changes: enables the system list only for a real site, then
        /// refills it through LoadSystems.
        /// </summary>
        protected void PopulateSystemDropDownList_OnIndexChanged(object sender, EventArgs e)
        {
            //enable / diable the system drop down list based on the site selection
            this.ddlSystemList.Enabled = this.ddlSiteList.SelectedItem.Value == "--Select Site--" ? false : true;

            this.LoadSystems();
        }

        /// <summary>
        /// Builds a Document from one upload box and its description box, reading the whole file
        /// into memory. COMPANY_ID must be a numeric app setting, or Int32.Parse throws.
        /// </summary>
        private Document GetDoc(FileUpload fuFile, TextBox txtDesc)
        {
            Document oDocument = new Document();
            oDocument.QualelixCompany_Id = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["COMPANY_ID"]);
            oDocument.FileName = fuFile.FileName;
            // Stamped with the server's local time.
            oDocument.UploadDate = DateTime.Now;
            oDocument.UserDescription = txtDesc.Text;
            // Records the uploading account; for example, account 'acct1' gives 'Web:acct1'.
            oDocument.UserCode = "Web:" + this.AppUser.Account_Name;
            using (Stream stream = fuFile.PostedFile.InputStream)
            {
                // Create a byte array to stream the file data into.
                byte[] data = new BinaryReader(stream).ReadBytes((int)stream.Length);
                // FileSize is the number of bytes actually read, and the using block disposes the
                // posted file's input stream once reading is done.
                oDocument.FileData = data;
                oDocument.FileSize = oDocument.FileData.Length;
                oDocument.Reference_1 = "0";
                oDocument.Service_Ticket_Id = "0";

                return oDocument;
            }
        }

        /// <summary>
        /// Refills or resets the system list from the site list's current selection; an empty
        /// selected value leaves the list untouched.
        /// </summary>
        private void LoadSystems()
        {
            //a little defensive programming traps the error that occurs when you backspace over the "Select Site" item in the dropdown
            if (!String.IsNullOrEmpty(this.ddlSiteList.SelectedItem.Value))
            {
                if (this.ddlSiteList.SelectedItem.Value != "--Select Site--") // incase the user just did a post back on this 
                {
                    // Site values are the trimmed ids set in Page_Load, so this conversion expects
                    // a number.
                    int nSelectedItemIndex = Convert.ToInt32(this.ddlSiteList.SelectedItem.Value);
                    this.PopulateSystemDropDownList(nSelectedItemIndex);
                }
                else
                {
                    // With the placeholder selected, the system list is reset to one disabled
                    // entry.
                    this.ddlSystemList.Items.Clear();
                    this.ddlSystemList.Items.Add("--None Available--");
                    this.ddlSystemList.SelectedIndex = 0;
                    this.ddlSystemList.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Queries the systems at one site within the user's service company, account and contact
        /// scope, fills the system list, and turns submit on or off to match.
        /// </summary>
        private void PopulateSystemDropDownList(int Site_Id)
        {
            using (SqlDataReader sqlreader = ServiceModule.PopulateSystemList(
                Convert.ToInt32(this.AppUser.Service_Company_ID), 
                Convert.ToBoolean(this.AppUser.Is_Master_Account),
                Convert.ToInt32(this.AppUser.Customer_ID),
                Convert.ToInt32(this.AppUser.Customer_Contact_ID),
                Site_Id))
            {
                if (sqlreader.Read())
                {
                    // Index 0 becomes the placeholder, so real systems start at index 1.
                    this.ddlSystemList.Items.Clear();
                    this.ddlSystemList.Items.Add("--Select System--");
                    // Read once before the loop; it defaults to true.
                    bool showAlarmAccount = _Settings.GetBool("ShowAlarmAccountCreatingServiceTicket", true);

                    do
                    {
                        string sSystemType = sqlreader["System_Code"].ToString();
                        string sAlarmAccount = sqlreader["Alarm_Account"].ToString();
                        string sSystem_Id = sqlreader["Customer_System_Id"].ToString();
                        ListItem oNewItem = new ListItem();
                        // With the alarm account shown, the text is 'System_Code (Alarm_Account)',
                        // for example 'FIRE (1234)'; otherwise it is just the code. The value is
                        // the system id later sent to CreateTicket.
                        oNewItem.Text = showAlarmAccount ? sSystemType + " (" + sAlarmAccount + ")" : sSystemType;
                        oNewItem.Value = sSystem_Id;
                        this.ddlSystemList.Items.Add(oNewItem);
                    } while (sqlreader.Read());
                    // Two items means the placeholder plus one system, and that system is then
                    // selected automatically.
                    if (ddlSystemList.Items.Count == 2)
                        ddlSystemList.SelectedIndex = 1;
                    // Turns submit back on, since an earlier empty result may have disabled it.
                    this.btnSubmit.Enabled = true;
                }
                else
                {
                    // When the site has no systems, the list gets one disabled entry, submit is
                    // turned off and a message is shown.
                    this.ddlSystemList.Items.Clear();
                    this.ddlSystemList.Items.Add("--None Available--");
                    this.ddlSystemList.Enabled = false;
                    this.btnSubmit.Enabled = false;
                    lblMsg.Text = "User does not have access to System information! Cannot add a Service Ticket!";
                }
            }
        }

        #region Web Form Designer generated code

        protected UpdatePanel upPnl;
        /// <summary>
        /// Blanked by Page_Load on every request and filled only by the empty-result paths.
        /// </summary>
        protected Label lblMsg;
        protected Table CreateNewTicketTable;
        protected Label Label1;
        /// <summary>
        /// Holds site ids as item values, with the placeholder at index 0 when there are sites.
        /// </summary>
        protected DropDownList ddlSiteList;
        protected DropDownList ddlSystemList;
        protected CompareValidator cpvSiteList;
        protected CompareValidator cpvSystemList;
        protected Label Label2;
        protected TextBox txtRequestedBy;
        protected Label Label3;
        protected TextBox txtPhoneNumber;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected Label Label5;
        protected DropDownList ddlProblemDropDownList;
        protected CompareValidator ProblemDropDownList_Compare;
        protected Label Label6;
        protected DropDownList ddlPriorityDropDownList;
        protected Label lblComments;
        protected TextBox txtComments;
        protected RequiredFieldValidator rfvComments;
        protected Label lblNote1;
        protected TextBox txtNote1;
        protected Label lblNote2;
        protected TextBox txtNote2;
        protected Label lblNote3;
        protected TextBox txtNote3;
        protected Label Label15;
        protected Label Label13;
        protected FileUpload fuAttachmentFile1;
        protected Label Label8;
        protected Label Label4;
        protected TextBox txtAttachmentDescription1;
        protected RequiredFieldValidator rfvAttachmentDescription1;
        protected Label Label16;
        protected FileUpload fuAttachmentFile2;
        protected Label Label10;
        protected Label Label9;
        protected TextBox txtAttachmentDescription2;
        protected RequiredFieldValidator rfvAttachmentDescription2;
        protected Label Label17;
        protected FileUpload fuAttachmentFile3;
        protected Label Label12;
        protected Label Label11;
        protected TextBox txtAttachmentDescription3;
        protected RequiredFieldValidator rfvAttachmentDescription3;
        protected Button btnSubmit;

        #endregion Web Form Designer generated code
    }
}
