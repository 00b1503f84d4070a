/*
 * Reads and updates web account rows through a connection factory passed to the constructor. Each
 * method creates a parameterised query from the factory and binds its inputs by name. It disposes
 * the query and the reader in using blocks. The two read methods map each row into a WebAccount or
 * a LoginActivityListItem and return them as an array. SetInactive updates one row and reports
 * whether the result equals 1.
 */
using MelneRex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using MelneRex;
using System.Data;

namespace Authentication
{
    public class WsAccountDataService : IWsAccountDataService
    {
        /// <summary>
        /// Set once in the constructor and used by every method to create its query.
        /// </summary>
        private readonly IAuthenticationDbConnectionFactory _Db;

        public WsAccountDataService(IAuthenticationDbConnectionFactory db)
        {
            _Db = db;
        }

        public WebAccount[] GetCustomerAccounts(int customerId)
        {
            // The inner join leaves out accounts that have no contact row. The subquery turns
            // Inactivated_By_Account_Id into that account's name. The ordinal reads below depend
            // on this column order.
            var query = @"SELECT Account_Id, Account_Name, a.Customer_Contact_Id, a.Inactive, cc.Contact_Name, Last_Login, Inactive_Since, (Select p.Account_Name FROM WS_Account p WHERE p.Account_Id = a.Inactivated_By_Account_Id) Inactivated_By FROM WS_Account a " +
                        "INNER JOIN AR_Customer_Contact cc ON a.Customer_Contact_Id = cc.Customer_Contact_Id " +
                        "WHERE a.Customer_Id = @customerId ORDER BY Contact_Name";

            using (var q = _Db.CreateQuery(query))
            {
                q.AddParameter("customerId", customerId, DbType.Int32, ParameterDirection.Input);


                using (var reader = q.ExecuteReader())
                {
                    var list = new List<WebAccount>();
                    while (reader.Read())
                    {
                        // Only an exact "Y" marks the account inactive; any other value counts as
                        // active.
                        var isInactive = reader.ReadString("Inactive", "") == "Y";

                        // CustomerId comes from the argument rather than a column, because every
                        // row matched it.
                        list.Add(
                            new WebAccount
                            {
                                AccountId = reader.GetInt32(0),
                                AccountName = reader.GetString(1),
                                CustomerId = customerId,
                                CustomerContactId = reader.GetInt32(2),
                                Inactive = isInactive,
                                ContactName = reader.GetValue(4).ToStringOrDefault("Contact not named"),
                                LastLogin = reader.ReadDate("Last_Login"),
                                DateInactivated = reader.ReadDate("Inactive_Since"),
                                InactivatedBy = reader.ReadString("Inactivated_By", string.Empty)
                            }
                        );
                    }

                    return list.ToArray();
                }
            }
        }
      

        /// <summary>
        /// Sets or clears the inactive flag on one account and records who changed it and when.
        /// </summary>
        public bool SetInactive(int accountId, IAppUser inactivatedBy, bool inactive)
        {
            using (var query = _Db.CreateQuery("Update WS_Account SET Inactive = @inactive, Inactive_Since = @date, Inactivated_By_Account_Id = @inactivatedBy WHERE Account_Id = @accountId AND Customer_Id = @customerId"))
            {
                query.AddParameter("accountId", accountId, DbType.Int32, ParameterDirection.Input);
                // The date and the acting account are written both when inactivating and when
                // reactivating.
                query.AddParameter("date", DateTime.Now, DbType.DateTime, ParameterDirection.Input);
                query.AddParameter("inactivatedBy", inactivatedBy.Account_ID, DbType.Int32, ParameterDirection.Input);
                // The customer id comes from the acting user. An account owned by another customer
                // therefore matches no row and stays unchanged.
                query.AddParameter("customerId", inactivatedBy.Customer_ID, DbType.Int32, ParameterDirection.Input);
                // Stored as a single Y or N character, which the read methods compare against "Y".
                var isInactive = inactive ? 'Y' : 'N';
                query.AddParameter("inactive", isInactive, DbType.String, ParameterDirection.Input);

                var result = query.ExecuteVoid();

                // True only when Result is exactly 1; any other value gives false.
                return (int)result.Result == 1;
            }
        }

        /// <summary>
        /// Lists logins across all customers within an inclusive time window, newest first.
        /// </summary>
        public LoginActivityListItem[] GetLoginActivity(DateTime fromDate, DateTime toDate)
        {
            var query = @"SELECT Account_Id, Account_Name, a.Customer_Id, a.Inactive, cc.Contact_Name, Last_Login, c.Customer_Name FROM WS_Account a INNER JOIN AR_Customer_Contact cc ON a.Customer_Contact_Id = cc.Customer_Contact_Id INNER JOIN AR_Customer c ON a.Customer_Id = c.Customer_Id " +
                         " WHERE Last_Login <= @p1 AND Last_Login >= @p2 ORDER BY Last_Login DESC";

            using (var q = _Db.CreateQuery(query))
            {
                // p1 is the upper bound and p2 the lower one. If fromDate is later than toDate, no
                // rows match. Rows with a null Last_Login never satisfy either comparison.
                q.AddParameter("p1", toDate, DbType.DateTime, ParameterDirection.Input);
                q.AddParameter("p2", fromDate, DbType.DateTime, ParameterDirection.Input);


                using (var reader = q.ExecuteReader())
                {
                    var list = new List<LoginActivityListItem>();
                    while (reader.Read())
                    {
                        var isInactive = reader.ReadString("Inactive", "") == "Y";

                        // Ordinal 2 is Customer_Id here, not the contact id it is in
                        // GetCustomerAccounts. CustomerContactId, DateInactivated and
                        // InactivatedBy keep their default values.
                        list.Add(
                            new LoginActivityListItem
                            {
                                AccountId = reader.GetInt32(0),
                                AccountName = reader.GetString(1),
                                CustomerId = reader.GetInt32(2),
                                Inactive = isInactive,
                                ContactName = reader.GetValue(4).ToStringOrDefault("Contact not named"),
                                LastLogin = reader.ReadDate("Last_Login"),
                                CustomerName = reader.ReadString("Customer_Name", String.Empty)
                            }
                        );
                    }

                    return list.ToArray();
                }
            }
        }
    }

    #region WebAccount

    /// <summary>
    /// One listed account; the nullable dates allow for a missing login time or inactivation time.
    /// </summary>
    public class WebAccount
    {
        public int AccountId { get; set; }

        public int CustomerId { get; set; }

        public int CustomerContactId { get; set; }

        public string AccountName { get; set; }

        public string ContactName { get; set; }

        public DateTime? LastLogin { get; set; }

        public DateTime? DateInactivated { get; set; }

        public string InactivatedBy { get; set; }

        public bool Inactive { get; set; }
    }

    #endregion

    #region LoginActivityListItem

    /// <summary>
    /// Adds the customer name, because login activity rows span several customers.
    /// </summary>
    public class LoginActivityListItem : WebAccount
    {
        public string CustomerName { get; set; }
    }


    #endregion
}
