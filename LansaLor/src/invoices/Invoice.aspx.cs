/*
 * Renders one invoice page for the invoice identifier in the query string. Page_Load reads that
 * identifier and redirects when it is missing. It then checks that the current user may see the
 * invoice, and when CMD is PRT it adds a print stylesheet. Master-account invoices get only their
 * header fields filled, and their body comes from loaded user controls. Other invoices fill the
 * header, amount tables and line items from one reader callback, then a payments table from a
 * second query keyed by the numeric invoice id. Every callback writes straight into the page's
 * controls, so each depends on the column names that the views return.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using MelneRex;
using MelneRex.Data;
using LansaLor.SWSBill;
using LansaLor.SWSCore;
using StructureMap;
using ListItem = System.Web.UI.WebControls.ListItem;

namespace LansaLor.invoices
{
    public partial class invoice : AppPageBase
    {
        /// <summary>
        /// The steps run in a fixed order: parse, then authorize, then fetch. The authorization
        /// check throws on failure, so no invoice data is read for a user who is refused.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string sInvoice = "";
            // Returns true when the invoice key is absent or decodes to an empty string. As a side
            // effect it sets a first payment link, which the populate callbacks may overwrite
            // later.
            if (_CannotParseQueryString(out sInvoice))
            {
                // The return stops the rest of Page_Load from running for a missing invoice,
                // whatever the redirect does to the response.
                RedirectToDefault(true);
                return;
            }
            _TestCustomerCanViewInvoice(sInvoice);

            // Query string keys are matched case-insensitively, so the printable link's "Cmd=PRT"
            // is found under "CMD". The value comparison with "PRT" is case-sensitive, so "prt"
            // does not switch on print mode.
            if (Request.QueryString["CMD"].ToStringOrDefault(string.Empty) == "PRT")
            {
                // Adds a stylesheet link element to the page's controls, and only in print mode.
                HtmlLink cssLink = new HtmlLink { Href = "~/css/HideExceptDiv.css" };
                cssLink.Attributes.Add("rel", "stylesheet");
                cssLink.Attributes.Add("type", "text/css");
                Controls.Add(cssLink);
            }

            // In the master-account branch, five tables defined in the markup are hidden and both
            // placeholders are shown. Only the header text fields and the loaded user controls
            // stay visible.
            if (Invoices.IsMasterAccount(sInvoice))
            {
                AmountDueTable.Visible = false;
                BillAmountTable.Visible = false;
                BillCustomerTable.Visible = false;
                tblPayments.Visible = false;
                ItemTable.Visible = false;
                InvoicePlaceholder.Visible = true;
                InvoiceDetailsPlaceholder.Visible = true;
                // FetchView hands its reader to the callback. The header-only variant reads just
                // the first row and builds no line items.
                Invoices.FetchView(sInvoice, reader => _PopulateInvoiceHeaderFromReader(reader, sInvoice));
                // The biller control is added to InvoicePlaceholder first. Any by-customer control
                // that _LoadMasterAccountDetails adds later therefore renders after it in the same
                // placeholder.
                var control = SWSCore.ExtensionMethods.LoadControl(Page, "~/invoices/MasterAccountBillerInvoice.ascx", sInvoice);
                InvoicePlaceholder.Controls.Add(control);
                _LoadMasterAccountDetails(sInvoice);
            }
            else
            {
                // The full variant consumes every row of the reader as a line item, after taking
                // the header fields from the first row.
                Invoices.FetchView(sInvoice, reader => _PopulateInvoiceFieldsFromReader(reader, sInvoice));
                // The payments query is keyed by the numeric id from GetInvoiceId, which is then
                // passed back in as a string.
                int invoiceNumber = Invoices.GetInvoiceId(sInvoice);
                Payments.PaymentsAndCredits(invoiceNumber.ToString(), _PopulatePaymentFieldsFromReader);
            }
        }

        /// <summary>
        /// Lets employees through without asking the authorizer, because of short-circuit
        /// evaluation. Any other user needs CanViewInvoice to return true for their account and
        /// this invoice id.
        /// </summary>
        private void _TestCustomerCanViewInvoice(string invoiceNumberString)
        {
            int idValue;
            // A non-numeric identifier such as "A12" fails TryParse and becomes id 0 before it
            // reaches the authorizer.
            int invoiceId = int.TryParse(invoiceNumberString, out idValue) ? idValue : 0;

            // Resolves the authorizer from the StructureMap container on each call, so the
            // container's configuration decides which implementation runs.
            var authorizer = ObjectFactory.GetInstance<ICustomerDataAuthorizer>();

            if (AppUser.Is_Employee || authorizer.CanViewInvoice(AppUser.Account_ID, invoiceId)) return;

            // The raw identifier is echoed back to the user, so it is HTML-encoded inside the
            // message. The exception that follows carries the unencoded value as data.
            AppErrors.TryWriteErrorMessageForUser("You are not authorized to view Invoice #" + HttpUtility.HtmlEncode(invoiceNumberString) + ".");
            throw new LansaLorException("Customer is not authorized to view the requested Invoice Number.")
                .AddData("invoiceNumber", invoiceNumberString);
        }

        /// <summary>
        /// Chooses between two detail layouts for a master account, based on an app setting that
        /// defaults to false when it is not configured.
        /// </summary>
        private void _LoadMasterAccountDetails(string sInvoice)
        {

            bool showMasterAccountsByCustomer = ObjectFactory.GetInstance<IAppSettings>().GetBool("ShowMasterAccountInvoicesByCustomer", false);

            if (showMasterAccountsByCustomer)
            {
                // The by-customer control is given the invoice through its InvoiceNumber property
                // and placed in InvoicePlaceholder. InvoiceDetailsPlaceholder then stays empty.
                var control = Page.LoadControl(WebConstants.VirtualPathToMasterAccountByCustomer) as MasterAccountByCustomer;
                control.InvoiceNumber = sInvoice;
                InvoicePlaceholder.Controls.Add(control);

            }
            else
            {
                // The default layout loads the detail control with the invoice string as its
                // argument and puts it in the details placeholder.
                var control = SWSCore.ExtensionMethods.LoadControl(Page, "~/invoices/MasterAccountBillerInvoiceDetail.ascx", sInvoice);
                InvoiceDetailsPlaceholder.Controls.Add(control);
            }
        }

        /// <summary>
        /// Builds one table row of four cells per payment or credit: date, type, check number and
        /// amount. A null reader hides the table, and so does a reader that yields no rows, through
        /// the noPayments flag.
        /// </summary>
        private void _PopulatePaymentFieldsFromReader(IDataReader reader)
        {
            if (reader == null)
            {
                tblPayments.Visible = false;
                return;
            }

            bool noPayments = true;

            while (reader.Read())
            {
                noPayments = false;
                TableRow paymentRow = new TableRow();
                TableCell cellPymtDate = new TableCell();
                if (reader["date"] != DBNull.Value)
                    cellPymtDate.Text = DateTime.Parse(reader["date"].ToString()).ToShortDateString();
                paymentRow.Cells.Add(cellPymtDate);

                TableCell cellType = new TableCell();
                if (reader["Payment_Method_Code"] != DBNull.Value)
                {
                    // The method code "Credit Memo" is shown as "Credit", and every other code is
                    // shown HTML-encoded as it stands.
                    if ((string)reader["Payment_Method_Code"] == "Credit Memo")
                    {
                        cellType.Text = "Credit";
                    }
                    else
                        cellType.Text = HttpUtility.HtmlEncode((string)reader["Payment_Method_Code"]);
                }
                paymentRow.Cells.Add(cellType);

                TableCell cellCheckNum = new TableCell();
                // A check number appears only when the displayed type is exactly "Check". For any
                // other method the cell stays empty, even when a number is stored.
                if (reader["Check_Number"] != DBNull.Value && cellType.Text == "Check")
                    cellCheckNum.Text = HttpUtility.HtmlEncode((string)reader["Check_Number"]);
                paymentRow.Cells.Add(cellCheckNum);

                TableCell cellAmount = new TableCell();
                if (reader["Amount"] != DBNull.Value)
                {
                    // Negative amounts lose their minus sign and are wrapped in parentheses. For
                    // example, -25.5 becomes "25.5", which formats as "$25.50" and is shown as
                    // "($25.50)" under an en-US culture. Zero counts as non-negative and shows as
                    // "$0.00".
                    if (double.Parse(reader["Amount"].ToString()) >= 0)
                        cellAmount.Text = string.Format("{0:C2}", double.Parse(reader["Amount"].ToString()));
                    else
                        cellAmount.Text = "(" + string.Format("{0:C2}", double.Parse(reader["Amount"].ToString().Replace("-", ""))) + ")";
                }
                paymentRow.Cells.Add(cellAmount);

                tblPayments.Rows.Add(paymentRow);
            }

            if (noPayments)
                tblPayments.Visible = false;
        }

        /// <summary>
        /// Fills the header, address, amount and memo fields from the first row, then builds the
        /// line-item table from that row and every row after it. If the reader has no rows, it
        /// returns at once and leaves every control as the markup defined it.
        /// </summary>
        private void _PopulateInvoiceFieldsFromReader(IDataReader reader, string sInvoice)
        {
            if (!reader.Read()) return;
            // The printable link points back to this page with Cmd=PRT and the escaped invoice
            // identifier, which turns on the print stylesheet in Page_Load.
            HyperLinkPrintableVersion.NavigateUrl = "./Invoice.aspx?Cmd=PRT&invoice=" + Uri.EscapeDataString(sInvoice);


            CompanyName.Text = HttpUtility.HtmlEncode(reader["Company_Name"].ToString());
            Address1.Text = HttpUtility.HtmlEncode(reader["Company_Address_1"].ToString());
            Address2.Text = HttpUtility.HtmlEncode(reader["Company_Address_2"].ToString());
            Address3.Text = HttpUtility.HtmlEncode(reader["Company_Address_3"].ToString());

            // Only a value of exactly 10 characters is formatted, and it must be all digits for
            // long.Parse to succeed. For example, "5551234567" becomes "(555) 123-4567". Any other
            // length leaves the label as it was.
            if ((reader["Company_Phone"].ToString() != "") && (reader["Company_Phone"].ToString().Length == 10))
            {
                CompanyPhoneNumber1.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone"].ToString()));
            }

            if ((reader["Company_Phone2"].ToString() != "") && (reader["Company_Phone2"].ToString().Length == 10))
            {
                CompanyPhoneNumber2.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone2"].ToString()));
            }

            InvoiceNumberField.Text = HttpUtility.HtmlEncode(reader["Invoice_Number"].ToString());
            // The invoice date is reparsed from its string form and shown in the current culture's
            // short date pattern.
            InvoiceDateField.Text = string.Format("{0:d}", DateTime.Parse(reader["Invoice_Date"].ToString()));

            DueDateField.Text = string.Format("{0:d}", reader.ReadDate("Invoice_Due_Date").Value);

            InvoiceBillToName.Text = HttpUtility.HtmlEncode(reader["Bill_Name"].ToString());
            InvoiceBillToAddress1.Text = HttpUtility.HtmlEncode(reader["Bill_Address_1"].ToString());
            InvoiceBillToAddress2.Text = HttpUtility.HtmlEncode(reader["Bill_Address_2"].ToString());

            // When the third bill-to line is empty, it is built from city, state and zip, for
            // example "Springfield, IL 62701". A DBNull field adds an empty string to the
            // concatenation.
            if (!string.IsNullOrEmpty(reader["Bill_Address_3"].ToString()))
            {
                InvoiceBillToAddress3.Text = HttpUtility.HtmlEncode(reader["Bill_Address_3"].ToString());
            }
            else
            {
                InvoiceBillToAddress3.Text = HttpUtility.HtmlEncode(reader["Bill_City"] + ", " + reader["Bill_State"] + " " + reader["Bill_Zip_Code"]);
            }

            InvoiceRemitToName.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Name"].ToString());
            InvoiceRemitToAddress1.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Address_1"].ToString());
            InvoiceRemitToAddress2.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Address_2"].ToString());
            InvoiceRemitToAddress3.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Address_3"].ToString());

            // Net due is converted from text and must parse. A pending payment that is missing or
            // unparsable leaves pendingPayments at 0, because the TryParse result is ignored.
            double netDue = Convert.ToDouble(reader["Invoice_Net_Due"].ToString());
            NetDueField.Text = string.Format("{0:C2}", netDue);
            double pendingPayments;
            double.TryParse(reader["Pending_Payment"].ToString(), out pendingPayments);

            BillCustomerNameField.Text = HttpUtility.HtmlEncode(reader["Bill_Name"].ToString());
            BillCustomerNumberField.Text = HttpUtility.HtmlEncode(reader["Customer_Number"].ToString());
            BillPONumberField.Text = HttpUtility.HtmlEncode(reader["PO_Number"].ToString());

            lblMemos.Text = HttpUtility.HtmlEncode(reader["Memo"].ToString());
            // The memo table is hidden when the memo is empty. HTML-encoding keeps an empty string
            // empty, so testing the encoded label text gives the same result as testing the raw
            // memo.
            if (string.IsNullOrEmpty(lblMemos.Text))
            {
                tblMemo.Visible = false;
            }

            // Unlike DueDateField above, these two bill fields format the ReadDate result
            // directly, without taking .Value.
            BillInvoiceDateField.Text = string.Format("{0:d}", reader.ReadDate("Invoice_Date"));

            BillDueDateField.Text = string.Format("{0:d}", reader.ReadDate("Invoice_Due_Date"));

            CompanyFooterName.Text = HttpUtility.HtmlEncode(reader["Company_Name"].ToString());
            CompanyFooterAddress1.Text = HttpUtility.HtmlEncode(reader["Company_Address_1"].ToString());
            CompanyFooterAddress2.Text = HttpUtility.HtmlEncode(reader["Company_Address_2"].ToString());
            CompanyFooterAddress3.Text = HttpUtility.HtmlEncode(reader["Company_Address_3"].ToString());

            if ((reader["Company_Phone"].ToString() != "") && (reader["Company_Phone"].ToString().Length == 10))
            {
                CompanyFooterPhoneNumber1.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone"].ToString()));
            }

            if ((reader["Company_Phone2"].ToString() != "") && (reader["Company_Phone2"].ToString().Length == 10))
            {
                CompanyFooterPhoneNumber2.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone2"].ToString()));
            }

            BillAmountDateField.Text = string.Format("{0:d}", DateTime.Parse(reader["Invoice_Date"].ToString()));

            // Credit, payment and tax are kept as text here. They are converted later for the
            // balance, the tax row and the credits row.
            string invoiceCredit = reader["Invoice_Credit"].ToString();
            string invoicePayment = reader["Invoice_Payment"].ToString();
            string invoiceSalesTax = reader["Invoice_Tax_Amount"].ToString();
            BillAmountInvoiceField.Text = HttpUtility.HtmlEncode(reader["Invoice_Number"].ToString());
            BillAmountDescriptionField.Text = HttpUtility.HtmlEncode(reader["Invoice_Description"].ToString());
            BillAmountAmountField.Text = string.Format("{0:C2}", Convert.ToDouble(reader["Invoice_Amount"].ToString()));
            // Balance due is the invoice amount minus credits and payments. For example, 100 - (10
            // + 40) is shown as "$50.00".
            BillAmountBalanceDueField.Text = string.Format("{0:C2}", Convert.ToDouble(reader["Invoice_Amount"].ToString()) - (Convert.ToDouble(invoiceCredit) + Convert.ToDouble(invoicePayment)));
            // The pay link is hidden when nothing is owed or a payment is pending. "Paid" in red
            // appears only when both values are exactly zero. A net due of -5 with nothing pending
            // hides the link but keeps the label's markup text.
            if ((netDue <= 0) || (pendingPayments > 0))
            {
                HyperLinkMakePayment.Visible = false;
                lblPaymentPending.Visible = true;

                if ((pendingPayments == 0) && (netDue == 0))
                {
                    lblPaymentPending.ForeColor = System.Drawing.Color.Red;
                    lblPaymentPending.Text = "Paid";
                }
            }
            // Overwrites the link set in _CannotParseQueryString, using this path casing. The URL
            // is set even when the link has just been hidden.
            HyperLinkMakePayment.NavigateUrl = "~/Payment_Methods/payment.aspx?invoice=" + Uri.EscapeDataString(sInvoice);

            // Clears any rows the markup supplied, so the header row built next is always the
            // first row of the table.
            ItemTable.Rows.Clear();

            TableRow iRow;
            iRow = new TableRow();
            ItemTable.Rows.Add(iRow);

            TableHeaderCell iCol0;
            iCol0 = new TableHeaderCell();
            iCol0.ID = "InvoiceQuantityHeader";
            iCol0.CssClass = "TableCellAlignLeft";
            iCol0.Text = "Quantity";
            iRow.Cells.Add(iCol0);

            TableHeaderCell iCol1;
            iCol1 = new TableHeaderCell();
            iCol1.ID = "InvopiceDescriptionHeader";
            iCol1.CssClass = "TableCellAlignLeft";
            iCol1.Text = "Description";
            iRow.Cells.Add(iCol1);

            TableHeaderCell iCol2;
            iCol2 = new TableHeaderCell();
            iCol2.ID = "InvoiceRateHeader";
            iCol2.CssClass = "TableCellAlignLeft";
            iCol2.Text = "Rate";
            iRow.Cells.Add(iCol2);

            TableHeaderCell iCol3;
            iCol3 = new TableHeaderCell();
            iCol3.ID = "InvoiceAmountHeader";
            iCol3.CssClass = "TableCellAlignRight";
            iCol3.Text = "Amount";
            iRow.Cells.Add(iCol3);

            // A do-while loop is used because the first row has already been read for the header.
            // The counter starts at 1 and gives cell IDs such as quantity_1. The subtotal sums
            // line amounts only, so 30.00 and 12.50 give $42.50.
            int counter = 1;
            decimal subtotal = 0.00m;
            do
            {
                _AddSiteRow(reader);
                _AddItemRow(reader, counter);

                subtotal = subtotal + reader.GetDecimal(reader.GetOrdinal("Invoice_Item_Amount"));
                counter++;
            } while (reader.Read());

            TableRow itemRow = null;
            TableCell itemColumn = null;

            // A single-cell spacer row with a non-breaking space separates the line items from the
            // totals rows.
            itemRow = new TableRow();
            itemColumn = new TableCell();
            itemColumn.Text = "&nbsp;";
            itemRow.Cells.Add(itemColumn);
            ItemTable.Rows.Add(itemRow);

            // The subtotal row uses four cells so the label and value line up under the Rate and
            // Amount columns.
            itemRow = new TableRow();
            itemColumn = new TableCell();
            itemColumn.Text = "";
            itemRow.Cells.Add(itemColumn);

            itemColumn = new TableCell();
            itemColumn.Text = "";
            itemRow.Cells.Add(itemColumn);

            itemColumn = new TableCell();
            itemColumn.Text = "Subtotal:";
            itemColumn.CssClass = "TableCellAlignRight";
            itemRow.Cells.Add(itemColumn);

            itemColumn = new TableCell();
            itemColumn.Text = subtotal.ToString("C2");
            itemColumn.CssClass = "TableCellAlignRight";
            itemRow.Cells.Add(itemColumn);
            ItemTable.Rows.Add(itemRow);

            // The tax row is labelled "Tax" when GetGSTNumber returns null or empty. Otherwise it
            // reads "GST/HST: " followed by that number.
            TableRow gstRow;
            gstRow = new TableRow();
            ItemTable.Rows.Add(gstRow);

            TableCell gstCol0;
            gstCol0 = new TableCell();
            gstCol0.ID = "blank_1";
            gstCol0.Text = "";
            gstRow.Cells.Add(gstCol0);

            TableCell gstCol1;
            gstCol1 = new TableCell();
            gstCol1.ID = "InvoiceSalesTaxHeader";
            gstCol1.CssClass = "TableCellAlignLeft";
            string gstnum = Invoices.GetGSTNumber();
            if (string.IsNullOrEmpty(gstnum))
            {
                gstCol1.Text = "Tax";
            }
            else
            {
                gstCol1.Text = "GST/HST: " + gstnum;
            }
            gstRow.Cells.Add(gstCol1);

            TableCell gstCol2;
            gstCol2 = new TableCell();
            gstCol2.ID = "blank_2";
            gstCol2.Text = "";
            gstRow.Cells.Add(gstCol2);

            TableCell gstCol3;
            gstCol3 = new TableCell();
            gstCol3.ID = "InvoiceSalesTaxField";
            gstCol3.CssClass = "TableCellAlignRight";
            // The tax amount is the invoice-level value converted from the text captured earlier,
            // not a sum over the line items.
            gstCol3.Text = string.Format("{0:C2}", Convert.ToDouble(invoiceSalesTax));
            gstRow.Cells.Add(gstCol3);
            //end tax

            TableRow creditrow;
            // Credits and payments are shown together in parentheses, so credit 10 plus payment 40
            // reads "($50.00)". The table has no grand-total row; the net due appears in
            // NetDueField.
            creditrow = new TableRow();
            ItemTable.Rows.Add(creditrow);

            TableCell creditcol0;
            creditcol0 = new TableCell();
            creditcol0.ID = "blank_3";
            creditcol0.Text = "";
            creditrow.Cells.Add(creditcol0);

            TableCell creditcol1;
            creditcol1 = new TableCell();
            creditcol1.ID = "InvoiceCreditDueHeader";
            creditcol1.CssClass = "TableCellAlignLeft";
            creditcol1.Text = "Payments/Credit Applied";
            creditrow.Cells.Add(creditcol1);

            TableCell creditcol2;
            creditcol2 = new TableCell();
            creditcol2.ID = "blank_4";
            creditcol2.Text = "";
            creditrow.Cells.Add(creditcol2);

            TableCell creditcol3;
            creditcol3 = new TableCell();
            creditcol3.ID = "InvoicePayamentApplied";
            creditcol3.CssClass = "TableCellAlignRight";
            creditcol3.Text = "(" + string.Format("{0:C2}", (Convert.ToDouble(invoiceCredit) + Convert.ToDouble(invoicePayment))) + ")";
            creditrow.Cells.Add(creditcol3);
        }

        /// <summary>
        /// The master-account variant reads only the first row and builds only the header row of
        /// ItemTable. It also fills amount fields whose tables Page_Load has already hidden.
        /// </summary>
        private void _PopulateInvoiceHeaderFromReader(IDataReader reader, string sInvoice)
        {
            if (!reader.Read()) return;
            HyperLinkPrintableVersion.NavigateUrl = "./Invoice.aspx?Cmd=PRT&invoice=" + Uri.EscapeDataString(sInvoice);


            CompanyName.Text = HttpUtility.HtmlEncode(reader["Company_Name"].ToString());
            Address1.Text = HttpUtility.HtmlEncode(reader["Company_Address_1"].ToString());
            Address2.Text = HttpUtility.HtmlEncode(reader["Company_Address_2"].ToString());
            Address3.Text = HttpUtility.HtmlEncode(reader["Company_Address_3"].ToString());

            if ((reader["Company_Phone"].ToString() != "") && (reader["Company_Phone"].ToString().Length == 10))
            {
                CompanyPhoneNumber1.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone"].ToString()));
            }

            if ((reader["Company_Phone2"].ToString() != "") && (reader["Company_Phone2"].ToString().Length == 10))
            {
                CompanyPhoneNumber2.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone2"].ToString()));
            }

            InvoiceNumberField.Text = HttpUtility.HtmlEncode(reader["Invoice_Number"].ToString());
            InvoiceDateField.Text = string.Format("{0:d}", DateTime.Parse(reader["Invoice_Date"].ToString()));

            // Here the due date is computed rather than read from a column: the invoice date plus
            // Days_Net_Due. For example, 3/1 plus 30 days gives 3/31. Days_Net_Due must parse as a
            // number.
            DueDateField.Text = string.Format("{0:d}", DateTime.Parse(reader["Invoice_Date"].ToString()).AddDays(double.Parse(reader["Days_Net_Due"].ToString())));

            InvoiceBillToName.Text = HttpUtility.HtmlEncode(reader["Bill_Name"].ToString());
            InvoiceBillToAddress1.Text = HttpUtility.HtmlEncode(reader["Bill_Address_1"].ToString());
            InvoiceBillToAddress2.Text = HttpUtility.HtmlEncode(reader["Bill_Address_2"].ToString());

            if (!string.IsNullOrEmpty(reader["Bill_Address_3"].ToString()))
            {
                InvoiceBillToAddress3.Text = HttpUtility.HtmlEncode(reader["Bill_Address_3"].ToString());
            }
            else
            {
                InvoiceBillToAddress3.Text = HttpUtility.HtmlEncode(reader["Bill_City"] + ", " + reader["Bill_State"] + " " + reader["Bill_Zip_Code"]);
            }

            InvoiceRemitToName.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Name"].ToString());
            InvoiceRemitToAddress1.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Address_1"].ToString());
            InvoiceRemitToAddress2.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Address_2"].ToString());
            InvoiceRemitToAddress3.Text = HttpUtility.HtmlEncode(reader["Mail_Company_Address_3"].ToString());

            double netDue = Convert.ToDouble(reader["Invoice_Net_Due"].ToString());
            NetDueField.Text = string.Format("{0:C2}", netDue);
            double pendingPayments;
            double.TryParse(reader["Pending_Payment"].ToString(), out pendingPayments);

            BillCustomerNameField.Text = HttpUtility.HtmlEncode(reader["Bill_Name"].ToString());
            BillCustomerNumberField.Text = HttpUtility.HtmlEncode(reader["Customer_Number"].ToString());
            BillPONumberField.Text = HttpUtility.HtmlEncode(reader["PO_Number"].ToString());

            lblMemos.Text = HttpUtility.HtmlEncode(reader["Memo"].ToString());
            if (string.IsNullOrEmpty(lblMemos.Text))
            {
                tblMemo.Visible = false;
            }

            BillInvoiceDateField.Text = string.Format("{0:d}", DateTime.Parse(reader["Invoice_Date"].ToString()));

            BillDueDateField.Text = string.Format("{0:d}", DateTime.Parse(reader["Invoice_Date"].ToString()).AddDays(double.Parse(reader["Days_Net_Due"].ToString())));

            CompanyFooterName.Text = HttpUtility.HtmlEncode(reader["Company_Name"].ToString());
            CompanyFooterAddress1.Text = HttpUtility.HtmlEncode(reader["Company_Address_1"].ToString());
            CompanyFooterAddress2.Text = HttpUtility.HtmlEncode(reader["Company_Address_2"].ToString());
            CompanyFooterAddress3.Text = HttpUtility.HtmlEncode(reader["Company_Address_3"].ToString());

            if ((reader["Company_Phone"].ToString() != "") && (reader["Company_Phone"].ToString().Length == 10))
            {
                CompanyFooterPhoneNumber1.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone"].ToString()));
            }

            if ((reader["Company_Phone2"].ToString() != "") && (reader["Company_Phone2"].ToString().Length == 10))
            {
                CompanyFooterPhoneNumber2.Text = string.Format("{0:(###) ###-####}", long.Parse(reader["Company_Phone2"].ToString()));
            }

            BillAmountDateField.Text = string.Format("{0:d}", DateTime.Parse(reader["Invoice_Date"].ToString()));

            string invoiceCredit = reader["Invoice_Credit"].ToString();
            string invoicePayment = reader["Invoice_Payment"].ToString();
            string invoiceSalesTax = reader["Invoice_Tax_Amount"].ToString();
            BillAmountInvoiceField.Text = HttpUtility.HtmlEncode(reader["Invoice_Number"].ToString());
            BillAmountDescriptionField.Text = HttpUtility.HtmlEncode(reader["Invoice_Description"].ToString());
            BillAmountAmountField.Text = string.Format("{0:C2}", Convert.ToDouble(reader["Invoice_Amount"].ToString()));
            BillAmountBalanceDueField.Text = string.Format("{0:C2}", Convert.ToDouble(reader["Invoice_Amount"].ToString()) - (Convert.ToDouble(invoiceCredit) + Convert.ToDouble(invoicePayment)));
            if ((netDue <= 0) || (pendingPayments > 0))
            {
                HyperLinkMakePayment.Visible = false;
                lblPaymentPending.Visible = true;

                if ((pendingPayments == 0) && (netDue == 0))
                {
                    lblPaymentPending.ForeColor = System.Drawing.Color.Red;
                    lblPaymentPending.Text = "Paid";
                }
            }
            HyperLinkMakePayment.NavigateUrl = "~/Payment_Methods/payment.aspx?invoice=" + Uri.EscapeDataString(sInvoice);

            ItemTable.Rows.Clear();

            TableRow iRow;
            iRow = new TableRow();
            ItemTable.Rows.Add(iRow);

            TableHeaderCell iCol0;
            iCol0 = new TableHeaderCell();
            iCol0.ID = "InvoiceQuantityHeader";
            iCol0.CssClass = "TableCellAlignLeft";
            iCol0.Text = "Quantity";
            iRow.Cells.Add(iCol0);

            TableHeaderCell iCol1;
            iCol1 = new TableHeaderCell();
            iCol1.ID = "InvopiceDescriptionHeader";
            iCol1.CssClass = "TableCellAlignLeft";
            iCol1.Text = "Description";
            iRow.Cells.Add(iCol1);

            TableHeaderCell iCol2;
            iCol2 = new TableHeaderCell();
            iCol2.ID = "InvoiceRateHeader";
            iCol2.CssClass = "TableCellAlignLeft";
            iCol2.Text = "Rate";
            iRow.Cells.Add(iCol2);

            TableHeaderCell iCol3;
            iCol3 = new TableHeaderCell();
            iCol3.ID = "InvoiceAmountHeader";
            iCol3.CssClass = "TableCellAlignRight";
            iCol3.Text = "Amount";
            iRow.Cells.Add(iCol3);
        }

        /// <summary>
        /// Adds a site row only when Print_Sites_On_Bills is "Y", in any letter case. A null or
        /// other value adds nothing.
        /// </summary>
        private void _AddSiteRow(IDataReader reader)
        {
            if (!reader["Print_Sites_On_Bills"].ToStringOrDefault("").Equals("Y", StringComparison.InvariantCultureIgnoreCase))
                return;

            TableRow itemRow = new TableRow();
            ItemTable.Rows.Add(itemRow);

            // The single cell spans all four item columns, so the site text sits above its line
            // item across the full width.
            TableCell itemColumn = new TableCell { ColumnSpan = 4, Text = _GetSiteText(reader) };
            itemRow.Cells.Add(itemColumn);
        }

        /// <summary>
        /// Joins name, address and the two GE fields with ", ". Blank fields leave ", , " runs in
        /// the result.
        /// </summary>
        private static string _GetSiteText(IDataReader reader)
        {
            string siteInfo = reader["Site_Name"] + ", " + reader["Site_Address_1"] + ", " + reader["Site_GE1"];
            siteInfo += ", " + reader["Site_GE2Short"];
            // Two Replace passes are needed because a single pass leaves a gap. With two middle
            // fields blank, "A, , , D" becomes "A, , D" after the first pass and "A, D" after the
            // second. TrimEnd then removes a trailing ", " left by a blank last field.
            siteInfo = siteInfo.Replace(", , ", ", ").Replace(", , ", ", ").TrimEnd(' ', ',');
            return HttpUtility.HtmlEncode(siteInfo);
        }

        /// <summary>
        /// Adds one four-cell row for the current reader row. The counter suffix keeps the cell IDs
        /// distinct across rows.
        /// </summary>
        private void _AddItemRow(IDataReader reader, int counter)
        {
            TableRow itemRow = new TableRow();
            ItemTable.Rows.Add(itemRow);

            TableCell itemColumn = new TableCell();
            itemColumn.ID = "quantity_" + counter.ToString();
            itemColumn.CssClass = "TableCellAlignLeft";
            itemColumn.Text = HttpUtility.HtmlEncode(reader["Invoice_Item_Qty"].ToString());
            itemRow.Cells.Add(itemColumn);

            itemColumn = new TableCell();
            itemColumn.ID = "description_" + counter.ToString();
            itemColumn.CssClass = "TableCellAlignLeft";
            // When the service date range equals the fixed string compared here, only the
            // description is shown. Otherwise the range is appended after a comma.
            if (reader["Service_Date_Range"].ToString() != "12/30/1899-12/30/1899")
            {
                itemColumn.Text = HttpUtility.HtmlEncode(reader["Invoice_Item_Description"] + ", " + reader["Service_Date_Range"]);
            }
            else
            {
                itemColumn.Text = HttpUtility.HtmlEncode(reader["Invoice_Item_Description"].ToString());
            }
            itemRow.Cells.Add(itemColumn);

            itemColumn = new TableCell();
            itemColumn.ID = "rate_" + counter.ToString();
            itemColumn.CssClass = "TableCellAlignRight";
            // Rate and amount use N2 formatting with no currency symbol, unlike the C2 subtotal.
            // For example, 1234.5 shows as "1,234.50" in en-US. GetDecimal requires the column to
            // be read as a decimal.
            itemColumn.Text = string.Format("{0:N2}", reader.GetDecimal(reader.GetOrdinal("Invoice_Item_Rate")));
            itemRow.Cells.Add(itemColumn);

            itemColumn = new TableCell();
            itemColumn.ID = "amount_" + counter.ToString();
            itemColumn.CssClass = "TableCellAlignRight";
            itemColumn.Text = string.Format("{0:N2}", reader.GetDecimal(reader.GetOrdinal("Invoice_Item_Amount")));
            itemRow.Cells.Add(itemColumn);
        }

        /// <summary>
        /// On the early-return path, the out value is left as an empty string. A present key is
        /// unescaped once more, on top of the decoding ASP.NET has already done, and the result
        /// must be non-empty.
        /// </summary>
        private bool _CannotParseQueryString(out string sInvoice)
        {
            sInvoice = "";
            if (Request.QueryString["invoice"] == null)
            {
                return true;
            }

            sInvoice = Uri.UnescapeDataString(Request.QueryString["invoice"]);
            if (string.IsNullOrEmpty(sInvoice)) return true;

            // Sets the pay link as soon as the identifier is known, so the link has a target even
            // if the populate callbacks never run.
            HyperLinkMakePayment.NavigateUrl = "~/payment_methods/payment.aspx?invoice=" + Uri.EscapeDataString(sInvoice);
            return false;
        }
    }
}
