/*
 * Payment operations: adding a card from raw fields, charging a card or bank account for invoice
 * items as a given user, listing accounts from a named view with optional ordering and filtering,
 * and listing card types.
 */
using System.Collections;
using System.Data;

namespace LansaLor.SWSBill {
    public interface IPayments {
        string AddCreditCard(string traceCode, string cardNumber, string cardType, string accountName, string expMonth, string expYear, string billAdress, string billPostal, bool autoUse, string customerNumber, string userTrace, string usercode, int customerId);
        PaymentResult MakePaymentCard(int cardId, InvoiceItem[] invoiceItems, decimal totalAmount, bool autoProcess, Authentication.IAppUser u);
        PaymentResult MakePaymentBank(int bankId, InvoiceItem[] invoiceItems, decimal totalAmount, bool autoProcess, Authentication.IAppUser u);
        DataTable FetchAccounts(string viewName, string customerNumber = "", string orderBy = "", string filter = "", bool showDisableType = false);
        ArrayList GetCardTypes();
    }
}
