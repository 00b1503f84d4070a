/*
 * Fakes a payment gateway transaction by returning one of two canned responses, chosen at
 * construction. ExecuteSocketQuery only checks that the amount parses as a decimal and otherwise
 * ignores its arguments.
 */
using LansaLor.SWSBill;
using System;

namespace LansaLor.SWSWrappers.Debug
{
    public class AchTransactionStub : IAchTransaction
    {
        private readonly string _Result;

        public AchTransactionStub(bool success)
        {
            // Both responses are newline-separated key=value lines ending in endofdata. Passing
            // true gives an approval-type response; passing false gives an error-type one.
            _Result = success
                ? "pg_response_type=A\npg_response_code=A01\npg_response_description=APPROVED\npg_authorization_code=130398\npg_trace_number=AFED21E3-5035-4818-8572-9D5F32A54AEF\npg_avs_result=33000\npg_merchant_id=000000\npg_transaction_type=11\npg_total_amount=1.0\necom_billto_postal_name_first=Jane\necom_billto_postal_name_last=Sample\npg_payment_method_id=12073211\nendofdata"
                : "pg_response_type=E\npg_response_code=U86\npg_response_description=INVALID MERCH OR PASSWD\npg_trace_number=514909CC-D252-425C-ADE5-F506C351F1FA\npg_merchant_id=1\npg_transaction_type=11\npg_total_amount=3.21\necom_consumerorderid=130995+130996\necom_billto_postal_name_first=John\necom_billto_postal_name_last=Example\nendofdata\n";
        }

        public string ExecuteSocketQuery(string pgMerchantId, string pgPassword, string sAmount, string sInvoice, string sCustomerNumber, ICreditCard cc)
        {
            decimal d;
            // Parsing uses the current culture, so "12.50" passes where '.' is the decimal
            // separator. "abc" or an empty string throws instead of returning a response.
            if (!decimal.TryParse(sAmount, out d))
            {
                throw new Exception(sAmount + " is not a valid string representation of a decimal dollar amount to pass to the live transaction.");
            }
            return _Result;
        }
    }
}
