/*
 * Turns an Invoices record into an invoice row for display and exposes it as an IPaymentInvoice.
 * The constructor stores dates as short date strings and money as "$"-formatted strings, filling
 * amounts through _GetDecimalString and the due date through _GetDueDate. The interface
 * properties, GetNetDueDecimal and GetInvoiceNumberInt parse those strings back into numbers. The
 * interface setters throw, so values come only from the constructor or the public properties.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using MelneRex;
using PaymentProcessing.Models.Payments;

namespace LansaLor.SWSBill
{
    public class InvoiceItem : IPaymentInvoice
    {
        public string Invoice_Date { get; set; }
        public string Invoice_Number { get; set; }
        public string Invoice_Description { get; set; }
        public string Amount { get; set; }
        public string Net_Due { get; set; }
        public string Bill_Name { get; set; }
        public string Customer_Number { get; set; }
        public string PO_Number { get; set; }
        public string Due_Date { get; set; }
        public decimal TaxAmount { get; set; }

        /// <summary>
        /// int.Parse throws on a null or non-numeric Invoice_Number, whereas GetInvoiceNumberInt
        /// returns 0 for the same input.
        /// </summary>
        int IPaymentInvoice.InvoiceNumber
        {
            get { return int.Parse(Invoice_Number); }
            set { throw new NotImplementedException(); }
        }

        decimal IPaymentInvoice.PaymentAmount
        {
            get
            {
                // Only '$' is removed. A thousands separator such as "$1,234.50" parses under
                // cultures that use ',' for grouping, and ".00" parses to 0. The net due replaces
                // the amount only when it is above zero. Example: Amount "$100.00" and Net_Due
                // "$40.00" give 40.
                decimal amount = Amount == null ? 0 : decimal.Parse(Amount.Replace("$", ""));
                decimal netDue = Net_Due == null ? 0 : decimal.Parse(Net_Due.Replace("$", ""));
                
                if (netDue > 0) amount = netDue; //Use net due if one.

                return amount;
            }
            set { throw new NotImplementedException(); }
        }

        public InvoiceItem() { }

        public InvoiceItem(Invoices invoices)
        {
            // An unparseable InvoiceDate throws here and aborts construction; the parsed date is
            // also the base for the due date.
            var invoiceDate = DateTime.Parse(invoices.InvoiceDate);
            
            Invoice_Date = invoiceDate.ToShortDateString();
            Invoice_Number = invoices.InvoiceNumber;
            Invoice_Description = invoices.InvoiceDescription;
            Net_Due = _GetDecimalString(invoices.InvoiceNetDue);
            Amount = _GetDecimalString(invoices.InvoiceAmount);
            Bill_Name = invoices.BillName;
            Customer_Number = invoices.CustomerNumber;
            PO_Number = invoices.PONumber;
            Due_Date = _GetDueDate(invoices, invoiceDate).ToShortDateString();

            decimal taxAmount;
            // Null or unparseable tax text leaves TaxAmount at 0.
            TaxAmount = decimal.TryParse(invoices.InvoiceTaxAmount, out taxAmount) ? taxAmount : 0;
        }

        /// <summary>
        /// When DateType is "0", AgingDate is parsed and returned as is; otherwise DaysNetDue days
        /// are added to the invoice date, e.g. 1/10 plus "30" gives 2/9. Unparseable DaysNetDue
        /// returns the invoice date unchanged.
        /// </summary>
        private DateTime _GetDueDate(Invoices invoices, DateTime invoiceDate)
        {
            if (invoices.DateType == "0")
            {
                return DateTime.Parse(invoices.AgingDate);
            }

            double daysNetDue = 0;
            if (!double.TryParse(invoices.DaysNetDue, out daysNetDue))
            {
                return invoiceDate;
            }

            return invoiceDate.AddDays(daysNetDue);
        }

        /// <summary>
        /// "1234.5" becomes "$1,234.50", with the grouping and decimal marks taken from the current
        /// culture. Null or unparseable input gives ".00", which carries no "$".
        /// </summary>
        private string _GetDecimalString(string decimalString)
        {
            decimal dec;
            if (decimal.TryParse(decimalString, out dec))
            {
                return string.Format("{0:$###,##0.00}", dec);
            }

            return ".00";
        }

        /// <summary>
        /// Only leading '$' characters are trimmed, and a failed parse returns 0 instead of
        /// throwing as the PaymentAmount getter does.
        /// </summary>
        public decimal GetNetDueDecimal()
        {
            decimal netDue;
            if (decimal.TryParse(Net_Due.ToStringOrDefault().TrimStart('$'), out netDue))
            {
                return netDue;
            }

            return 0;
        }

        public int GetInvoiceNumberInt()
        {
            int invoiceNumber;
            if (int.TryParse(Invoice_Number, out invoiceNumber))
            {
                return invoiceNumber;
            }

            return 0;
        }
    }
}
