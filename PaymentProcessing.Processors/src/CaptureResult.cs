/*
 * Extends the tokenize result with the account details captured for a bank account or a card, or
 * with a user-cancel marker. Each constructor fills one of these shapes. The cancel form sets a
 * failure message. The bank form sets routing and account type, the card form sets card type and
 * expiry, and both of these record the token and mark success.
 */
using System;

namespace PaymentProcessing.Processors
{
    public class CaptureResult : TokenizeResult
    {
        /// <summary>
        /// Called with no argument or with false, nothing is set, so IsSuccess stays false,
        /// UserCancel stays false and PaymentType keeps its default value.
        /// </summary>
        public CaptureResult(bool cancel = false)
        {
            if(cancel)
            {
                UserCancel = true;
                IsSuccess = false;
                Message = "Action canceled by user.";
                PaymentType = PaymentType.Unknown;
            }
        }

        public CaptureResult(string token, BankAccountType accountType, string name, string lastFourDigits, string routingNumber)
        {
            // Bank account info
            PaymentType = PaymentType.Bank;
            AccountType = accountType;
            AccountName = name;
            LastFourDigits = lastFourDigits;
            RoutingNumber = routingNumber;
            Paymethod_Token = token;
            IsSuccess = true;
        }
        public CaptureResult(string token, string cardType, string name, string lastFourDigits, string expirationMonth, string expirationYear)
        {
            PaymentType = PaymentType.CreditCard;
            CardType = cardType;
            AccountName = name;
            LastFourDigits = lastFourDigits;
            ExpirationMonth = expirationMonth;
            ExpirationYear = expirationYear;
            Paymethod_Token = token; 
            IsSuccess = true;
        }

        public bool UserCancel { get; private set; }

        public PaymentType PaymentType { get; set; }

        public string AccountName { get; set; }

        public string LastFourDigits { get; set; }

        public string ExpirationMonth { get; set; }

        public string ExpirationYear { get; set; }

        public string CardType { get; set; }

        public string RoutingNumber { get; set; }

        public string CustomerToken { get; set; }

        public BankAccountType AccountType { get; set; }
        /// <summary>
        /// True for the card constructor's PaymentType, or when PaymentType is later set to
        /// CreditCard.
        /// </summary>
        public bool IsCreditCard => PaymentType == PaymentType.CreditCard;
    }
}
