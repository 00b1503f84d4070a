/*
 * Checks an account name and password against stored salted hashes and, on success, fills the
 * caller's IAppUser with the account profile. Authenticate first runs the lookup procedure to get
 * the salt and hash for the name. It then hashes the supplied password with the injected hasher,
 * compares the result, and calls the verify procedure, whose output parameters carry the profile.
 * Results are written onto the passed object rather than returned, and the employee flag comes
 * from configured settings, not from the database.
 */
using MelneRex;
using MelneRex.Cryptography;
using MelneRex.Data;
using System;
using System.Data;
using System.Linq;

namespace Authentication
{
    /// <summary>
    /// Primary service that communicates with our hardcore, legacy Skeleton.
    /// </summary>
    /// <seealso cref="Authentication.IAuthenticationDataService" />
    /// <remarks>
    /// Where possible, we've attempted to isolate the Skeleton and legacy communications.
    /// This class is one such attempt.
    /// </remarks>
    public class AuthenticationDataService : IAuthenticationDataService
    {
        private readonly IAuthenticationDbConnectionFactory _Db;
        private readonly IEmployeeCompanySettings _EmployeeCompany;
        private readonly IPasswordHasher _Hasher;
        /// <summary>
        /// Return value of the verify procedure that means success; any other value takes the reset
        /// path.
        /// </summary>
        private const int _WsLoginCustomerValidationOk = 0;
        /// <summary>
        /// Used only as the fallback text when reading Validate_Code.
        /// </summary>
        private const int _WsLoginCustomerInvalidPassword = 6;

        public AuthenticationDataService( IAuthenticationDbConnectionFactory db, IEmployeeCompanySettings employeeCompany, IPasswordHasher hasher )
        {
            _Db = db;
            _EmployeeCompany = employeeCompany;
            _Hasher = hasher;
        }

        /// <summary>
        /// Returns the first row for the account name, or null when there is none. A null
        /// Account_Id or Password_Id column makes Field&lt;int&gt; throw, while a null Salt or Hash
        /// comes back as null.
        /// </summary>
        private WS_Account_Password _LookupPassword(IAppUser user)
        {
            using (var q = _Db.CreateQuery("WS_Account_Password_Lookup", CommandType.StoredProcedure))
            {
                q.AddParameter("account_name", user.Account_Name, DbType.String, ParameterDirection.Input, 256);
                var row = q.ExecuteTable().Table.AsEnumerable().FirstOrDefault();

                return row == null
                    ? null
                    : new WS_Account_Password
                    {
                        AccountId = row.Field<int>("Account_Id"),
                        PasswordId = row.Field<int>("Password_Id"),
                        Salt = row.Field<string>("Salt"),
                        Hash = row.Field<string>("Hash")
                    };
            }
        }

        public bool Authenticate( IAppUser user )
        {
            WS_Account_Password passwordInfo = _LookupPassword(user);
            // For an unknown account the user object is left as it was.
            if (passwordInfo == null)
                return false;

            var hashed = _Hasher.HashInputString(user.Account_PWD, passwordInfo.Salt.ToStringOrDefault());
            // This is an ordinal, case-sensitive comparison, so the stored hash must match the
            // hasher's output format exactly. A mismatch returns before any profile is read.
            if (hashed != passwordInfo.Hash)
                return false;

            using (var p = _Db.CreateQuery("WS_Account_Password_Verify", CommandType.StoredProcedure))
            {
                p.AddParameter("Account_Name", user.Account_Name, DbType.String, ParameterDirection.Input);
                p.AddParameter("Salt", passwordInfo.Salt, DbType.String, ParameterDirection.Input);
                p.AddParameter("Hash", hashed, DbType.String, ParameterDirection.Input);
                var pCustNum = user.Customer_Number;
                // With no customer number the parameter is output only. A supplied number is sent
                // in and may be replaced by the procedure's value.
                var pCustNumDirection = string.IsNullOrEmpty( pCustNum ) ? ParameterDirection.Output : ParameterDirection.InputOutput;

                var outCustNum = p.AddParameter("Customer_Number", pCustNum, DbType.String, pCustNumDirection, 15);
                var outValidateCode = p.AddParameter("Validate_Code", user.Validate_Code, DbType.Int32, ParameterDirection.Output);
                var outAccountid = p.AddParameter("Account_id", user.Account_ID, DbType.Int32, ParameterDirection.Output);
                var outCustomerId = p.AddParameter("Customer_id", user.Customer_ID, DbType.Int32, ParameterDirection.Output);
                var outContactId = p.AddParameter("customer_contact_id", user.Customer_Contact_ID, DbType.Int32, ParameterDirection.Output);
                var outLastname = p.AddParameter("Last_name", user.Last_Name, DbType.String, ParameterDirection.Output, 50);
                var outFirstname = p.AddParameter("First_name", user.First_Name, DbType.String, ParameterDirection.Output, 50);
                var outPhone = p.AddParameter("Phone", user.Phone, DbType.String, ParameterDirection.Output, 12);
                var outEmail = p.AddParameter("E_Mail", user.E_Mail, DbType.String, ParameterDirection.Output, 50);
                var outFullname = p.AddParameter("Full_name", user.Full_Name, DbType.String, ParameterDirection.Output, 255);
                var outIsMaster = p.AddParameter("Is_Master_Account", user.Is_Master_Account, DbType.Int32, ParameterDirection.Output);
                var outMasterId = p.AddParameter("Master_Account_Id", user.Master_Account_ID, DbType.Int32, ParameterDirection.Output);
                var outMasterCode = p.AddParameter("Master_Account_Code", user.Master_Account_Code, DbType.String, ParameterDirection.Output, 25);
                var outMasterDesc = p.AddParameter("Master_Account_Desc", user.Master_Account_Desc, DbType.String, ParameterDirection.Output, 50);
                var outInvoice = p.AddParameter("Invoice_Contact", user.Invoice_Contact, DbType.String, ParameterDirection.Output, 1);
                var outCustomerName = p.AddParameter("Customer_Name", user.Customer_Name, DbType.String, ParameterDirection.Output, 60);

                p.ExecuteVoid();
                // On failure the IDs are reset to 1 and Account_ID to the default, and phone,
                // customer name and full name are cleared, along with both flags. Customer_Number,
                // first and last name, e-mail, Validate_Code, master code and description, and
                // invoice contact keep their earlier values.
                if (p.Result.ReturnValue != _WsLoginCustomerValidationOk)
                {
                    user.Customer_ID = 1;
                    user.Account_ID = Constants.AccountIdDefaultValue;
                    user.Customer_Contact_ID = 1;
                    user.Phone = user.Customer_Name = user.Full_Name = string.Empty;
                    user.Is_Employee = user.Is_Master_Account = false;
                    user.Master_Account_ID = 1;
                    user.Service_Company_ID = 1;
                    user.Tech_ID = 1;

                    return false;
                }

                user.Customer_Number = outCustNum.Value.ToStringOrDefault();
                // Numeric outputs are turned into text with a fallback and read with int.Parse,
                // which throws FormatException when the text is not a whole number.
                user.Validate_Code = int.Parse( outValidateCode.Value.ToStringOrDefault( _WsLoginCustomerInvalidPassword.ToString() ) );
                user.Account_ID = int.Parse( outAccountid.Value.ToStringOrDefault( Constants.AccountIdDefaultValue.ToString() ) );
                user.Customer_ID = int.Parse( outCustomerId.Value.ToStringOrDefault( "1" ) );
                user.Customer_Contact_ID = int.Parse( outContactId.Value.ToStringOrDefault( "1" ) );
                user.Last_Name = outLastname.Value.ToStringOrDefault();
                user.First_Name = outFirstname.Value.ToStringOrDefault();
                user.Phone = outPhone.Value.ToStringOrDefault();
                user.E_Mail = outEmail.Value.ToStringOrDefault();
                user.Full_Name = outFullname.Value.ToStringOrDefault();
                // Any positive integer means a master account: 1 gives true, while 0 or the "0"
                // fallback gives false.
                user.Is_Master_Account = int.Parse( outIsMaster.Value.ToStringOrDefault( "0" ) ) > 0;
                user.Master_Account_ID = int.Parse( outMasterId.Value.ToStringOrDefault( "1" ) );
                user.Master_Account_Code = outMasterCode.Value.ToStringOrDefault();
                user.Master_Account_Desc = outMasterDesc.Value.ToStringOrDefault();
                user.Invoice_Contact = outInvoice.Value.ToStringOrDefault();
                user.Customer_Name = outCustomerName.Value.ToStringOrDefault();
                // Only configuration decides employee status. With EmployeeCustomerId 42,
                // Customer_ID 42 gives true and 43 gives false; with no configured ID the result
                // is false.
                user.Is_Employee = _EmployeeCompany.Id.HasValue && (user.Customer_ID == _EmployeeCompany.Id.Value);

                // Contact ID 1 resets the service company and tech to 1. For other contacts these
                // two keep whatever the object held, since the procedure returns neither.
                if (user.Customer_Contact_ID == 1)
                {
                    user.Service_Company_ID = 1;
                    user.Tech_ID = 1;
                }

                // Success needs both return value 0 and a positive account ID. With Account_ID 0
                // the profile is still copied, but the method returns false.
                return user.Account_ID > 0;
            }
        }
    }
}
