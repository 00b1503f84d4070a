/*
 * Builds an HTML table of master account billing lines for one invoice, grouped by the item range
 * in column 3 and then by the item description in column 4. Page_Load passes the invoice number
 * string to Invoices.GetMasterAccountInvoiceDetails together with a callback. The callback walks
 * the reader and writes each row through a chain of row writers. It adds up column 7 into Total
 * and finishes with a total row. The grouping state lives only inside that callback, while Total
 * is kept on the control.
 */
using System;
using System.Web.UI.WebControls;
using LansaLor.SWSBill;

namespace LansaLor.invoices
{
    public partial class MasterAccountBillerInvoiceDetail : System.Web.UI.UserControl
    {
        public int InvoiceNumber { get; set; }
        public string SInvoiceNumber { get; set; }
        public decimal Total { get; set; }

        /// <summary>
        /// The string form is always kept for fetching. InvoiceNumber is set only when the string
        /// parses, so "A17" leaves it at 0.
        /// </summary>
        public MasterAccountBillerInvoiceDetail(string invoiceNumber)
        {
            SInvoiceNumber = invoiceNumber;

            int i = 0;
            if (int.TryParse(invoiceNumber, out i))
            {
                InvoiceNumber = i;
            }
            Total = 0.00M;
        }

        /// <summary>
        /// With this constructor SInvoiceNumber stays null and Total starts at the default 0.
        /// </summary>
        public MasterAccountBillerInvoiceDetail()
        {
        }

        /// <summary>
        /// Everything the table shows comes from this fetch; the callback fills
        /// MasterAccountBillingDetails.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            SWSBill.Invoices.GetMasterAccountInvoiceDetails(SInvoiceNumber, _PopulateMasterAccountBillingDetailsFieldsFromReader);
        }

        /// <summary>
        /// Expects the rows ordered so that equal ranges and descriptions are adjacent. The columns
        /// used are 0 to 4 for text, 7 for the amount, and 8 and 9 for dates.
        /// </summary>
        private void _PopulateMasterAccountBillingDetailsFieldsFromReader(System.Data.IDataReader reader)
        {
            string currentItemRange = "";
            string currentItemDescription = "";
            bool populate = true;

            // An empty result adds nothing at all, not even the total row.
            if (!reader.Read())
            {
                return;
            }

            do
            {
                // We have a blank row after each system and other rows
                TableRow tr = new TableRow();

                //If the item range changes
                if (currentItemRange != (string)reader[3])
                {
                    // Write a blank row, except for the first time thru.
                    if (!populate) 
                    {
                        // The populate flag is true only before the first group, so blank spacer
                        // rows fall between groups and never before the first. For ranges A, A, B
                        // the rows are: A header, description, line, line, blank, B header,
                        // description, line.
                        TableRow blankTr = _GetBlankRow(5);
                        MasterAccountBillingDetails.Rows.Add(blankTr);
                    }

                    populate = false;

                    // The description is reset along with the range, so a new range always gets
                    // its own description heading. If the first row's range is an empty string, it
                    // equals the initial value, so that row gets no date heading.
                    currentItemRange = (string)reader[3];
                    currentItemDescription = (string)reader[4];

                    // Write a date range row
                    _WriteDateRangeRow(reader, tr);
                }
                //Otherwise if the item description changes
                else if (currentItemDescription != (string)reader[4])
                {
                    // The write order always ends in _WriteRegularRow: a date row writes a
                    // description and then a regular row, and a description row writes a regular
                    // row. So every reader row produces exactly one data line.
                    currentItemDescription = (string)reader[4];

                    // Write a description row
                    _WriteDescriptionRow(reader, tr);
                }
                //Otherwise just write a regular row
                else
                {
                    _WriteRegularRow(reader, tr);
                }

                // Every row's amount is added, whichever heading path it took; a DBNull amount
                // counts as 0. For amounts 10.00, null and 2.50 the Total is 12.50.
                Total = Total + (reader.IsDBNull(7) ? 0.00M : (decimal)reader[7]);

            } while (reader.Read());

            // Write the Total Row
            MasterAccountBillingDetails.Rows.Add(_GetBlankRow(5));
            var totalRow = new TableRow();
            for (int i = 0; i < 4; i++)
            {
                totalRow.Cells.Add(new TableCell {Text = " &nbsp;"});
            }
            // The total cell follows four padding cells and spans 5 columns. "C2" formats the
            // value as currency with two decimals in the current culture.
            var totalCell = new TableCell { Text = "Total: " + Total.ToString("C2"), Font = { Bold = true }, ColumnSpan = 5 };
            totalRow.Cells.Add(totalCell);
            MasterAccountBillingDetails.Rows.Add(totalRow);
        }

        /// <summary>
        /// Adds the bold range heading across all five columns and then passes the same reader row
        /// on, so the row is also shown under its description.
        /// </summary>
        private void _WriteDateRangeRow(System.Data.IDataReader reader, TableRow tr)
        {
            //write date
            var tc = new TableCell {Text = (string) reader[3]};
            tc.Font.Bold = true;
            tc.ColumnSpan = 5;
            tr.Cells.Add(tc);
            MasterAccountBillingDetails.Rows.Add(tr);

            // Write a description row
            _WriteDescriptionRow(reader, new TableRow());
        }

        /// <summary>
        /// The description is HTML-encoded because it is database text written into cell markup.
        /// </summary>
        private void _WriteDescriptionRow(System.Data.IDataReader reader, TableRow tr)
        {
            // Write a line for the message
            var tc = new TableCell { Text = System.Web.HttpUtility.HtmlEncode((string)reader[4]) };
            tc.Font.Bold = true;
            tc.ColumnSpan = 5;
            tr.Cells.Add(tc);
            MasterAccountBillingDetails.Rows.Add(tr);
            // Write a regular row
            _WriteRegularRow(reader, new TableRow());
        }

        /// <summary>
        /// Writes five cells: customer number, encoded name, encoded address, a date column and the
        /// amount.
        /// </summary>
        private void _WriteRegularRow(System.Data.IDataReader reader, TableRow tr)
        {
            // Write the customernumber
            var tc = new TableCell {Text = reader[0].ToString()};
            tc.Font.Bold = false;
            tr.Cells.Add(tc);


            //write customer name
            tc = new TableCell { Text = System.Web.HttpUtility.HtmlEncode(reader[1].ToString()) };
            tr.Cells.Add(tc);

            //Write Address
            tc = new TableCell { Text = System.Web.HttpUtility.HtmlEncode(reader[2].ToString()) };
            tr.Cells.Add(tc);

            //write the item range
            tc = new TableCell { Text = reader[3].ToString()};
            tc.HorizontalAlign = HorizontalAlign.Center;
            // Column 3's text is always replaced: only the range "PRORATED CHARGES/CREDITS" shows
            // the dates from columns 8 and 9, and any other range shows a blank cell.
            if (tc.Text == "PRORATED CHARGES/CREDITS")
            {
                tc.Text = ((DateTime)reader[8]).ToShortDateString() + " - " 
                    + ((DateTime)reader[9]).ToShortDateString();
            }
            else
            {
               tc.Text = " &nbsp;";
            }

            tr.Cells.Add(tc);

            //write amount
            var amount = reader[7] ?? "";
            // DBNull gives an empty string here, so a null amount shows an empty cell. Any other
            // value is cast to decimal and shown with two decimals, so 12.5 shows as "12.50".
            tc = string.IsNullOrEmpty(amount.ToString())
                        ? new TableCell {Text = amount.ToString()}
                        : new TableCell {Text = ((decimal) amount).ToString("F2")};
            tc.HorizontalAlign = HorizontalAlign.Right;

            tr.Cells.Add(tc);
            MasterAccountBillingDetails.Rows.Add(tr);
        }

        private TableRow _GetBlankRow(int numberCells)
        {
            var blankTr = new TableRow();

            for (int i = 0; i < numberCells; i++)
            {
                TableCell tc = new TableCell {Text = " &nbsp;"};
                blankTr.Cells.Add(tc);
            }

            return blankTr;
        }

    }
}
