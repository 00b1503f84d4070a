/*
 * Model of one check received for deposit, linked to its batch by DepositBatchId. The payee is
 * held both as a PayeeType and as separate customer, vendor, employee and other code fields.
 */
using System;

namespace PaymentProcessing.Models.Deposits
{
    public class DepositCheck
    {
        public int Id { get; set; }
        
        public DateTime TransactionDate { get; set; }
        
        public string CheckNumber { get; set; }
        
        public DateTime CheckDate { get; set; }
        
        public decimal Amount { get; set; }
        
        public string Memo { get; set; }
        
        public string HasImage { get; set; }
        
        public string BranchCode { get; set; }
        
        public string PaymentMethod { get; set; }
        
        public string Payee { get; set; }

        public PayeeType PayeeType { get; set; }
        
        /// <summary>
        /// One-letter payee code derived from PayeeType. Customer gives 'C', Employee gives 'E',
        /// Vendor gives 'V', and any other value gives 'O'.
        /// </summary>
        public char TypeCEVO
        {
            get
            {
                switch (this.PayeeType)
                {
                    case PayeeType.Customer:
                        return 'C';
                    case PayeeType.Employee:
                        return 'E';
                    case PayeeType.Vendor:
                        return 'V';
                    default:
                        return 'O';
                }
            }
        }

        public int DepositBatchId { get; set; }
        
        public string CustomerNumber { get; set; }
        
        public string VendorCode { get; set; }
        
        public string EmployeeCode { get; set; }
        
        public string Other { get; set; }
    }
}
