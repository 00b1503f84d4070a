/*
 * Initializes account passwords; by default it inactivates accounts with empty passwords and
 * clears old ones.
 */
namespace LansaLor.SWSCore {
    public interface IInitializeWsAccountPassword {
        bool Initialize(bool inactivateAccountsWithEmptyPassword = true, bool clearOldPasswords = true);
    }
}
