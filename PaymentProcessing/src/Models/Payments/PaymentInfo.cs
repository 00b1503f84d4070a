/*
 * Base class for stored customer payment methods, with CreditCardInfo as a subclass. The account
 * number is held in EncryptedNumber: Encrypt replaces each digit with the character at that
 * digit's index in _CIPHERKEY and records LastFourDigits. Decrypt reverses the mapping, but the
 * public overloads return digits only when given the day code that GetQualelixDayCode computes.
 * Clear resets the shared fields to their defaults and then calls the subclass's OnClear.
 */
using System;
using System.ComponentModel;
using PaymentProcessing.Data;

namespace PaymentProcessing.Models.Payments
{
    using PaymentProcessing.Extensions;
    using PaymentProcessing.Processors;

    public abstract class PaymentInfo : IDataItem, ICustomerPaymentInfo, IPaymentInfo
    {
        /// <summary>
        /// Substitution table indexed by digit 0-9: each character's position is the digit it
        /// stands for, so the characters must stay distinct for Decrypt to map them back.
        /// </summary>
        const string _CIPHERKEY = "0BCDFGHPQR";

        public abstract PaymentType PaymentType { get; }

        public abstract bool IsCreditCard { get; }
        
        #region [ Data Item ]

        public int Id { get; set; }

        public string CustomerNumber { get; set; }

        [DisplayName("Name")]
        public string AccountName { get; set; }

        public string Token { get; set; }

        public string EncryptedNumber { get; set; }

        [DisplayName("Auto")]
        public bool UseForAutoProcess { get; set; }

        public int AutoProcessDay { get; set; } //DayOfRecurringMonth

        public bool UseForNonRecurAuto { get; set; }

        /// <summary>
        /// Null means no limit has been set; Clear resets it to null.
        /// </summary>
        public double? MaxNonRecurAmount { get; set; }

        public int CustomerBillId { get; set; }

        public int DaysPastInvoiceToHold { get; set; }

        #endregion

        #region Properties

        [DisplayName("Number")]
        public string LastFourDigits { get; set; }  // For account or credit card number...

        public string PaymentMethod { get; set; }

        public string MerchantId { get; set; }

        #endregion

        #region [Credit card data - also used by method to take a decimal number]

        public string ExpirationMonth { get; set; }
        public string ExpirationYear { get; set; }

        /// <summary>
        /// As month/year or else null
        /// </summary>
        [DisplayName("Expiration")]
        public string CardExpirationDate
        {
            get
            {
                // Null unless both parts are present. Each part is parsed as an integer and padded
                // to at least two digits, so "3" and "27" give "03/27", and "3" with "2027" gives
                // "03/2027". A non-numeric part throws FormatException.
                return string.IsNullOrEmpty(ExpirationMonth) || string.IsNullOrEmpty(ExpirationYear)
                           ? null
                           : string.Format("{0:00}/{1:00}", Convert.ToInt32(ExpirationMonth), Convert.ToInt32(ExpirationYear));
            }
        }

        public string SecurityCode { get; set; }
        public string CardType { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public bool IsCommercial { get; set; }
        public string ProcurementCode { get; set; }
        public string OrderNumber { get; set; }
        public decimal TaxAmount { get; set; }

        #endregion

        #region [ Convenience methods ]

        public bool IsAccountNumberEncrypted
        {
            get
            {
                // True once Encrypt has stored at least one digit; Clear makes it false by
                // emptying EncryptedNumber.
                return !string.IsNullOrEmpty(EncryptedNumber);
            }
        }

        public virtual string SavingsOrChecking { get; set; }

        public virtual string RoutingNumber { get; set; }

        #endregion

        #region [ Supplied Customer Payment method operations ]

        public string CustomerToken { get; set; }

        /// <summary>
        /// Encrypts and sets the credit card number. Also sets LastFourDigits.
        /// </summary>
        public void Encrypt(string number)
        {
            // A null number stores an empty EncryptedNumber and leaves LastFourDigits unchanged,
            // as does any input shorter than four characters.
            string result = "";
            if (number != null)
            {
                // LastFourDigits is taken from the raw input, before non-digit characters are
                // filtered out.
                if (number.Length >= 4)
                    LastFourDigits = number.Right(4);
                foreach (char c in number)
                {
                    // Non-digits such as spaces and dashes are dropped, so EncryptedNumber holds
                    // one character per digit.
                    if (Char.IsDigit(c))
                    {
                        result += _CIPHERKEY[Convert.ToInt32(c.ToString())];
                    }
                }
            }
            EncryptedNumber = result;
        }

        internal string Decrypt()
        {
            string result = "";
            // Appends each character's index in the key as a number; a character not found in the
            // key appends -1.
            foreach (char c in EncryptedNumber)
            {
                result += _CIPHERKEY.IndexOf(c);
            }
            return result;
        }

        public string Decrypt(string password)
        {
            // The password must equal today's day code; anything else yields string.Empty rather
            // than an exception.
            string secretCode = GetQualelixDayCode();
            if (password == secretCode)
            {
                return Decrypt();
            }
            return string.Empty;
        }

        #endregion

        #region [ CC&ACH common methods ]
        
        public string GetAccountNumber()
        {
            // This overload always throws, so callers must use the one that takes the decryption
            // key.
            throw new InvalidOperationException();
        }

        public string GetAccountNumber(string decryptionKey)
        {
            return Decrypt(decryptionKey);
        }
        
        public void Clear()
        {
            // AutoProcessDay and CustomerBillId reset to 1 rather than 0. OnClear runs after these
            // so each subclass then resets its own fields.
            Id = 0;
            CustomerNumber = string.Empty;
            AccountName = string.Empty;
            Token = string.Empty;
            EncryptedNumber = string.Empty;
            UseForAutoProcess = false;
            AutoProcessDay = 1;
            UseForNonRecurAuto = false;
            MaxNonRecurAmount = null;
            CustomerBillId = 1;
            DaysPastInvoiceToHold = 0;
            LastFourDigits = string.Empty;
            PaymentMethod = string.Empty;
            MerchantId = string.Empty;

            OnClear();
        }

        protected abstract void OnClear();
        
        #endregion
        
        #region [ Helper methods ]

        private String GetQualelixDayCode()
        {
            // Counts whole days from a fixed date to today, squares the count, and writes it as
            // text with the first four characters removed, so the code changes every day.
            // Transaction has its own copy of this helper that must compute the same value.
            double days = DateTime.Today.Subtract(new DateTime(1963, 12, 3)).TotalDays;
            return (Math.Pow(days, 2)).ToString().Substring(4);
        }

        #endregion
    }
}
