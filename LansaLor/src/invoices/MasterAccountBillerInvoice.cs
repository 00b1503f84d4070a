/*
 * Renders a master account invoice as a user control. On page load it asks Invoices for the
 * summary rows and then the totals, passing a reader callback for each. The summary callback fills
 * the MasterAccountBilling table with grouped rows and a running total. The totals callback fills
 * MasterAccountBillingTotals and copies the amount due into the parent's AmountDueField cell.
 * Page_Load uses SInvoiceNumber, so that must be set, for example through the string constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LansaLor.SWSBill;


namespace LansaLor.invoices
{
    public class MasterAccountBillerInvoice : System.Web.UI.UserControl
    {
        protected Table MasterAccountBilling;
        protected TableHeaderRow TableHeaderRow1;
        protected TableHeaderCell TableHeaderCell1;
        protected TableHeaderCell TableHeaderCell2;
        protected TableHeaderCell TableHeaderCell3;
        protected TableHeaderCell TableHeaderCell4;
        protected TableHeaderCell TableHeaderCell5;
        protected Table MasterAccountBillingTotals;

        public int InvoiceNumber { get; set; }
        public string SInvoiceNumber { get; set; }

        /// <summary>
        /// SInvoiceNumber keeps the raw text that Page_Load uses; InvoiceNumber stays 0 when the
        /// text is not a valid Int32.
        /// </summary>
        public MasterAccountBillerInvoice(string invoiceNumber)
        {
            SInvoiceNumber = invoiceNumber;

            Int32 n = 0;
            if (Int32.TryParse(invoiceNumber, out n))
            {
                InvoiceNumber = n;
            }
        }

        /// <summary>
        /// Leaves SInvoiceNumber null unless it is assigned before load.
        /// </summary>
        public MasterAccountBillerInvoice()
        {
            
        }

        /// <summary>
        /// Expects rows sorted by column 0 (group), then column 1 (name). Rows
        /// (A,x),(A,x),(A,y),(B,z) render as: group and name cells; two blank cells; a blank cell
        /// and the name; then a blank separator row and the group row for B. Each row ends with
        /// columns 3, 2 and 4, so it has five cells.
        /// </summary>
        public void _PopulateMasterAccountBillingFieldsFromReader(IDataReader reader)
        {
            // An empty result adds no rows, not even the total row.
            if (!reader.Read()) return;

            var masterGroup = "";
            var masterName = "";
            var total = 0.0M;

            var first = true;
            Table table = (Table)FindControl("MasterAccountBilling");

            do
            {
                var tr = new TableRow();

                if (masterGroup != (string)reader[0])
                {
                    if (!first)
                    {
                        var tr1 = _GetBlankRow(5);
                        MasterAccountBilling.Rows.Add(tr1);
                    }
                    first = false;

                    masterGroup = (string)reader[0];
                    masterName = (string)reader[1];
                    _WriteDateRangeRow(reader, tr);
                }
                else if (masterName != (string)reader[1])
                {
                    var td = new TableCell { Text = @" &nbsp;" };
                    tr.Cells.Add(td);
                    masterName = (string)reader[1];

                    _WriteDescriptionRow(reader, tr);
                }
                else
                {
                    var td = new TableCell { Text = @" &nbsp;" };
                    tr.Cells.Add(td);
                    td = new TableCell { Text = @" &nbsp;" };
                    tr.Cells.Add(td);
                    _WriteSummaryRow(reader, tr);
                }

                table.Rows.Add(tr);

                // Column 4 of each row is added to the total, whichever of the three branches
                // wrote the row.
                total += (decimal)reader[4];
            } while (reader.Read());

            _WriteTotalRow(total);
        }

        /// <summary>
        /// Only the first totals row is used.
        /// </summary>
        private void _PopulateMasterAccountBillingTotalsFromReader(IDataReader reader)
        {
            if (!reader.Read()) return;

            var totals = _GetSummaryTotals(reader);

            foreach (var tr in totals)
            {
                MasterAccountBillingTotals.Rows.Add(tr);
            }
        }

        /// <summary>
        /// Columns: 0 is new charges, 1 and 2 are summed as payments and credits, 3 is tax and 4 is
        /// amount due. The tax label shows the GST/HST number when there is one.
        /// </summary>
        private IEnumerable<TableRow> _GetSummaryTotals(IDataReader reader)
        {
            var ret = new List<TableRow>();

            var tr = new TableRow();
            tr.Cells.Add(new TableCell { Text = "Total New Charges:", Width = Unit.Percentage(80) });
            tr.Cells.Add(new TableCell { Text = ((decimal)reader[0]).ToString("C2") });
            ret.Add(tr);

            var tr1 = new TableRow();
            var gstNumber = Invoices.GetGSTNumber();
            if (string.IsNullOrEmpty(gstNumber))
                tr1.Cells.Add(new TableCell { Text = "Sales Tax:", Width = Unit.Percentage(80) });
            else
                tr1.Cells.Add(new TableCell { Text = "GST/HST " + gstNumber + ":", Width = Unit.Percentage(80) });
            
            tr1.Cells.Add(new TableCell { Text = ((decimal)reader[3]).ToString("C2") });
            ret.Add(tr1);

            var tr2 = new TableRow();
            tr2.Cells.Add(new TableCell { Text = "Payments & Credits:", Width = Unit.Percentage(80) });
            tr2.Cells.Add(new TableCell { Text = ((decimal)reader[1] + (decimal)reader[2]).ToString("C2") });
            ret.Add(tr2);

            var tr4 = new TableRow();
            tr4.Cells.Add(new TableCell { Text = "Amount Due:", Width = Unit.Percentage(80) });
            // The amount due is also written into the parent's AmountDueField, so the parent must
            // contain a TableCell with that ID or the cast fails.
            tr4.Cells.Add(new TableCell { Text = ((decimal)reader[4]).ToString("C2") });
            ret.Add(tr4);
            ((TableCell)this.Parent.FindControl("AmountDueField")).Text = ((decimal)reader[4]).ToString("C2");

            return ret;
        }

        private void _WriteDateRangeRow(IDataReader reader, TableRow tr)
        {
            var tc = new TableCell { Text = (String)reader[0] };
            tc.Font.Bold = true;
            tr.Cells.Add(tc);

            _WriteDescriptionRow(reader, tr);
        }

        private void _WriteDescriptionRow(IDataReader reader, TableRow tr)
        {
            var tc = new TableCell { Text = (String)reader[1] };
            tc.Font.Bold = false;
            tr.Cells.Add(tc);

            _WriteSummaryRow(reader, tr);
        }

        private void _WriteSummaryRow(IDataReader reader, TableRow tr)
        {
            // Column 3 is read as a double and formatted with the invariant culture, so 2.5 shows
            // as "2.5" in any culture.
            var tc = new TableCell { Text = ((double)reader[3]).ToString(CultureInfo.InvariantCulture) };
            tc.Font.Bold = false;
            tr.Cells.Add(tc);

            // A database null arrives as DBNull, whose ToString is empty, so the cell is left
            // blank; otherwise the value shows with two decimals, so 12.5 becomes "12.50".
            var o = reader[2] ?? "";
            tc = (o.ToString() == "") ? new TableCell { Text = o.ToString() } : new TableCell { Text = ((decimal)o).ToString("F2") };
            tc.Font.Bold = false;
            tr.Cells.Add(tc);
            
            // C2 formats the amount as currency in the current culture.
            var s = ((decimal)reader[4]).ToString("C2");
            tc = new TableCell { Text = s };
            tc.Font.Bold = false;
            tr.Cells.Add(tc);
        }

        private void _WriteTotalRow(decimal total)
        {
            var tr = new TableRow();
            // Spans four columns so that the total sits under the amount column.
            tr.Cells.Add(new TableCell { Text = "Total:", ColumnSpan = 4, Font = { Bold = true } });
            tr.Cells.Add(new TableCell { Text = total.ToString("C2"), Font = { Bold = true } });

            MasterAccountBilling.Rows.Add(tr);
        }

        /// <summary>
        /// Separator row placed between groups; the non-breaking spaces keep the empty cells from
        /// collapsing.
        /// </summary>
        private TableRow _GetBlankRow(int numberCells)
        {
            var ret = new TableRow();
            for (var i = 0; i < numberCells; i++)
            {
                var tc = new TableCell { Text = @" &nbsp;" };
                ret.Cells.Add(tc);
            }
            return ret;
        }

        /// <summary>
        /// Fills the summary table first, then the totals table and the parent's amount due.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Invoices.GetMasterAccountInvoiceSummary(SInvoiceNumber, _PopulateMasterAccountBillingFieldsFromReader);
            Invoices.GetMasterAccountTotals(SInvoiceNumber, _PopulateMasterAccountBillingTotalsFromReader);
            
        }
    }
}
