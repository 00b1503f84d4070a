/*
 * Header for a batch of deposited checks, holding its date, description, memo, tape total and
 * entered amount, and a ReadyToDeposit flag that starts as "N".
 */
using System;

namespace PaymentProcessing.Models.Deposits
{
    public class DepositBatch
    {
        public int DepositBatchId { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }

        public string Memo { get; set; }

        public decimal TapeTotal { get; set; }

        public decimal EnteredAmount { get; set; }

        public string ReadyToDeposit { get; set; } = "N";

        public string CreatedBy { get; set; } = "";
    }
}
