/*
 * Carries a payment method and an invoice description as two settable strings, both null until
 * assigned.
 */
namespace PaymentProcessing.Models.Processors
{
    public sealed class ProcessorPostingInfo
    {
        #region public properties..

        public string PaymentMethod { get; set; }

        public string InvoiceDescription { get; set; }
		
		#endregion properties..
    }
}
