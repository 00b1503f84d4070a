/*
 * Builds a detail view of one transaction from the first row of an IDataReader, and returns null
 * when there is no row. Rows with "Y" in Credit_Card fill the card number, type, expiry and name.
 * Any other row fills Code and BankAccount instead, leaving the other group null.
 */
using System;
using System.Data;
using MelneRex.Data;

namespace PaymentProcessing.Models.Processors
{
    public class AchTransactionDetail
    {
        /// <summary>
        /// Only the first row is consumed because the method returns from inside the loop; any
        /// later rows stay unread.
        /// </summary>
        public static AchTransactionDetail ReadAchTransactionDetail(IDataReader reader)
        {
            while (reader.Read())
            {
                var transaction = new AchTransactionDetail();

                transaction.AchId = reader.ReadInt("Ach_Id") ?? 0;
                transaction.AchToken = reader.ReadString("ACH_Direct_Token");
                transaction.AuthorizationCode = reader.ReadString("Authorization_Code");
                transaction.TraceNumber = reader.ReadString("Trace_Number");
                // Unlike AchTransaction, Invoice_Number is read here as an integer, with 0 when
                // the column is null.
                transaction.InvoiceNumber = reader.ReadInt("Invoice_Number") ?? 0;
                transaction.TypeUAIM = reader.ReadString("Type_UAIM");
                transaction.AchDescription = reader.ReadString("AchDescription");
                // Rounded to two decimals with the default banker's rounding, so 12.345 becomes
                // 12.34. The sign is kept as read, with no credit negation.
                transaction.Amount = Math.Round(reader.ReadDecimal("Amount") ?? 0M, 2);

                // Missing dates become DateTime.MinValue because these properties are not
                // nullable.
                transaction.HoldDate = reader.ReadDate("Hold_Date") ?? DateTime.MinValue;
                transaction.SubmittedDate = reader.ReadDate("Submit_Date") ?? DateTime.MinValue;
                transaction.CreditCard = reader.ReadString("Credit_Card");
                // LastFourDigits holds the masked "****" form here, not the bare digits kept by
                // AchTransaction.
                transaction.LastFourDigits = "****" + reader.ReadString("Last_Four_Digits");
                transaction.PaymentMethodId = reader.ReadInt("Payment_Method_Id") ?? 0;
                if (transaction.CreditCard == "Y")
                {
                    transaction.CardNumber = reader.ReadString("Card_Number");
                    transaction.CreditCardType = reader.ReadString("Card_Type");
                    // Joins the month and year columns with a slash, exactly as read and with no
                    // year conversion.
                    transaction.CreditCardExpirationDate = $"{reader.ReadString("Expiration_Month")}/{reader.ReadString("Expiration_Year")}";
                    transaction.NameOnCreditCard = reader.ReadString("Name_On_Card");
                }
                else
                {
                    transaction.Code = reader.ReadString("Code");
                    transaction.BankAccount = reader.ReadString("Bank_Account");
                }
                return transaction;
            }
            return null;
        }

        public int AchId { get; set; }

        public string AchToken { get; set; }

        public string AuthorizationCode { get; set; }

        public string TraceNumber { get; set; }

        public int InvoiceNumber { get; set; }

        public string TypeUAIM { get; set; }

        public string AchDescription { get; set; }

        public decimal Amount { get; set; }

        public DateTime HoldDate { get; set; }

        public DateTime SubmittedDate { get; set; }

        public string CreditCard { get; set; }

        /// <summary>
        /// ReadAchTransactionDetail fills neither CheckNumber nor UsedForAutoProcess.
        /// </summary>
        public string CheckNumber { get; set; }

        public string LastFourDigits { get; set; }

        public string UsedForAutoProcess { get; set; }

        public int PaymentMethodId { get; set; }

        public string CreditCardType { get; set; }

        public string CreditCardExpirationDate { get; set; }

        public string NameOnCreditCard { get; set; }

        public string CardNumber { get; set; }

        public string Code { get; set; }

        public string BankAccount { get; set; }
    }
}
