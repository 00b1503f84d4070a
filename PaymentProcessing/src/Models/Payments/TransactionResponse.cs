/*
 * Processor reply attached to a Transaction, recording when it arrived, its type and its code.
 */
using System;

namespace PaymentProcessing.Models.Payments
{
    public class TransactionResponse
    {
        public DateTime Date { get; set; }

        public string Type { get; set; }

        public string Code { get; set; }
    }
}
