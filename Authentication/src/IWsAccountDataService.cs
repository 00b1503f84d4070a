/*
 * Declares account listing, inactive-flag updates and login-activity queries, implemented by
 * WsAccountDataService.
 */
using System;

namespace Authentication
{
    public interface IWsAccountDataService
    {
        WebAccount[] GetCustomerAccounts(int customerId);

        bool SetInactive(int accountId, IAppUser inactivatedBy, bool inactive);

        LoginActivityListItem[] GetLoginActivity(DateTime fromDate, DateTime toDate);
    }
}
