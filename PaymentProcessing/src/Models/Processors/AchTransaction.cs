/*
 * Models one ACH or card transaction row for display and posting. ReadTransactions drains an
 * IDataReader and builds one instance per row, falling back to defaults for missing columns. After
 * each row it blanks an invoice number of "0" and negates the amount of credits. Many flags are
 * kept as "Y"/"N" text, and the explicit ITransPostingInfo members turn IsCredit and Posted into
 * booleans for code that works through that interface. DisplayName attributes carry the captions
 * for the shown properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using MelneRex.Data;
using PaymentProcessing.Data;
using PaymentProcessing.Extensions;

namespace PaymentProcessing.Models.Processors
{
    public class AchTransaction : ITransPostingInfo
    {
        /// <summary>
        /// Reads forward until the reader is exhausted, so an empty result set yields an empty list
        /// and never null. Each column is read by name through the ReadInt, ReadString, ReadDecimal
        /// and ReadDate extensions. The ?? operator or GetValueOrDefault supplies a value when a
        /// nullable read comes back empty.
        /// </summary>
        public static IList<AchTransaction> ReadTransactions(IDataReader reader)
        {
            var list = new List<AchTransaction>();
            while (reader.Read())
            {
                // Posted becomes "N" when the column is null or empty. AccountNumber is "****"
                // plus the last four digits, so "6789" gives "****6789". PaymentMethodId falls
                // back to 1, Inactive to "Y", and AvsResponse and ZDepositCheckId to 0. The
                // Account_Code column fills both AccountCode and MiscAccountCode. IsCreditCard and
                // IsSale are true only for an exact "Y".
                var transaction = new AchTransaction
                {
                    AchId = reader.ReadInt("ACH_Id") ?? 0,
                    BranchName = reader.ReadString("BranchName"),
                    BranchCode = reader.ReadString("Branch_Code", "N/A"),
                    CustomerNumber = reader.ReadString("Customer_Number"),
                    CustomerName = reader.ReadString("Customer_Name"),
                    InvoiceAmount = reader.ReadDecimal("Amount") ?? 0M,
                    TypeUAIM = reader.ReadString("Type_UAIM"),
                    InvoiceNumber = reader.ReadString("Invoice_Number"),
                    ResponseType = reader.ReadString("Response_Type"),
                    ResponseCode = reader.ReadString("Response_Code"),
                    Posted = string.IsNullOrEmpty(reader.ReadString("Posted")) ? "N" : reader.ReadString("Posted", "N"),
                    LastFourDigits = reader.ReadString("Last_Four_Digits"),
                    AccountNumber = "****" + reader.ReadString("Last_Four_Digits"),
                    AchToken = reader.ReadString("ACH_Direct_Token"),
                    PaymentMethodId = reader.ReadInt("Payment_Method_Id") ?? 1,
                    CardType = reader.ReadString("Card_Type"),
                    MerchantId = reader.ReadString("Merchant_Id"),
                    CreditCardExpirationMonth = reader.ReadString("Expiration_Month"),
                    CreditCardExpirationYear = reader.ReadString("Expiration_Year").ToFourDigitYear(),
                    NameOnCreditCard = reader.ReadString("Name_On_Card"),
                    CardNumber = reader.ReadString("Card_Number"),
                    Submitted = reader.ReadString("Submitted", "N"),
                    SubmittedDate = reader.ReadDate("Submit_Date"),
                    HoldDate = reader.ReadDate("Hold_Date"),
                    Voided = reader.ReadString("Voided", "N"),
                    VoidReason = reader.ReadString("Void_Reason"),
                    AuthorizationCode = reader.ReadString("Authorization_Code").ToUpper(),
                    TransStatus = reader.ReadString("Trans_Status").ToUpper(),
                    TransMessage = reader.ReadString("Trans_Message"),
                    TransactionReference = reader.ReadString("Trans_Reference"),
                    TraceNumber = reader.ReadString("Trace_Number"),
                    ReadyToPost = reader.ReadString("Ready_To_Post"),
                    IsCredit = reader.ReadString("Is_Credit", "N"),
                    SettledDate = reader.ReadDate("SettledDate"),
                    Inactive = reader.ReadString("Inactive", "Y").ToUpper(),
                    CategoryCode = reader.ReadString("Category_Code"),
                    AccountCode = reader.ReadString("Account_Code"),
                    InvNetDue = reader.ReadDecimal("Net_Due") ?? 0M,
                    CheckingOrSavings = reader.ReadString("Checking_Or_Savings").ToUpper(),
                    BankAccountName = reader.ReadString("Bank_Account_Name"),
                    BankRoutingNumber = reader.ReadString("Routing_Number"),
                    BatchOrLive = reader.ReadString("Batch_Or_Live"),
                    Description = reader.ReadString("TransDesc").ToUpper(),
                    MiscAccountCode = reader.ReadString("Account_Code"),
                    BatchCode = reader.ReadString("Batch_Code"),
                    UserCode = reader.ReadString("UserCode"),
                    IsCreditCard = reader.ReadString("Credit_Card") == "Y",
                    BankName = reader.ReadString("BankName"),
                    BankAccount = reader.ReadString("Bank_Account"),
                    SecurityCode = reader.ReadString("Security_Code"),
                    CustomerAddress = reader.ReadString("Customer_Address"),
                    CustomerPostalCode = reader.ReadString("Customer_PostalCode"),
                    CheckNumber = reader.ReadString("Check_Number"),
                    IsSale = (reader.ReadString("Is_Sale") == "Y"),
                    AvsResponse = reader.ReadInt("AVS_Response").GetValueOrDefault(0),
                    SecondCode = reader.ReadString("Second_Response_Code"),
                    SecondType = reader.ReadString("Second_Response_Type"),
                    SecondDate = reader.ReadDate("Second_Response_Date"),
                    ZDepositCheckId = reader.ReadInt("ZDeposit_Check_Id").GetValueOrDefault(0),
                    JobNumber = reader.ReadString("JobNumber")
                };
                // A stored invoice number of "0" is shown as an empty string.
                if (transaction.InvoiceNumber == "0") transaction.InvoiceNumber = "";
                // Credits are negated after reading: an Amount of 25.00 with Is_Credit "Y" becomes
                // -25.00. A lowercase "y" or any other value leaves the sign unchanged.
                if (transaction.IsCredit == "Y") transaction.InvoiceAmount = transaction.InvoiceAmount * -1;
                list.Add(transaction);
            }
            return list;
        }

        public int AchId { get; set; }
        [DisplayName("Branch")]
        public string BranchName { get; set; }
        
        /// <summary>
        /// ReadTransactions does not set this, so it starts false.
        /// </summary>
        public bool Selected { get; set; }

        [DisplayName("Branch Code")]
        public string BranchCode { get; set; }

        [DisplayName("Customer #")]
        public string CustomerNumber { get; set; }

        [DisplayName("Name")]
        public string CustomerName { get; set; }

        [DisplayName("Invoice #")]
        public string InvoiceNumber { get; set; }

        [DisplayName("Type Code")]
        public string TypeUAIM { get; set; }

        /// <summary>
        /// Maps the one-letter TypeUAIM code to a label; "U", "A", "I" and "M" each have a name.
        /// Any other code, including a lowercase letter, yields an empty string.
        /// </summary>
        [DisplayName("Type")]
        public string TypeName
        {
            get
            {
                if (string.IsNullOrEmpty(TypeUAIM))
                {
                    // A null or empty code stops in the debugger when one is attached, and
                    // otherwise just returns an empty string.
                    if (Debugger.IsAttached) Debugger.Break();
                    return "";
                }
                switch (TypeUAIM)
                {
                    case "U": return "Unapplied Cash";
                    case "A": return "Advance Deposit";
                    case "I": return "Invoice";
                    case "M": return "Miscellaneous";
                }
                return "";
            }
        }

        /// <summary>
        /// After ReadTransactions this is negative for rows flagged as credits.
        /// </summary>
        [DisplayName("Amount")]
        public decimal InvoiceAmount { get; set; }

        [DisplayName("Response Type")]
        public string ResponseType { get; set; }

        [DisplayName("Response Code")]
        public string ResponseCode { get; set; }

        public string AuthorizationCode { get; set; }

        [DisplayName("Status")]
        public string TransStatus { get; set; }

        [DisplayName("Message")]
        public string TransMessage { get; set; }
        
        /// <summary>
        /// Holds "Y" or "N" text; ITransPostingInfo.Posted reads and writes it as a boolean.
        /// </summary>
        [DisplayName("Posted")]
        public string Posted { get; set; }
        
        [DisplayName("Bank/CC")]
        public string CardType { get; set; }

        /// <summary>
        /// Holds the masked form built by ReadTransactions, never the full account number read from
        /// a column.
        /// </summary>
        [DisplayName("Account")]
        public string AccountNumber { get; set; }
        
        public string AchToken { get; set; }

        public string MerchantId { get; set; }
        
        [DisplayName("Submitted On")]
        public DateTime? SubmittedDate { get; set; }
      
        /// <summary>
        /// This default, like those on TraceNumber, JobNumber, BankAccount and SecurityCode, only
        /// holds for instances built elsewhere. ReadTransactions overwrites each one with its
        /// column value.
        /// </summary>
        [DisplayName("Batch/Live")]
        public string BatchOrLive { get; set; } = "L";
        
        public string TraceNumber { get; set; } = "";
        
        [DisplayName("Job Number")]
        public string JobNumber { get; set; } = "";

        public string CardNumber { get; set; }

        public string NameOnCreditCard { get; set; }

        public string CreditCardExpirationMonth { get; set; }

        public string CreditCardExpirationYear { get; set; }

        public string Submitted { get; set; }
        
        public string Voided { get; set; }
       
        [DisplayName("Void Reason")]
        public string VoidReason { get; set; }

        [DisplayName("Trans Reference")]
        public string TransactionReference { get; set; }

        [DisplayName("Process Date")]
        public DateTime? HoldDate { get; set; }

        [DisplayName("Settled Date")]
        public DateTime? SettledDate { get; set; }
        
        public string ReadyToPost { get; set; }
        
        /// <summary>
        /// A text flag where only an exact "Y" marks a credit, both here and in
        /// ITransPostingInfo.IsCredit.
        /// </summary>
        public string IsCredit { get; set; }

        public int PaymentMethodId { get; set; }
        
        /// <summary>
        /// ReadTransactions does not fill this property.
        /// </summary>
        public string PaymentMethodCode { get; set; }
        
        public string CategoryCode { get; set; }
        
        /// <summary>
        /// Filled from the same Account_Code column as MiscAccountCode.
        /// </summary>
        public string AccountCode { get; set; }

        [DisplayName("Inactive")]
        public string Inactive { get; set; }

        public decimal InvNetDue { get; set; }

        /// <summary>
        /// The bare digits as read; AccountNumber holds the masked form of the same value.
        /// </summary>
        public string LastFourDigits { get; set; }

        public string BankAccountName { get; set; }

        public string CheckingOrSavings { get; set; }

        public string BankRoutingNumber { get; set; }

        public string Description { get; set; }

        public string MiscAccountCode { get; set; }

        public string BatchCode { get; set; }

        public string UserCode { get; set; }

        public bool IsCreditCard { get; set; }

        public string BankName { get; set; }
        
        public string BankAccount { get; set; } = "";
        
        public string SecurityCode { get; set; } = "";

        public string CustomerAddress { get; set; }

        public string CustomerPostalCode { get; set; }

        public string CheckNumber { get; set; }

        public bool IsSale { get; set; }

        public int AvsResponse { get; set; }

        public string SecondCode { get; set; }

        public string SecondType { get; set; }
        
        public DateTime? SecondDate { get; set; }

        public int ZDepositCheckId { get; set; }

        /// <summary>
        /// The interface sees true only when the string is exactly "Y".
        /// </summary>
        bool ITransPostingInfo.IsCredit => IsCredit == "Y";
        /// <summary>
        /// Reading treats anything but "Y" as not posted. Writing stores "Y" or "N", so a null
        /// Posted reads as false and becomes "N" once false is set.
        /// </summary>
        bool ITransPostingInfo.Posted
        {
            get
            {
                return Posted == "Y";
            }
            set
            {
                Posted = value ? "Y" : "N";
            }
        }
    }
}
