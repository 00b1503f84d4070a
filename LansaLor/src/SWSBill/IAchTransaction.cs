/*
 * One socket query taking merchant credentials, amount, invoice, customer and card, and returning
 * a string.
 */
namespace LansaLor.SWSBill {
    public interface IAchTransaction {
        string ExecuteSocketQuery(string pgMerchantId, string pgPassword, string sAmount, string sInvoice, string sCustomerNumber, ICreditCard cc);
    }
}
