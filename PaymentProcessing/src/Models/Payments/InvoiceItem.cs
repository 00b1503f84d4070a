/*
 * Single invoice line holding item and part codes, quantity, rate and amount, links to job and
 * service records, royalty terms with debit and credit accounts, and billing cycle settings.
 */
using System;

namespace PaymentProcessing.Models.Payments
{
    public class InvoiceItem
    {
        public int InvoiceItemId { get; set; }
        public int CustomerSystemId { get; set; }
        public string ItemCode { get; set; }
        public string PartCode { get; set; }
        public string ItemDescription { get; set; }
        /// <summary>
        /// Quantity is a double while Rate and Amount are decimal, and Amount is stored rather than
        /// computed from them.
        /// </summary>
        public double Quantity { get; set; }
        public decimal Rate { get; set; }
        public decimal Amount { get; set; }
        public int JobInstallId { get; set; }
        public int JobEquipmentId { get; set; }
        public int JobRecurringId { get; set; }
        public string MasterItemCode { get; set; }
        public decimal MonthlyRoyalty { get; set; }
        public decimal RoyaltyAmount { get; set; }
        public string VendorCode { get; set; }
        public DateTime RoyaltyStart { get; set; }
        public DateTime RoyaltyEnd { get; set; }
        public string RoyaltyDebitAccount { get; set; }
        public string RoyaltyCreditAccount { get; set; }
        /// <summary>
        /// RoyaltyDeferred, PostToGl and TaxExempt are kept as strings rather than bools.
        /// </summary>
        public string RoyaltyDeferred { get; set; }
        public string PostToGl { get; set; }
        public string Memo { get; set; }
        public string CustomText1 { get; set; }
        public string CustomText2 { get; set; }
        public string BillCycle { get; set; }
        public decimal CycleAmount { get; set; }
        public int ServiceTicketId { get; set; }
        public string TaxExempt { get; set; }
    }
}
