/*
 * Reads the processor's response code into a success flag and a message for the customer. Success
 * holds for either the card approval code or the bank success text. GetResultMessage checks
 * success first, then address verification failure, and otherwise falls back to a generic failure
 * message.
 */
using System;

namespace LansaLor.SWSBill
{
    public class PaymentResult
    {
        public const string ResponseCodeSuccess = "A01";
        public const string ResponseCodeAddressVerificationFailure = "U86";
        public const string BankPaymentSucceeded = "Bank Success";
        public const string BankPaymentFailed = "Bank Failed";

        public bool Success { get { return IsResponseCode(ResponseCodeSuccess) || IsResponseCode(BankPaymentSucceeded); } }
        public string ActualResponseCode { get; set; }

        public bool IsResponseCode(string expectedCode)
        {
            // A null or empty code never matches, so Success is false until a code is set.
            return !String.IsNullOrEmpty(ActualResponseCode) && ActualResponseCode.Equals(expectedCode, StringComparison.InvariantCultureIgnoreCase);
        }

        public string GetResultMessage()
        {
            if (Success)
            {
                return "Thank you for your payment. Please note electronic credit card payments may take up to 1 business day to post to your account.";
            }

            // This uses == and is case-sensitive, unlike IsResponseCode, so "u86" or a null code
            // gets the generic message.
            if (ActualResponseCode == ResponseCodeAddressVerificationFailure)
            {
                return "Address verification failed. Please check that the address on file is the same address associated with the card used to process the payment.";
            }

            return "Payment did not post. Please select a different payment method and try again.";
        }
    }
}
