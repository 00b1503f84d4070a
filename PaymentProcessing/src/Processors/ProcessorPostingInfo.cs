/*
 * Holds two strings, a payment method and an invoice description.
 */
namespace PaymentProcessing.Processors {
  public sealed class ProcessorPostingInfo {

    public string PaymentMethod { get; set; }

    public string InvoiceDescription { get; set; }

  }
}
