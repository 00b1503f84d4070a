/*
 * Lists the accounts tied to a customer and checks whether an account may view a given ticket or
 * invoice.
 */
using System.Data;

namespace LansaLor.SWSCore {
    public interface ICustomerDataAuthorizer {
        DataTable GetAssociatedAccounts(int customerId);
        bool CanViewTicket(int accountId, int ticketNumber);
        bool CanViewInvoice(int accountId, int invoiceNumber);
    }
}
