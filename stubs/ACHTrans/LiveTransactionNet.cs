// Stand-in for ACHTrans.LiveTransactionNet, the legacy ACH Direct socket client, which can't be had. It answers
// one transaction on this machine in the gateway's reply format ("name=value" lines ending with "endofdata"),
// worked out from the request: merchant credentials, amount, card or saved payment method, names and invoice.
// The fields the portal always leaves empty are taken by position only (fieldNN).
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace ACHTrans
{
    public static class LiveTransactionNet
    {
        private static int _LastAuthorization = 100000;

        public static string ExecuteSocketQuery(
            string pgMerchantId,
            string pgPassword,
            string pgTransactionType,
            string field04,
            string field05,
            string field06,
            string field07,
            string field08,
            string field09,
            string field10,
            string field11,
            string field12,
            string pgTotalAmount,
            string field14,
            string ecomConsumerId,
            string ecomConsumerOrderId,
            string field17,
            string field18,
            string ecomBillToNameFirst,
            string ecomBillToNameLast,
            string ecomBillToStreet,
            string field22,
            string field23,
            string field24,
            string ecomBillToPostalCode,
            string field26,
            string field27,
            string field28,
            string field29,
            string field30,
            string field31,
            string field32,
            string field33,
            string field34,
            string field35,
            string field36,
            string field37,
            string field38,
            string field39,
            string field40,
            string pgAvsMethod,
            string ecomPaymentCardType,
            string ecomPaymentCardName,
            string ecomPaymentCardNumber,
            string ecomPaymentCardExpDateMonth,
            string ecomPaymentCardExpDateYear,
            string ecomPaymentCardVerification,
            string field48,
            string field49,
            string field50,
            string field51,
            string field52,
            string field53,
            string field54,
            string field55,
            string field56,
            string field57,
            string field58,
            string field59,
            string field60,
            string pgPaymentMethodId,
            bool debug)
        {
            decimal amount;
            if (!decimal.TryParse(pgTotalAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                throw new Exception(pgTotalAmount + " is not a valid string representation of a decimal dollar amount to pass to the live transaction.");

            string type = "A", code = "A01", description = "APPROVED";
            if (string.IsNullOrEmpty(pgMerchantId) || string.IsNullOrEmpty(pgPassword))
            {
                type = "E"; code = "U86"; description = "INVALID MERCH OR PASSWD";
            }
            else if (amount <= 0)
            {
                type = "E"; code = "U10"; description = "INVALID AMOUNT";
            }
            else if (string.IsNullOrEmpty(pgPaymentMethodId) && !_CardIsCurrent(ecomPaymentCardExpDateMonth, ecomPaymentCardExpDateYear))
            {
                type = "E"; code = "U11"; description = "CARD EXPIRED OR EXPIRATION INVALID";
            }

            var reply = new StringBuilder();
            reply.Append("pg_response_type=").Append(type).Append('\n');
            reply.Append("pg_response_code=").Append(code).Append('\n');
            reply.Append("pg_response_description=").Append(description).Append('\n');
            if (type == "A")
                reply.Append("pg_authorization_code=").Append(Interlocked.Increment(ref _LastAuthorization)).Append('\n');
            reply.Append("pg_trace_number=").Append(Guid.NewGuid().ToString().ToUpperInvariant()).Append('\n');
            reply.Append("pg_merchant_id=").Append(pgMerchantId).Append('\n');
            reply.Append("pg_transaction_type=").Append(pgTransactionType).Append('\n');
            reply.Append("pg_total_amount=").Append(amount.ToString(CultureInfo.InvariantCulture)).Append('\n');
            if (!string.IsNullOrEmpty(ecomConsumerOrderId))
                reply.Append("ecom_consumerorderid=").Append(ecomConsumerOrderId).Append('\n');
            reply.Append("ecom_billto_postal_name_first=").Append(ecomBillToNameFirst).Append('\n');
            reply.Append("ecom_billto_postal_name_last=").Append(ecomBillToNameLast).Append('\n');
            if (type == "A" && !string.IsNullOrEmpty(pgPaymentMethodId))
                reply.Append("pg_payment_method_id=").Append(pgPaymentMethodId).Append('\n');
            reply.Append("endofdata");

            if (debug)
                System.Diagnostics.Trace.WriteLine("LiveTransactionNet (debug): " + reply.ToString().Replace('\n', ' '));
            return reply.ToString();
        }

        private static bool _CardIsCurrent(string month, string year)
        {
            int m, y;
            if (!int.TryParse(month, out m) || !int.TryParse(year, out y) || m < 1 || m > 12)
                return false;
            if (y < 100)
                y += 2000;
            return new DateTime(y, m, 1).AddMonths(1) > DateTime.Today;
        }
    }
}
