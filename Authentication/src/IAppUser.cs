namespace Authentication
{
    /// <summary>
    /// Need to implement an IAppUser for login and backoffice systems separately.
    /// This is what classes that need app user information should use.
    /// </summary>
    public interface IAppUser
    {
        /// <summary>
        /// Current user as seen by shared code; property names follow the account and contact
        /// column names.
        /// </summary>
        string Account_Name { get; set; }
        string Account_PWD { get; set; }
        int Account_ID { get; set; }
        int Customer_Contact_ID { get; set; }
        int Customer_ID { get; set; }
        string Customer_Name { get; set; }
        string Customer_Number { get; set; }
        string E_Mail { get; set; }
        string First_Name { get; set; }
        string Full_Name { get; set; }
        string Invoice_Contact { get; set; }
        bool Is_Employee { get; set; }
        bool Is_Master_Account { get; set; }
        string Last_Name { get; set; }
        /// <summary>
        /// Master account fields apply when Is_Master_Account is set.
        /// </summary>
        int Master_Account_ID { get; set; }
        string Master_Account_Code { get; set; }
        string Master_Account_Desc { get; set; }
        string Phone { get; set; }
        int Service_Company_ID { get; set; }
        int Tech_ID { get; set; }
        int Validate_Code { get; set; }
    }
}
