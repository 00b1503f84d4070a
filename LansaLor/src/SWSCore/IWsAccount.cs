/*
 * Sets account passwords, maps ids to customer numbers and account names, and issues and checks
 * per-account tokens.
 */
namespace LansaLor.SWSCore {
    public interface IWsAccount {
        int AddPassword(int accountId, string input, bool mustBeActive = false);
        string GetCustomerNumber(string customerId);
        string GetAccountName(int accountId);
        string GetToken(int accountId);
        bool ValidateToken(int accountId, string token);
    }
}
