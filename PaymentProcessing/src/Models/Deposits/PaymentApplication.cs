/*
 * Property bag for a payment application, tying a customer, job number and branch to a deposit
 * date, an amount and a used amount with its date.
 */
using System;

namespace PaymentProcessing.Models.Deposits
{
    public class PaymentApplication
    {
        public DetailType DetailType { get; set; }
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public DateTime DepositDate { get; set; }
        public string JobNumber { get; set; }
        public decimal Amount { get; set; }
        public decimal UsedAmount { get; set; }
        public int BranchId { get; set; }
        public DateTime UsedDate { get; set; }
    }
}
