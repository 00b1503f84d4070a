/*
 * Holds the bank-account details of a payment on top of the shared PaymentInfo base. BankCode is
 * another name for the inherited RoutingNumber, and AccountType is translated to and from the
 * one-letter savings/checking code. OnClear resets these bank-specific values.
 */
using PaymentProcessing.Processors;

namespace PaymentProcessing.Models.Payments
{
    public sealed class BankPaymentInfo : PaymentInfo
    {
        public override PaymentType PaymentType => PaymentType.Bank;

        public bool Scanned { get; set; }

        public bool PrenoteRequired { get; set; }

        public bool PrenoteDone { get; set; }

        public string BankCode
        {
            get { return RoutingNumber; }
            set { RoutingNumber = value; }
        }

        public string CheckNumber { get; set; }

        public BankAccountType AccountType { get; set; }

        public override string SavingsOrChecking
        {
            get
            {
                switch (AccountType)
                {
                    case BankAccountType.Savings:
                        return "S";
                    case BankAccountType.Checking:
                        return "C";
                }
                // An account type other than Savings or Checking also reports "C".
                return "C";
            }
            // Any value other than exactly "S" selects Checking, including null, an empty string
            // or a lowercase "s".
            set => AccountType = (value == "S") ? BankAccountType.Savings : BankAccountType.Checking;
        }

        public override bool IsCreditCard => false;

        protected override void OnClear()
        {
            Scanned = false;
            PrenoteRequired = false;
            PrenoteDone = false;
            // This clears the inherited RoutingNumber through BankCode; CheckNumber is not reset
            // here.
            BankCode = string.Empty;
            AccountType = 0;
        }
    }
}
