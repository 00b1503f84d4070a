/*
 * Plain data holder for a user's account, customer, contact and master-account details. It is the
 * object AppPrincipal forwards to, the form carried inside the forms-authentication ticket, and
 * the form the data service fills after a successful check. Its public parameterless constructor
 * and settable properties are what let JavaScriptSerializer rebuild it from cookie data.
 */
namespace Authentication
{
    /// <summary>
    /// A lightweight implementation of the <code>IAppUser</code> interface.
    /// </summary>
    public class AppUser : IAppUser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppUser"/> class.
        /// </summary>
        public AppUser()
        {
            // Strings start empty rather than null and numbers at zero, except Account_ID, which
            // takes the shared default constant. Is_Employee is not assigned here, so it keeps
            // false.
            Account_ID = Constants.AccountIdDefaultValue;
            Account_Name = "";
            Account_PWD = "";
            Customer_Contact_ID = 0;
            Customer_ID = 0;
            Customer_Name = string.Empty;
            Customer_Number = "";
            E_Mail = "";
            First_Name = "";
            Full_Name = "";
            Invoice_Contact = "";
            Is_Master_Account = false;
            Last_Name = "";
            Master_Account_Code = "";
            Master_Account_Desc = "";
            Master_Account_ID = 0;
            Phone = "";
            Service_Company_ID = 0;
            Tech_ID = 0;
            Validate_Code = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppUser"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        public AppUser( IAppUser user )
        {
            // Copies every IAppUser value from the source, so later edits to either object don't
            // affect the other. A null source throws NullReferenceException on the first read.
            Account_ID = user.Account_ID;
            Account_Name = user.Account_Name;
            Account_PWD = user.Account_PWD;
            Customer_Contact_ID = user.Customer_Contact_ID;
            Customer_ID = user.Customer_ID;
            Customer_Name = user.Customer_Name;
            Customer_Number = user.Customer_Number;
            E_Mail = user.E_Mail;
            First_Name = user.First_Name;
            Full_Name = user.Full_Name;
            Invoice_Contact = user.Invoice_Contact;
            Is_Master_Account = user.Is_Master_Account;
            Last_Name = user.Last_Name;
            Master_Account_Code = user.Master_Account_Code;
            Master_Account_Desc = user.Master_Account_Desc;
            Master_Account_ID = user.Master_Account_ID;
            Phone = user.Phone;
            Service_Company_ID = user.Service_Company_ID;
            Tech_ID = user.Tech_ID;
            Is_Employee = user.Is_Employee;
            Validate_Code = user.Validate_Code;
        }

        #region IAppUser implementation

        /// <summary>
        /// Auto-properties with no checks: any value is accepted, including null strings, and
        /// nothing links flags such as Is_Employee to the IDs.
        /// </summary>
        public string Customer_Number { get; set; }
        public string Account_Name { get; set; }
        public string Account_PWD { get; set; }
        public int Validate_Code { get; set; }
        public int Account_ID { get; set; }
        public int Customer_ID { get; set; }
        public int Customer_Contact_ID { get; set; }
        public string Last_Name { get; set; }
        public string First_Name { get; set; }
        public string Phone { get; set; }
        public string E_Mail { get; set; }
        public string Full_Name { get; set; }
        public bool Is_Master_Account { get; set; }
        public int Master_Account_ID { get; set; }
        public string Master_Account_Code { get; set; }
        public string Master_Account_Desc { get; set; }
        public string Invoice_Contact { get; set; }
        public int Service_Company_ID { get; set; }
        public int Tech_ID { get; set; }
        public string Customer_Name { get; set; }
        public bool Is_Employee { get; set; }

        #endregion IAppUser implementation
    }
}
