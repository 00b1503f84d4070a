/*
 * Unit tests that call two helpers directly: a token from Encrypt.Encrypt64 must be usable in a
 * link unchanged and decrypt back to its JSON, and an InvoiceItem built from invoice text fields
 * must expose the number, amount and due date a payment uses.
 */
using System;
using LansaLor.SWSBill;
using LansaLor.SWSCore;
using IPaymentInvoice = PaymentProcessing.Models.Payments.IPaymentInvoice;
using Xunit;

namespace Tests
{
    public class PortalTests
    {
        [Fact]
        public void ResetTokenGoesIntoALinkAsItIsAndDecryptsBack()
        {
            var json = "{\"Id\":42,\"Expires\":\"2026-01-01T08:00:00Z\",\"Random\":\"a+b/c=\"}";
            var token = Encrypt.Encrypt64(json);

            // The JSON holds '+', '/' and '=', yet escaping the token leaves it unchanged, so the
            // token uses only characters that need no escaping in a URL.
            Assert.Equal(Uri.EscapeDataString(token), token);
            Assert.Equal(json, Encrypt.Decrypt64(token));
            Assert.Equal("42", Encrypt.Decrypt64(Encrypt.Scramble(42)));
        }

        [Fact]
        public void InvoiceToPayTakesItsNetDueAndTermsDueDate()
        {
            IPaymentInvoice item = new InvoiceItem(new Invoices
            {
                InvoiceNumber = "1001", InvoiceDate = "2026-01-10", InvoiceAmount = "1234.5", InvoiceNetDue = "40",
                DateType = "1", DaysNetDue = "30"
            });

            Assert.Equal(1001, item.InvoiceNumber);
            // PaymentAmount must come from InvoiceNetDue (40), not InvoiceAmount (1234.5).
            Assert.Equal(40m, item.PaymentAmount);
            // With DateType "1" the test expects the due date to be the invoice date plus
            // DaysNetDue, here 30 days, compared as short date text in the current culture.
            Assert.Equal(new DateTime(2026, 2, 9).ToShortDateString(), ((InvoiceItem)item).Due_Date);
        }
    }
}
