/*
 * Wraps an IAppUser as an IPrincipal so the web pipeline and the thread can carry it: every
 * IAppUser property reads and writes one inner AppUser, roles come from that user's flags, and
 * authentication status comes from its account ID. The identity is built once from the account
 * name in the constructor and is not refreshed if the name changes later.
 */
using System.Security.Principal;

namespace Authentication
{
    /// <remarks>
    /// Our primary application user container.
    /// </remarks>
    /// <seealso cref="System.Security.Principal.IPrincipal" />
    public class AppPrincipal : System.Security.Principal.IPrincipal, IAppUser
    {
        public AppPrincipal(IAppUser user)
        {
            // An AppUser argument is kept by reference, so changes made through this principal
            // show on the caller's object. Any other IAppUser is copied field by field into a new
            // AppUser, and a null argument throws.
            this.AppUser = user as AppUser ?? new AppUser(user);
            // GenericIdentity rejects a null name. An empty Account_Name gives an identity whose
            // own IsAuthenticated is false, even when the principal's IsAuthenticated below is
            // true.
            Identity = new GenericIdentity(user.Account_Name, "DalroNia");
        }

        /// <summary>
        /// Determines whether the current principal belongs to the specified role.
        /// </summary>
        /// <param name="role">The name of the role for which to check membership.</param>
        /// <returns>
        /// true if the current principal is a member of the specified role; otherwise, false.
        /// </returns>
        public bool IsInRole(string role)
        {
            // Role names must match exactly, including case; null or any other name falls through
            // to false.
            switch (role)
            {
                // Every signed-in user counts as a Customer whatever their other flags, e.g.
                // Account_ID 5 passes.
                case "Customer":
                    return IsAuthenticated;

                case "MasterAccount":
                    return AppUser.Is_Master_Account;

                case "Employee":
                    return AppUser.Is_Employee;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Internal AppUser object that we're using to provide all the properties for this object.
        /// </summary>
        public AppUser AppUser { get; protected set; }

        /// <summary>
        /// Set only in the constructor, so it stays the same for the life of the principal.
        /// </summary>
        public IIdentity Identity { get; private set; }

        #region IAppUser implementation

        /// <summary>
        /// Each forwarder writes through to AppUser. A new IAppUser member needs a forwarder here
        /// and a copy line in AppUser's copying constructor.
        /// </summary>
        public string Customer_Number
        {
            get => AppUser.Customer_Number;
            set => AppUser.Customer_Number = value;
        }

        public string Account_Name
        {
            get => AppUser.Account_Name;
            set => AppUser.Account_Name = value;
        }

        public string Account_PWD
        {
            get => AppUser.Account_PWD;
            set => AppUser.Account_PWD = value;
        }

        public int Validate_Code
        {
            get => AppUser.Validate_Code;
            set => AppUser.Validate_Code = value;
        }

        public int Account_ID
        {
            get => AppUser.Account_ID;
            set => AppUser.Account_ID = value;
        }

        public int Customer_ID
        {
            get => AppUser.Customer_ID;
            set => AppUser.Customer_ID = value;
        }

        public int Customer_Contact_ID
        {
            get => AppUser.Customer_Contact_ID;
            set => AppUser.Customer_Contact_ID = value;
        }

        public string Customer_Name
        {
            get => AppUser.Customer_Name;
            set => AppUser.Customer_Name = value;
        }

        public string Last_Name
        {
            get => AppUser.Last_Name;
            set => AppUser.Last_Name = value;
        }

        public string First_Name
        {
            get => AppUser.First_Name;
            set => AppUser.First_Name = value;
        }

        public string Phone
        {
            get => AppUser.Phone;
            set => AppUser.Phone = value;
        }

        public string E_Mail
        {
            get => AppUser.E_Mail;
            set => AppUser.E_Mail = value;
        }

        public string Full_Name
        {
            get => AppUser.Full_Name;
            set => AppUser.Full_Name = value;
        }

        public bool Is_Master_Account
        {
            get => AppUser.Is_Master_Account;
            set => AppUser.Is_Master_Account = value;
        }

        public int Master_Account_ID
        {
            get => AppUser.Master_Account_ID;
            set => AppUser.Master_Account_ID = value;
        }

        public string Master_Account_Code
        {
            get => AppUser.Master_Account_Code;
            set => AppUser.Master_Account_Code = value;
        }

        public string Master_Account_Desc
        {
            get => AppUser.Master_Account_Desc;
            set => AppUser.Master_Account_Desc = value;
        }

        public string Invoice_Contact
        {
            get => AppUser.Invoice_Contact;
            set => AppUser.Invoice_Contact = value;
        }

        public int Service_Company_ID
        {
            get => AppUser.Service_Company_ID;
            set => AppUser.Service_Company_ID = value;
        }

        public int Tech_ID
        {
            get => AppUser.Tech_ID;
            set => AppUser.Tech_ID = value;
        }

        public bool Is_Employee
        {
            get => AppUser.Is_Employee;
            set => AppUser.Is_Employee = value;
        }

        #endregion IAppUser implementation

        #region Session management

        /// <summary>
        /// Only a positive account ID counts: 12 is authenticated, while 0 or -1 is anonymous.
        /// </summary>
        public bool IsAuthenticated => AppUser.Account_ID > 0;

        #endregion Session management
    }
}
