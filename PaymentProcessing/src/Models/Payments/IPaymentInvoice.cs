/*
 * Pairs an invoice number with the amount being paid on it.
 */
namespace PaymentProcessing.Models.Payments
{
    public interface IPaymentInvoice
    {
        int InvoiceNumber { get; set; }

        decimal PaymentAmount { get; set; }
    }
}
