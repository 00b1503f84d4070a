/*
 * Transaction record that serves three views at once. Explicit implementations of
 * IProcessorTransaction, ITransactionInfo and ITransPostingInfo map interface names onto the
 * record's own properties, BillingAddrInfo and the attached PaymentInfo, so a payment processor
 * and the posting code read and write the same object. The card number is stored encrypted inside
 * PaymentInfo and is turned back into digits when the processor reads CardNumber, using the same
 * daily code PaymentInfo checks. Flags such as Submitted, ReadyToPost, Posted and Voided mark
 * progress, and Response and SecondResponse hold processor replies.
 */
using System;
using System.ComponentModel;
using PaymentProcessing.Extensions;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Models.Payments
{
    public class Transaction : IProcessorTransaction, ITransactionInfo, ITransPostingInfo
    {
        #region API response object

        /// <summary>
        /// Reference ids travel as strings. The getter formats Id, and the setter updates Id only
        /// when the text parses as an int, so "abc" leaves Id unchanged.
        /// </summary>
        string IProcessorTransaction.ReferenceId
        {
            get
            {
                return Id.ToString();
            }
            set
            {
                int id = 0;
                if (int.TryParse(value, out id))
                    Id = id;
            }
        }

        /// <summary>
        /// Action maps onto two flags. The getter checks IsSale before IsCredit, so with both set
        /// it reports "sale", and with neither set it reports "authorize". The setter recognises
        /// only "sale" and "credit"; any other string, including "authorize" and null, clears both
        /// flags.
        /// </summary>
        string IProcessorTransaction.Action
        {
            get
            {
                if (IsSale)
                    return "sale";
                if (IsCredit)
                    return "credit";
                return "authorize";
            }
            set
            {
                switch (value)
                {
                    case "sale":
                        IsSale = true;
                        IsCredit = false;
                        return;
                    case "credit":
                        IsSale = false;
                        IsCredit = true;
                        return;
                }
                IsSale = false;
                IsCredit = false;
            }
        }

        /// <summary>
        /// Reads Entered; the setter throws NotImplementedException, so this view cannot change the
        /// entry date.
        /// </summary>
        DateTime IProcessorTransaction.TransactionDate
        {
            get
            {
                return Entered;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Authorization amount and Amount are the same value, so setting either one changes both.
        /// </summary>
        decimal IProcessorTransaction.AuthorizationAmount
        {
            get
            {
                return Amount;
            }
            set
            {
                Amount = value;
            }
        }

        #endregion

        #region API payment object

        /// <summary>
        /// This and the following card and address accessors forward straight to PaymentInfo, so
        /// PaymentInfo must be set first; with it null they throw NullReferenceException.
        /// </summary>
        string ITransactionInfo.CardName
        {
            get
            {
                return PaymentInfo.AccountName;
            }
            set
            {
                PaymentInfo.AccountName = value;
            }
        }

        string ITransactionInfo.CardType
        {
            get
            {
                return PaymentInfo.CardType;
            }
            set
            {
                PaymentInfo.CardType = value;
            }
        }

        /// <summary>
        /// Posting reads the card type from the same PaymentInfo field that the processor view
        /// writes.
        /// </summary>
        string ITransPostingInfo.CardType => PaymentInfo.CardType;

        /// <summary>
        /// Reading passes today's day code to PaymentInfo.GetAccountNumber. For a
        /// PaymentInfo-derived object, digits come back only while this class's GetQualelixDayCode
        /// matches PaymentInfo's. Writing calls Encrypt, which stores the digits in cipher form and
        /// sets LastFourDigits.
        /// </summary>
        string ITransactionInfo.CardNumber
        {
            get
            {
                return PaymentInfo.GetAccountNumber(GetQualelixDayCode());
            }
            set
            {
                PaymentInfo.Encrypt(value);
            }
        }

        string ITransactionInfo.CardSecurityCode
        {
            get
            {
                return PaymentInfo.SecurityCode;
            }
            set
            {
                PaymentInfo.SecurityCode = value;
            }
        }

        string ITransactionInfo.CardExpirationMonth
        {
            get
            {
                return PaymentInfo.ExpirationMonth;
            }
            set
            {
                PaymentInfo.ExpirationMonth = value;
            }
        }

        string ITransactionInfo.CardExpirationYear
        {
            get
            {
                return PaymentInfo.ExpirationYear;
            }
            set
            {
                PaymentInfo.ExpirationYear = value;
            }
        }

        /// <summary>
        /// This is the nullable TaxAmount property, where null means no tax amount was given.
        /// </summary>
        decimal? ITransactionInfo.SalesTaxAmount
        {
            get
            {
                return TaxAmount;
            }
            set
            {
                TaxAmount = value;
            }
        }

        /// <summary>
        /// Reports whether PaymentInfo holds an encrypted number; the setter throws
        /// NotImplementedException.
        /// </summary>
        bool ITransactionInfo.IsAccountNumberEncrypted
        {
            get
            {
                return PaymentInfo.IsAccountNumberEncrypted;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region ApI address object

        /// <summary>
        /// First and last names live on BillingAddrInfo, which starts as a new BillingAddress.
        /// </summary>
        string ITransactionInfo.FirstName
        {
            get
            {
                return BillingAddrInfo.FirstName;
            }
            set
            {
                BillingAddrInfo.FirstName = value;
            }
        }

        string ITransactionInfo.LastName
        {
            get
            {
                return BillingAddrInfo.LastName;
            }
            set
            {
                BillingAddrInfo.LastName = value;
            }
        }

        /// <summary>
        /// Street and zip are stored on PaymentInfo, not BillingAddrInfo, so clearing a
        /// CreditCardInfo also wipes them.
        /// </summary>
        string ITransactionInfo.BillingStreetAddress
        {
            get
            {
                return PaymentInfo.Address;
            }
            set
            {
                PaymentInfo.Address = value;
            }
        }

        string ITransactionInfo.BillingZipCode
        {
            get
            {
                return PaymentInfo.PostalCode;
            }
            set
            {
                PaymentInfo.PostalCode = value;
            }
        }

        #endregion

        #region ReconcileInfo

        /// <summary>
        /// AchId on both interfaces is this record's Id, but only the ITransactionInfo view can
        /// change it.
        /// </summary>
        int ITransactionInfo.AchId
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
            }
        }

        int ITransPostingInfo.AchId => Id;

        #endregion

        #region additional orders parms

        /// <summary>
        /// Swipe data and address verification are not supported: both accessors of each throw
        /// NotImplementedException.
        /// </summary>
        string ITransactionInfo.SwipeData
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        bool ITransactionInfo.ShouldVerifyAddress
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Crediting the customer uses the IsCredit flag, the same one Action sets from "credit".
        /// </summary>
        bool ITransactionInfo.ShouldCreditCustomer
        {
            get
            {
                return IsCredit;
            }
            set
            {
                IsCredit = value;
            }
        }

        #endregion

        #region IDataItem Members

        /// <summary>
        /// Also exposed as ReferenceId and as AchId on both interfaces.
        /// </summary>
        public int Id { get; set; }

        [DisplayName("Amount")]
        public decimal Amount { get; set; }

        #endregion

        #region InvoiceTransaction
        /// <summary>
        /// Also returned to the processor as TransactionDate.
        /// </summary>
        public DateTime Entered { get; set; }

        [DisplayName("Batch/Live")]
        public string BatchOrLive { get; set; } = "L";

        public string BatchCode { get; set; } = "";

        public string UserCode { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Defaults to the date the object was created, evaluated once at construction.
        /// </summary>
        public DateTime HoldDate { get; set; } = DateTime.Today;

        [DisplayName("Type Code")]
        public DetailType TypeUIAM { get; set; }

        [DisplayName("Type")]
        public string TypeName
        {
            // Display text for TypeUIAM; any value outside the four listed gives an empty string.
            get
            {
                switch (TypeUIAM)
                {
                    case DetailType.UnappliedCash: return "Unapplied Cash";
                    case DetailType.AdvancedDeposit: return "Advance Deposit";
                    case DetailType.Invoice: return "Invoice";
                    case DetailType.Miscellaneous: return "Miscellaneous";
                }

                return "";
            }
        } // UIAM

        [DisplayName("Invoice #")]
        public int InvoiceNumber { get; set; } = 0;

        public string MiscellaneousAccount { get; set; } = "";

        public string Category { get; set; } = "";

        public string AuthorizationCode { get; set; } = "";

        public string TraceNumber { get; set; } = "";

        public string AvsResponse { get; set; } = "";
        
        public bool CreditCard
        {
            // False when no PaymentInfo is attached; otherwise the payment info's own IsCreditCard
            // decides.
            get
            {
                if (PaymentInfo == null)
                    return false;
                return PaymentInfo.IsCreditCard;
            }
        }

        /// <summary>
        /// Starts at 1 rather than 0, as does ReversedAchId.
        /// </summary>
        public int DepositCheckId { get; set; } = 1;

        public int ReversedAchId { get; set; } = 1;

        public string PaymentMethod
        {
            // Returns an empty string rather than null when no PaymentInfo is attached; posting
            // reads this value as PaymentMethodCode.
            get { return PaymentInfo == null ? string.Empty : PaymentInfo.PaymentMethod; }
        }

        public TransactionGroup TransactionGroup
        {
            // A CreditCardInfo is grouped by its CardType: the six codes that ValidCard knows give
            // CreditCards, and anything else, including a null CardType, gives Unknown. Otherwise
            // a BankPaymentInfo gives ACH, and any other type or a null PaymentInfo gives Unknown.
            get
            {
                if (!(PaymentInfo is CreditCardInfo))
                    return !(PaymentInfo is BankPaymentInfo) ? TransactionGroup.Unknown : TransactionGroup.ACH;
                switch (((CreditCardInfo)PaymentInfo).CardType)
                {
                    case "VISA":
                    case "MAST": return TransactionGroup.CreditCards;
                    case "AMER": return TransactionGroup.CreditCards;
                    case "DISC": return TransactionGroup.CreditCards;
                    case "DINE": return TransactionGroup.CreditCards;
                    case "JCB": return TransactionGroup.CreditCards;
                    default: return TransactionGroup.Unknown;
                }
            }
        }

        public string CheckNumber { get; set; }

        public string TransactionReference { get; set; }

        public decimal? TaxAmount { get; set; }

        public bool IsCommercial { get; set; }

        public bool IsRecurring { get; set; }

        public string ProcurementCode { get; set; }

        public string OrderNumber { get; set; }
        #endregion

        #region Posting info

        /// <summary>
        /// In the posting view, the invoice amount is Amount, the category and account codes come
        /// from Category and MiscellaneousAccount, and the type letter comes from the ToDetailChar
        /// extension on TypeUIAM.
        /// </summary>
        decimal ITransPostingInfo.InvoiceAmount => Amount;

        string ITransPostingInfo.TypeUAIM => TypeUIAM.ToDetailChar();

        string ITransPostingInfo.PaymentMethodCode => PaymentMethod;

        string ITransPostingInfo.CategoryCode => Category;

        string ITransPostingInfo.AccountCode => MiscellaneousAccount;

        #endregion

        #region CommonTransactionProps

        [DisplayName("Customer #")]
        public string CustomerNumber { get; set; }

        // Will be address info for Authorize & Sale
        public IBillingAddress BillingAddrInfo { get; set; } = new BillingAddress();

        // Will be credit card info for Authorize & Sale
        public IPaymentInfo PaymentInfo { get; set; }

        public string MerchantId { get; set; }

        public bool IsSale { get; set; }

        public bool IsCredit { get; set; }

        #endregion

        #region Authorize Only
  
        public string AuditUser { get; set; } = "";
                
        #endregion

        #region Sale Only

        [DisplayName("Submitted On")]
        public DateTime SubmittedDate { get; set; }

        public string JobNumber { get; set; } = "0";

        #endregion

        #region Follow post only for this date, ach id and Transaction Action = credit

        public bool ReadyToPost { get; set; }

        public bool Posted { get; set; }

        public bool Submitted { get; set; }

        public bool Voided { get; set; }

        [DisplayName("Void Reason")]
        public string VoidReason { get; set; }

        public bool Inactive { get; set; }

        #endregion

        #region Responses

        /// <summary>
        /// Both responses start null until a processor reply is stored.
        /// </summary>
        public TransactionResponse Response { get; set; }

        public TransactionResponse SecondResponse { get; set; }

        #endregion

        #region Helper methods

        /// <summary>
        /// Must produce the same value as PaymentInfo's GetQualelixDayCode, because CardNumber
        /// passes it to PaymentInfo as the decryption password; if the two differ, card numbers
        /// read back as empty strings.
        /// </summary>
        private string GetQualelixDayCode()
        {
            double days = DateTime.Today.Subtract(new DateTime(1963, 12, 3)).TotalDays;
            return (Math.Pow(days, 2)).ToString().Substring(4);
        }

        #endregion
    }
}
