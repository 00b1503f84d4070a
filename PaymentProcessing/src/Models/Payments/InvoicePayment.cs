/*
 * Invoice lines for payment entry. ReadCustomerInvoices turns each row of an open data reader into
 * an InvoicePayment, replacing null columns with zero, an empty string or a default date.
 * InvoicePayments then groups these by invoice number so tax and payment totals can be summed
 * across the selected invoices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using MelneRex.Data;

namespace PaymentProcessing.Models.Payments
{
    public sealed class InvoicePayment : IPaymentInvoice
    {
        public int Id { get; set; }

        public int InvoiceNumber { get; set; }

        public DateTime InvoiceDate { get; set; }

        public string InvoiceDescription { get; set; }  // For display

        public decimal InvoiceAmount { get; set; }      // For display

        public decimal TaxAmount { get; set; }          // For display

        public decimal PaymentAmount { get; set; }      // For display

        public decimal NetDue { get; set; }

        public bool HasPendingEft { get; set; } 
        
        public int DepositCheckDetailId { get; set; }

        /// <summary>
        /// Reads until Read returns false. TaxAmount, PaymentAmount and DepositCheckDetailId stay
        /// at their defaults for the caller to fill in.
        /// </summary>
        public static IList<InvoicePayment> ReadCustomerInvoices(IDataReader reader)
        {
            //	Invoice_Id,	Invoice_Number,	Invoice_Date,  Net_Due, Inv_Desc_Code, Amount, Has_Pending_EFT

            IList<InvoicePayment> invoices = new List<InvoicePayment>();
            while (reader.Read())
            {
                InvoicePayment invoice = new InvoicePayment();
                invoice.Id = reader.ReadInt("Invoice_Id") ?? 0;
                invoice.InvoiceNumber = reader.ReadInt("Invoice_Number") ?? 0;
                invoice.InvoiceDate = reader.ReadDate("Invoice_Date") ?? new DateTime();
                // Math.Round to two places uses banker's rounding for decimals, so 10.125 becomes
                // 10.12 and 10.135 becomes 10.14.
                invoice.NetDue = Math.Round(reader.ReadDecimal("Net_Due") ?? decimal.Zero, 2);
                invoice.InvoiceDescription = reader.ReadString("Inv_Desc_Code", string.Empty);
                invoice.InvoiceAmount = Math.Round(reader.ReadDecimal("Amount") ?? decimal.Zero, 2);
                // Only the exact value "Y" sets HasPendingEft; any other value, or the "N"
                // fallback, leaves it false.
                invoice.HasPendingEft = reader.ReadString("Has_Pending_EFT", "N") == "Y";

                invoices.Add(invoice);
            }
            return invoices;
        }
    }

    // Credit card payment invoices...
    internal class InvoicePayments : KeyedCollection<int, InvoicePayment>
    {
        /// <summary>
        /// Keyed by InvoiceNumber, so adding a second payment for the same invoice number throws
        /// ArgumentException, and lookups use this[invoiceNumber].
        /// </summary>
        protected override int GetKeyForItem(InvoicePayment item)
        {
            return item.InvoiceNumber;
        }

        public decimal TotalTax()
        {
            // Starts at zero, so an empty collection totals 0; TotalPayment works the same way.
            decimal total = new decimal();
            foreach (InvoicePayment p in this)
                total += p.TaxAmount;
            return total;
        }

        public decimal TotalPayment()
        {
            decimal total = new decimal();
            foreach (InvoicePayment p in this)
                total += p.PaymentAmount;
            return total;
        }

    }
}
