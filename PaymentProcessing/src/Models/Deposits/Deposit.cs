/*
 * Deposit record whose item count and total amount are not stored but read through from an
 * attached IDepositSummary; with no summary attached, both report zero.
 */
using System;

namespace PaymentProcessing.Models.Deposits
{
    public class Deposit : IDepositSummary
    {
        protected internal IDepositSummary DespositSummary { get; set; }
        
        public int Id { get; set; }
        
        public DateTime DepositDate { get; set; }
        
        public string Description { get; set; }
        
        public string BankAccount { get; set; }
        
        public bool Reconciled { get; set; }
        
        public DateTime ReconcileDate { get; set; }
        
        public int Items => DespositSummary?.Items ?? 0;

        public decimal Amount => DespositSummary?.Amount ?? Decimal.Zero;
    }
}
