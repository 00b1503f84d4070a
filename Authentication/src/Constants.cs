/*
 * Role names, session keys and a default account id shared by the authentication code.
 */
using System;
using System.Web;

namespace Authentication
{
    public static class Constants
    {        
        /// <summary>
        /// Zero is the account id to use when no account is set.
        /// </summary>
        public const Int32 AccountIdDefaultValue = 0;

        public const string CustomerRole = "Customer";
        public const string MasterAccountRole = "MasterAccount";
        public const string EmployeeRole = "Employee";
        public const string AppUserSessionKey = "AppUser";
        public const string EmployeeCustomerIdKey = "EmployeeCustomerId";
    }
}
