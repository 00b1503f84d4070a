/*
 * Adapts a card payment to the long positional LiveTransactionNet.ExecuteSocketQuery call. The
 * caller supplies gateway credentials, amount, invoice, customer number and an ICreditCard. The
 * wrapper fills the transaction type, AVS method and debug flag from the AchInfo it was
 * constructed with.
 */
using ACHTrans;
using LansaLor.SWSBill;

namespace LansaLor.SWSWrappers
{
    public class AchTransactionWrapper : IAchTransaction
    {
        private readonly AchInfo _Info;

        public AchTransactionWrapper(AchInfo info)
        {
            _Info = info;
        }

        /// <summary>
        /// Only the named positions carry data. Every other slot gets string.Empty, except one slot
        /// that gets a single space. The slots are positional, so adding or removing one shifts
        /// every later value into the wrong parameter. The gateway's return string is passed
        /// straight back to the caller.
        /// </summary>
        public string ExecuteSocketQuery(string pgMerchantId, string pgPassword, string sAmount, string sInvoice, string sCustomerNumber, ICreditCard cc)
        {
            return LiveTransactionNet.ExecuteSocketQuery(
                pgMerchantId,
                pgPassword,
                _Info.TransactionType,
                string.Empty, string.Empty, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                sAmount,
                string.Empty, 
                sCustomerNumber,
                sInvoice,
                string.Empty, string.Empty,
                cc.FirstName,
                cc.LastName,
                cc.BillingAddress,
                string.Empty, string.Empty, string.Empty,
                cc.BillingPostalCode,
                string.Empty, string.Empty, string.Empty,
                " ",
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                _Info.AvsMethod, // AVS Validation Method for COMBINE
                cc.CardTypeCode,
                cc.AccountName,
                cc.SubmitFormat,
                cc.ExpirationMonth,
                cc.ExpirationYear,
                cc.SecurityCode,
                string.Empty, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, cc.PaymentMethodId,
                _Info.Debug
                );
        }

        public class AchInfo
        {
            public AchInfo()
            {
                // These defaults apply when callers don't set the properties, and they are sent to
                // the gateway as they stand.
                AvsMethod = "20000";
                TransactionType = "11";
            }

            public bool Debug { get; set; } // debug mode?
            public string AvsMethod { get; set; }
            public string TransactionType { get; set; } // Sale, Void, Credit, etc.
        }
    }
}
