/*
 * Fills a six-column details table with an invoice's lines per customer site. _HandleDetailsLoad
 * asks Invoices.GetMasterAccountInvoiceDetailsByCustomer for the rows of InvoiceNumber. It passes
 * _PopulateDetailsTable as the callback that turns each reader row into a table row. InvoiceNumber
 * must be set before that handler runs.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using MelneRex.Data;
using LansaLor.SWSBill;
using LansaLor.SWSCore;

namespace LansaLor.invoices
{
    public partial class MasterAccountByCustomer : System.Web.UI.UserControl
    {
        public string InvoiceNumber { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads columns by name, so column order in the result does not matter. Text values are
        /// HTML-encoded through _PaddedCell, while the numeric amount is written as is.
        /// </summary>
        private void _PopulateDetailsTable(IDataReader reader)
        {
            while(reader.Read())
            {
                string customerNumber = reader.ReadString("Customer_Number", null);
                string siteName = reader.ReadString("Site_Name", null);
                string siteAddress = reader.ReadString("Address_1", null);
                string systemNumber = reader.ReadString("System_Number", null);
                string itemDescription = reader.ReadString("Item_Description", null);
                // GetDecimal needs a non-null Item_Amount; a DBNull value would throw.
                var itemAmount = reader.GetDecimal(reader.GetOrdinal("Item_Amount"));

                var tableRow = new TableRow();

                tableRow.Cells.Add(_PaddedCell(customerNumber));
                tableRow.Cells.Add(_PaddedCell(siteName));
                tableRow.Cells.Add(_PaddedCell(siteAddress));
                tableRow.Cells.Add(_PaddedCell(systemNumber));
                tableRow.Cells.Add(_PaddedCell(itemDescription));

                // Always two decimals, so 7 becomes "7.00" and 3.456 becomes "3.46".
                var amountString = string.Format("{0:0.00}", itemAmount);
                tableRow.Cells.Add(new TableCell { Text = amountString, CssClass = "TableCellAlignRightNoPad" });

                DetailsTable.Rows.Add(tableRow);

            }
        }

        private static TableCell _PaddedCell(string text)
        {
            return new TableCell { Text = System.Web.HttpUtility.HtmlEncode(text), CssClass = "TableCellAlignLeft"};
        }

        /// <summary>
        /// Four empty cells followed by the label and the value make six cells, the same width as a
        /// detail row, so the total lines up under the amount column.
        /// </summary>
        private TableRow _GetSiteTotalRow(decimal siteTotal)
        {
            var tableRow = new TableRow();
            var totalMessageCell = new TableCell { Text = "Total:", CssClass = "TableCellAlignRightNoPad" };
            var totalValueCell = new TableCell { Text = siteTotal.ToString("0.00"), CssClass = "TableCellAlignRightNoPad" };
            tableRow.Cells.AddRange(new[] { new TableCell(), new TableCell(), new TableCell(), new TableCell(), totalMessageCell, totalValueCell });

            return tableRow;
        }

        /// <summary>
        /// Fetches the rows for InvoiceNumber and hands each reader to _PopulateDetailsTable.
        /// </summary>
        protected void _HandleDetailsLoad(object sender, EventArgs e)
        {
            Invoices.GetMasterAccountInvoiceDetailsByCustomer(InvoiceNumber, _PopulateDetailsTable);
        }
    }

}
