/*
 * Property bag for one detail row of a payment application, with several reference ids, invoice
 * data, an amount and a reversal flag. Unlike the other models here, most fields start from
 * non-zero defaults.
 */
using System;

namespace PaymentProcessing.Models.Deposits
{
    public class PaymentApplicationDetail
    {
        public DetailType DetailType { get; set; }
        public int Id { get; set; }
        public int ParentTableId { get; set; }

        public DateTime Date { get; set; }
        /// <summary>
        /// The four reference ids default to 1, not 0.
        /// </summary>
        public int AdvanceDepositId { get; set; } = 1;
        public int UnappliedCashId { get; set; } = 1;
        public int InvoiceId { get; set; } = 1;
        public int MiscellaneousId { get; set; } = 1;
        public string TypeUaim { get; set; }
        public int InvoiceNumber { get; set; }
        public DateTime InvoicePostingDate { get; set; }
        /// <summary>
        /// Category and miscellaneous account both default to "N/A" rather than null.
        /// </summary>
        public string CategoryCode { get; set; } = "N/A";
        public string MiscellaneousAccount { get; set; } = "N/A";
        public decimal Amount { get; set; }
        /// <summary>
        /// Held as a char, so the string from ToYN needs converting before it fits; it defaults to
        /// 'Y'.
        /// </summary>
        public char Reversed { get; set; } = 'Y';
        /// <summary>
        /// A fixed user code is filled in unless the caller sets another.
        /// </summary>
        public string UserCode { get; set; } = "QualelixEFT";
    }

}
