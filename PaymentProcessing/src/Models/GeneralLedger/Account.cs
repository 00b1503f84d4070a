/*
 * General ledger account row whose DisplayName attributes supply the labels Account, Description
 * and Type for its code, description and type in bound views.
 */
using System.ComponentModel;

namespace PaymentProcessing.Models.GeneralLedger
{
    public class Account
    {
        public int Id { get; set; }

        [DisplayName("Account")]
        public string Code { get; set; }

        [DisplayName("Description")]
        public string Description { get; set; }

        [DisplayName("Type")]
        public string AccountType { get; set; }
    }
}
