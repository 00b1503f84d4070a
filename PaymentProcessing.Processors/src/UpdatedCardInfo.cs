/*
 * Records an update to a stored card: an update code, description and time, plus the card's
 * customer number, name, token, last four digits, expiry, type and security code. ToString writes
 * these as one line.
 */
using System;
namespace PaymentProcessing.Processors
{
    public class UpdatedCardInfo
    {
        #region Properties
        // Update properties
        public string UpdateCode { get; set; }

        public string UpdateDescription { get; set; }

        public DateTime Updated { get; set; }

        //ICreditCardToken
        public string CustomerNumber { get; set; }

        public string AccountName { get; set; }

        public string Token { get; set; }

        public string LastFourDigits { get; set; }

        public string ExpirationMonth { get; set; }

        public string ExpirationYear { get; set; }
        public string CardType { get; set; }

        public string SecurityCode { get; set; }
        #endregion

        /// <summary>
        /// Updated is written as year-month-day with 24-hour time to the second, and SecurityCode
        /// is not written.
        /// </summary>
        public override string ToString()
        {
            return "UpdateCode: " + UpdateCode + ", UpdateDescription: " + UpdateDescription + ", " +
                string.Format("Updated: {0:yyyy-MM-dd HH:mm:ss}, ", Updated) +
                "CustomerNumber: " + CustomerNumber + ", AccountName: " + AccountName + ", Token: " + Token + ", LastFourDigits: " + LastFourDigits +
                ", ExpirationMonth: " + ExpirationMonth + ", ExpirationYear: " + ExpirationYear + ", CardType: " + CardType;
        }
    }
}
