/*
 * Moves plaintext passwords out of WS_Account into the separate password store. Initialize reads
 * each account with a non-empty password and no WS_Account_Password row, and hands each one to
 * IWsAccount.AddPassword. Afterwards it can blank Account_PWD for all accounts. All queries run
 * through the injected connection factory, and reading must come before clearing, because a
 * cleared table leaves nothing to migrate.
 */
using System;
using System.Data;
using MelneRex.Data;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// A service API for a give WebInvoice account.
    /// </summary>
    public interface IInitializeWsAccountPassword
    {
        /// <summary>
        /// Initializes a WebInvoice account's password table entry for a given account.
        /// Also, optionally makes inactive any accounts with an empty password, and
        /// optionally clears the password in the main account table.
        /// </summary>
        /// <returns><c>True</c> if the account was initialized, and <c>false</c> otherwise.</returns>
        bool Initialize(bool inactivateAccountsWithEmptyPassword = true, bool clearOldPasswords = true);
    }

    public class InitializeWsAccountPassword : IInitializeWsAccountPassword
    {
        private readonly IWsAccount _Account;
        private readonly ILansaLorDbConnectionFactory _Db;

        public InitializeWsAccountPassword(IWsAccount account, ILansaLorDbConnectionFactory db)
        {
            _Account = account;
            _Db = db;
        }
        public bool Initialize(bool inactivateAccountsWithEmptyPassword = true, bool clearOldPasswords = true)
        {
            // The table is disposed after the loop. An empty result returns false before anything
            // is cleared, so a second run after clearing changes nothing.
            using (var dt = _GetPasswordsToEncrypt())
            {
                if (dt.Rows.Count == 0) return false;

                foreach (DataRow dr in dt.Rows)
                {
                    int acctId = dr.Field<int>("Account_Id");
                    string planTextPwd = dr.Field<string>("Account_PWD");

                    if (string.IsNullOrEmpty(planTextPwd))
                    {
                        if (inactivateAccountsWithEmptyPassword)
                        {
                            _MakeInactive(acctId);
                        }
                    }
                    else
                    {
                        // If AddPassword throws, the exception propagates and the clearing step
                        // below is skipped, leaving the plaintext in place for a retry.
                        _Account.AddPassword(acctId, planTextPwd, false);
                    }
                }
            }

            if (clearOldPasswords)
            {
                // Runs only after every row was handed over; the update has no where clause, so it
                // blanks Account_PWD on every account.
                _ClearOldPasswords();
            }

            return true;
        }

        private void _MakeInactive(int accountId)
        {
            using (var q = _Db.CreateQuery(_queryUpdateInactive, CommandType.Text))
            {
                q.AddParameter("accountId", accountId, DbType.Int32, ParameterDirection.Input);
                q.ExecuteVoid();
            }
        }

        private void _ClearOldPasswords()
        {
            using(var q = _Db.CreateQuery(_queryClearPasswords, CommandType.Text))
                q.ExecuteVoid();
        }

        private DataTable _GetPasswordsToEncrypt()
        {

            try
            {
                using (var q = _Db.CreateQuery(_queryGetPasswordsToEncrypt, CommandType.Text))
                    return q.ExecuteTable().Table;
            }
            catch (Exception e)
            {
                // Wraps any failure of the read query, keeping the original as the inner
                // exception.
                throw new LansaLorException("An error occurred counting hashed passwords. If this is the first time you are hashing passwords, the required SQL scripts may not have run.", e);
            }
           
        }

        #region Queries

        const string _queryGetPasswordsToEncrypt = @"SELECT Account_Id, Account_PWD FROM WS_Account WHERE LEN(Account_PWD) > 0 AND Account_Id NOT IN (SELECT Account_Id FROM WS_Account_Password)";

        const string _queryUpdateInactive = @"UPDATE WS_Account SET Inactive = 'Y' WHERE Account_Id = @accountId";

        const string _queryClearPasswords = @"UPDATE WS_Account SET Account_PWD = ''";
        #endregion

    }
}
