/*
 * Stores and maintains a customer's bank account (routing number, encrypted account number,
 * auto-processing settings) in the database through stored procedures, and checks US routing
 * numbers. Add first optionally gets a token for the account from the configured payment
 * processor, then calls BankAdd to resolve the bank's Bank_ID, then looks for a matching stored
 * account by customer, bank and encrypted number. It inserts a new row when none exists and
 * otherwise sets Customer_Bank_Id and falls through to Update. Encrypted tells every save path
 * whether Account_Number still needs encrypting, and each successful add, update or delete writes
 * an audit entry that shows only the last four digits.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using LansaLor.SWSCore;
using LansaLor.QualelixEFT;
using System.Data;

using MelneRex;
using MelneRex.Data;
using StructureMap;
using LansaLor.VBCode;
using PaymentProcessing.Processors;

namespace LansaLor.SWSBill
{
    /// <summary>
    /// Public class object for web compatiblity
    /// </summary>
    /// <remarks></remarks>
    public class CustomerBank : ICustomerBank
    {
        /// <summary>
        /// Set only by the constructor, and only when the company uses the new EFT API;
        /// tokenizeBankAcctUsingNewEFTAPI switches on it to choose the processor.
        /// </summary>
        private ProcessorType _paymentProcessor;

        /// <summary>
        /// Read once in the constructor; decides whether the constructor reads the PaymentProcessor
        /// setting and whether Add tokenizes before saving.
        /// </summary>
        private bool _usingNewEFTAPI;
        #region Class Members

        /// <summary>
        /// Accoutn's associated with whom
        /// </summary>
        public string Customer_Number { get; set; }

        /// <summary>
        /// The Routing Number on the Check
        /// </summary>
        public string Routing_Number { get; set; }

        /// <summary>
        /// The Account Number on the check
        /// </summary>
        public string Account_Number { get; set; }

        /// <summary>
        /// Used for Urpay checks, also if the bank requires pre-notification
        /// </summary>
        public bool Prenote_Required { get; set; }

        /// <summary>
        /// Have we done it already
        /// </summary>
        public bool Prenote_Done { get; set; }

        /// <summary>
        /// Is this a savings or checking account at the bank
        /// </summary>
        public string Checking_or_Savings { get; set; }

        /// <summary>
        /// What type of payment do we expect to get
        /// </summary>
        public string Payment_Method { get; set; }

        /// <summary>
        /// Generic Account Name for Urpay
        /// </summary>
        public string Bank_Account_Name { get; set; }

        /// <summary>
        /// Are we Auto Processing this account
        /// </summary>
        public bool Auto_Process { get; set; }

        /// <summary>
        /// Day of the month (if not eom) to auto process
        /// </summary>
        public int AutoDay { get; set; }

        /// <summary>
        /// Last four digits of the Account Number
        /// </summary>
        public string Last_Four { get; set; }

        /// <summary>
        /// If this check was a scanned check
        /// </summary>
        /// <remarks></remarks>
        public bool Scanned { get; set; }

        /// <summary>
        /// Filled by Add from the processor when the new EFT API is in use; the save paths send an
        /// empty string in place of null or empty.
        /// </summary>
        public string Ach_Direct_Token { get; set; }

        /// <summary>
        /// Customer_Bank_Id
        /// </summary>
        /// <remarks></remarks>
        public int Customer_Bank_Id { get; set; }

        /// <summary>
        /// Bank Name World_Dat_Info.Description
        /// </summary>
        public string Bank_Name { get; set; }

        /// <summary>
        /// World_Dat_Info.World_Data_Info_Id
        /// </summary>
        public int Bank_ID { get; set; }

        /// <summary>
        /// Is the account already Encrypted
        /// </summary>
        /// <remarks>if encrypted, pass in true so it does not get doubly encrypted
        /// if plain text, pass in false so it will be saved encrypted to db correctly</remarks>
        public bool Encrypted { get; set; }

        /// <summary>
        /// AR_Customer_Bank.Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Represents the Acj Bind Data Layer
        /// </summary>
        public IAchManager Manager { get; set; }

        /// <summary>
        /// Customer_Bank_Id
        /// </summary>
        public int DbRef { get; set; }

        /// <summary>
        /// Add sends this amount only when it is above zero and an empty string otherwise; Update
        /// sends it as it is.
        /// </summary>
        public decimal MaxNonRecurAmount { get; set; }

        /// <summary>
        /// Both save paths send "N" when this is null or empty.
        /// </summary>
        public string UsedForNonRecurAuto { get; set; }

        /// <summary>
        /// Loaded from and saved as a "Y"/"N" column.
        /// </summary>
        public bool Print_Cycle_Invoices { get; set; }
        #endregion
        #region Constructor(s)

        /// <summary>
        /// Constructor bound to the given ACH manager
        /// </summary>
        public CustomerBank(IAchManager man)
        {
            // A missing AutoHoldDayDefault setting converts to 0, and a non-numeric value throws
            // FormatException. Load later overwrites the default with the stored day.
            AutoDay = Convert.ToInt32(ConfigurationManager.AppSettings["AutoHoldDayDefault"]);

            // The manager is refreshed before Bind stores it, and Bind resets DbRef to 0, so a new
            // instance is not yet tied to any bank row.
            man.Refresh();
            Bind(man);

            // The processor choice is checked here, at construction, so a bad setting fails before
            // any save is attempted.
            _usingNewEFTAPI = QualelixEFTCommon.CheckCompanyUsingNewEFTAPI();

            if (_usingNewEFTAPI)
            {
                string eftValue = string.Empty;
                // A missing setting leaves eftValue empty, which falls to the throwing branch
                // below.
                if (ConfigurationManager.AppSettings["PaymentProcessor"] != null)
                {
                    // Upper-casing makes the match case-insensitive, so "forte" and "Forte" both
                    // select Forte.
                    eftValue = ConfigurationManager.AppSettings["PaymentProcessor"].ToUpper();
                }

                if (eftValue == "FORTE")
                {
                    _paymentProcessor = ProcessorType.Forte;
                }
                else if (eftValue == "INTEGRAPAY")
                {
                    _paymentProcessor = ProcessorType.IntegraPay;
                }
                else
                {
                    // Only FORTE and INTEGRAPAY are accepted; any other value, or none, stops
                    // construction when the new EFT API is on.
                    throw new Exception(string.Format("Unknown value for setting {0} found in web.config!", "PaymentProcessor"));
                }
            }
            
        }

        #endregion

        /// <summary>
        /// Acj recieve
        /// </summary>
        /// <param name="id"></param>
        /// <remarks></remarks>
        public bool Load(int id)
        {
            // Stays false when the procedure returns no row, and in that case no property is
            // changed.
            bool success = false;
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.StoredProcedure, new[]
            {
                Database.SetParam("customer_bank_id", id, ParameterDirection.Input)
            }, (cmd) =>
            {
                // Only the first row is read. Each column is cast directly, so the procedure must
                // return non-null values; a DBNull would throw InvalidCastException.
                cmd.CommandText = "web_Customer_Bank_Refresh";
                using (var rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        Account_Number = (string)rdr["Account_Number"];
                        Ach_Direct_Token = (string)rdr["ACH_Direct_Token"];
                        AutoDay = (int)rdr["Auto_Process_Day"];
                        // Flag columns hold "Y"/"N"; any value other than "Y" loads as false.
                        Auto_Process = (string)rdr["UsedForAutoProcess"] == "Y";
                        Bank_Account_Name = (string)rdr["Bank_Account_Name"];
                        Bank_Name = (string)rdr["Description"];
                        Checking_or_Savings = (string)rdr["Checking_Or_Savings"];
                        // The id comes from the argument, not from the row, so it matches whatever
                        // the caller asked for.
                        Customer_Bank_Id = id;
                        Customer_Number = (string)rdr["Customer_Number"];
                        Last_Four = (string)rdr["Last_Four_Digits"];
                        Payment_Method = (string)rdr["Payment_Method_Code"];
                        Prenote_Done = (string)rdr["PreNote_Done"] == "Y";
                        Prenote_Required = (string)rdr["PreNote_Required"] == "Y";
                        // The routing number comes from the "Code" column.
                        Routing_Number = (string)rdr["Code"];
                        Scanned = (string)rdr["Scanned"] == "Y";
                        // Stored account numbers are already encrypted, so this stops Update from
                        // encrypting them a second time.
                        Encrypted = true;
                        success = true;
                        Print_Cycle_Invoices = (string)rdr["Print_Cycle_Invoices"] == "Y";
                    }
                }
            });
            return success;
        }
        /// <summary>
        /// Acj change
        /// </summary>
        /// <remarks></remarks>
        public bool Update(string usercode)
        {
            // Any database error propagates as an exception once the finally block closes the
            // connection, so a returned value is always true.
            bool success = false;

            var cmd = new SqlCommand();
            cmd.Connection = Database.GetConnMain();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "web_Customer_Bank_Upd";

            cmd.Parameters.Add(Database.SetParam("customer_bank_id", Customer_Bank_Id,
                ParameterDirection.Input));
            cmd.Parameters.Add(Database.SetParam("customer_number", Customer_Number,
                ParameterDirection.Input, 15));
            cmd.Parameters.Add(Database.SetParam("bank_code", Routing_Number,
                   ParameterDirection.Input, 25));

            // A number loaded from the database is sent as it is; a plain-text number is encrypted
            // just for this call and the property keeps the plain text.
            if (Encrypted)
            {
                cmd.Parameters.Add(Database.SetParam("account_number", Account_Number,
                    ParameterDirection.Input, 20));
            }
            else
            {
                cmd.Parameters.Add(Database.SetParam("account_number", VBCode.VBCode.Encrypt(Account_Number),
                    ParameterDirection.Input, 20));
            }

            // Unlike Add, the prenote flags go to the procedure as bools, not as "Y"/"N" strings.
            cmd.Parameters.Add(Database.SetParam("prenote_required", Prenote_Required,
                ParameterDirection.Input, 1));
            cmd.Parameters.Add(Database.SetParam("prenote_done", Prenote_Done,
                ParameterDirection.Input, 1));
            cmd.Parameters.Add(Database.SetParam("checking_or_savings", Checking_or_Savings,
                ParameterDirection.Input, 1));
            cmd.Parameters.Add(Database.SetParam("payment_method", Payment_Method,
                ParameterDirection.Input, 25));
            cmd.Parameters.Add(Database.SetParam("bank_account_name", Bank_Account_Name,
                ParameterDirection.Input, 22));
            cmd.Parameters.Add(Database.SetParam("auto_process", Auto_Process ? "Y" : "N",
                ParameterDirection.Input, 1));
            cmd.Parameters.Add(Database.SetParam("auto_day", AutoDay,
                ParameterDirection.Input));
            cmd.Parameters.Add(Database.SetParam("last_four", Last_Four,
                ParameterDirection.Input, 4));
            // Null or empty tokens are saved as an empty string.
            cmd.Parameters.Add(Database.SetParam("ach_direct_token", !string.IsNullOrEmpty(Ach_Direct_Token) ? Ach_Direct_Token : "",
                ParameterDirection.Input, 50));
            // The non-recurring settings are saved as the properties hold them; unset, they are
            // "N" and 0.
            cmd.Parameters.Add(Database.SetParam("UsedForNonRecurAuto", !string.IsNullOrEmpty(UsedForNonRecurAuto) ? UsedForNonRecurAuto : "N",
                ParameterDirection.Input));
            cmd.Parameters.Add(Database.SetParam("MaxNonRecurAmount", MaxNonRecurAmount,
                ParameterDirection.Input));
            cmd.Parameters.Add(Database.SetParam("Print_Cycle_Invoices", Print_Cycle_Invoices ? "Y" : "N",
                ParameterDirection.Input, 1));

            try
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                success = true;

                // Runs only after ExecuteNonQuery succeeds, so a failed save writes no audit
                // entry. The log shows eight X's and then Last_Four, never the full number.
                ObjectFactory.GetInstance<IAchManager>().LogCustomerEdit(Customer_Number, "Edited Bank Account XXXXXXXX" + Last_Four, "U", usercode);
            }
            finally
            {
                cmd.Connection.Close();
            }

            return success;
        }

        /// <summary>
        /// Deletes a stored bank account by id and writes an audit entry naming its customer and
        /// last four digits.
        /// </summary>
        public static void Delete(int bankID, string usercode)
        {
            // A separate instance is loaded before the delete because the row's customer number
            // and last four digits are needed for the log and are gone once the row is removed. If
            // no row matches, those values stay unset and the log entry carries them blank.
            ICustomerBank editCustBank = ObjectFactory.GetInstance<ICustomerBank>();
            editCustBank.Load(bankID);

            var cmd = new SqlCommand();
            cmd.Connection = Database.GetConnMain();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "Customer_Bank_Del";

            cmd.Parameters.Add(Database.SetParam("customer_bank_id", bankID,
                ParameterDirection.Input));

            try
            {
                cmd.Connection.Open();
                // The delete and the log happen only in this order; if the procedure throws,
                // nothing is logged and the connection is still closed.
                cmd.ExecuteNonQuery();

                ObjectFactory.GetInstance<IAchManager>().LogCustomerEdit(editCustBank.Customer_Number, "Deleted Bank Account XXXXXXXX" + editCustBank.Last_Four, "D", usercode);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Add the given account and bank
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool Add(string usercode)
        {
            // Returns false without touching the database when no manager is bound; otherwise it
            // returns the insert result or Update's result.
            bool success = false;

            if (Manager != null)
            {
                if (_usingNewEFTAPI)
                {
                    // Tokenizing encrypts Account_Number and sets Encrypted, so the lookup and
                    // insert below work with the encrypted number.
                    Ach_Direct_Token = tokenizeBankAcctUsingNewEFTAPI();

                    if (string.IsNullOrEmpty(Ach_Direct_Token))
                    {
                        // A missing token stops the add before any database write, so no bank or
                        // account row is created for an account the processor rejected.
                        throw new Exception(string.Format("Failed to tokentize bank account {0} for customer # {1}!", Account_Number, Customer_Number));
                    }
                }

                // BankAdd must run first: it fills Bank_ID, which ExisitingAccount uses to match
                // the stored account.
                BankAdd();
                // DbRef is 0 when no row matches, which selects the insert branch; a positive id
                // selects the update branch.
                DbRef = ExisitingAccount();

                // if account is not found, add into the database
                if (DbRef < 1)
                {
                    var cmd = new SqlCommand();
                    cmd.Connection = Database.GetConnMain();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "web_Customer_Bank_Add";
                    cmd.Parameters.Add(Database.SetParam("customer_number", Customer_Number, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("bank_code", Routing_Number, ParameterDirection.Input, 25));
                    // Higher database versions clear Scanned, while the insert below always sends
                    // "N" for scanned.
                    if (Manager.DbVersion > 5)
                        Scanned = false;

                    // Encrypting here and setting Encrypted means a later Update on this same
                    // object will not encrypt the number again.
                    if (!string.IsNullOrEmpty(Account_Number) && !Encrypted)
                    {
                        Account_Number = VBCode.VBCode.Encrypt(Account_Number);
                        Encrypted = true;
                    }
                    cmd.Parameters.Add(Database.SetParam("account_number", Account_Number, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("prenote_required", Prenote_Required ? "Y" : "N", ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("prenote_done", Prenote_Done ? "Y" : "N", ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("checking_or_savings", Checking_or_Savings, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("bank_account_name", Bank_Account_Name, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("payment_method", Payment_Method, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("auto_process", Auto_Process ? "Y" : "N", ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("auto_day", AutoDay, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("last_four", Last_Four, ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("scanned", "N", ParameterDirection.Input, 15));
                    cmd.Parameters.Add(Database.SetParam("ach_direct_token", !string.IsNullOrEmpty(Ach_Direct_Token) ? Ach_Direct_Token : "", ParameterDirection.Input, 50));
                    cmd.Parameters.Add(Database.SetParam("Print_Cycle_Invoices", Print_Cycle_Invoices ? "Y" : "N", ParameterDirection.Input, 1));
                    if (!string.IsNullOrEmpty(UsedForNonRecurAuto))
                        cmd.Parameters.Add(Database.SetParam("UsedForNonRecurAuto", UsedForNonRecurAuto, ParameterDirection.Input));
                    else
                        cmd.Parameters.Add(Database.SetParam("UsedForNonRecurAuto", "N", ParameterDirection.Input));

                    // A zero or negative amount is sent as an empty string, not as 0.
                    if (MaxNonRecurAmount > 0.0m)
                        cmd.Parameters.Add(Database.SetParam("MaxNonRecurAmount", MaxNonRecurAmount, ParameterDirection.Input));
                    else
                        cmd.Parameters.Add(Database.SetParam("MaxNonRecurAmount", "", ParameterDirection.Input));

                    // The procedure returns the new row's id through this output parameter.
                    cmd.Parameters.Add(Database.SetParam("customer_bank_id", Customer_Bank_Id, ParameterDirection.Output));
                        try
                        {
                            cmd.Connection.Open();
                            cmd.ExecuteNonQuery();

                        // GetRowValue converts the output value to int; only a positive id counts
                        // as success and triggers the audit entry, so an insert that returns no id
                        // leaves success false.
                        Customer_Bank_Id = (int)Database.GetRowValue(
                            cmd.Parameters["customer_bank_id"].Value,
                            typeof(int));

                        if (Customer_Bank_Id > 0)
                        {
                            success = true;

                            ObjectFactory.GetInstance<IAchManager>().LogCustomerEdit(Customer_Number, "Added Bank Account XXXXXXXX" + Last_Four, "A", usercode);
                        }
                    }
                        finally
                        {
                            cmd.Connection.Close();
                        }

                }
                // otherwise if account is found, update instead of add
                else
                {
                    // The matched id becomes the target row, so Update overwrites the existing
                    // account rather than creating a duplicate.
                    Customer_Bank_Id = DbRef;
                    return Update(usercode);
                }
            }

            return success;
        }

        /// <summary>
        /// Validate a Routing Number
        /// </summary>
        /// <param name="dg"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool ValidateRoutingNumber(string dg)
        {
            // Companies outside the US skip the check, so any input, including a non-numeric one,
            // passes.
            bool result = true;
            if (WebSettings.IsUsCompany)
            {
                // A null dg throws NullReferenceException here for a US company.
                result = _Routing(dg.ToCharArray());
            }
            return result;
        }

        /// <summary>
        /// Translate a number from a char to an integer
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private int _Char2Int(char ch)
        {
            // Any character that is not '0' through '9' gives -1.
            int result = -1;
            switch (ch)
            {
                case '0':
                    result = 0;
                    break;
                case '1':
                    result = 1;
                    break;
                case '2':
                    result = 2;
                    break;
                case '3':
                    result = 3;
                    break;
                case '4':
                    result = 4;
                    break;
                case '5':
                    result = 5;
                    break;
                case '6':
                    result = 6;
                    break;
                case '7':
                    result = 7;
                    break;
                case '8':
                    result = 8;
                    break;
                case '9':
                    result = 9;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Validated the ABA Routing number
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private bool _Routing(char[] a)
        {
            // Only the length is checked up front; the digits themselves are not checked
            // separately, so a non-digit enters the sum as -1.
            int c = 0;
            int Len = 0;
            Len = a.Length;
            if (Len != 9)
            {
                return false;
            }
            // The ninth digit is the check digit and is compared with the weighted sum below.
            c = _Char2Int(a[Len - 1]);
            // Digits 1, 4 and 7 are weighted 7, digits 2, 5 and 8 weighted 3, and digits 3 and 6
            // weighted 9, then the sum is taken mod 10. For 011000015 that is 7*(0+0+0) +
            // 3*(1+0+1) + 9*(1+0) = 15, and 15 % 10 = 5 matches the last digit 5, so the number is
            // valid.
            return ((7 * (_Char2Int(a[0]) + _Char2Int(a[3]) + _Char2Int(a[6])) +
                3 * (_Char2Int(a[1]) + _Char2Int(a[4]) + _Char2Int(a[7])) +
                9 * (_Char2Int(a[2]) + _Char2Int(a[5]))) % 10) == c;
        }

        /// <summary>
        /// Add a bank to the database, using the routing number as the primary key
        /// </summary>
        /// <remarks></remarks>
        public void BankAdd()
        {
            // The procedure gets the bank for Routing_Number, creating it with Bank_Name if
            // needed, and returns its id, which becomes Bank_ID for the account lookup that
            // follows.
            var cmd = new SqlCommand();
            cmd.Connection = Database.GetConnMain();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "WS_Bank_Add";
            cmd.Parameters.Add(Database.SetParam("Routing_Number", Routing_Number, ParameterDirection.Input, 15));
            cmd.Parameters.Add(Database.SetParam("Bank_Name", Bank_Name, ParameterDirection.Input, 50));
            cmd.Parameters.Add(Database.SetParam("Bank_Id", Bank_ID, ParameterDirection.Output));

            try
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                // Overwrites any Bank_ID set earlier with the id the procedure returns.
                Bank_ID = (int)Database.GetRowValue(cmd.Parameters["Bank_Id"].Value, typeof(int));
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Connect the Emvelop of the Object to Point to a Data Store
        /// </summary>
        /// <remarks></remarks>
        public void Bind(IAchManager ach, int bankID = 0)
        {
            // Called with only a manager, this resets DbRef to 0, which is what the constructor
            // relies on.
            Manager = ach;
            DbRef = bankID;
        }

        /// <summary>
        /// Reloads from the row named by DbRef; on an instance still bound to 0, Load finds the row
        /// with id 0 or, if none exists, returns false and changes nothing.
        /// </summary>
        public void Refresh()
        {
            Load(DbRef);
        }

        /// <summary>
        /// Return the Customer_Bank.Customer_Bank_Id if I already Exist , otherwise 0
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        private int ExisitingAccount()
        {
            // A result of 0 tells Add that no matching account exists.
            int result = 0;
            Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, (cmd) =>
            {
                // added encrypted condition to match the encrypted account number sent into here for the comparison
                cmd.CommandText = "SELECT coalesce(cb.Customer_Bank_Id, 0) " +
                                        "FROM AR_Customer_Bank cb " +
                                        "INNER JOIN AR_Customer cu ON cb.Customer_Id = cu.Customer_Id " +
                                        "WHERE cu.Customer_Number = @customer_number " +
                                        "AND cb.Bank_id = @bank_id " +
                                        "AND cb.Account_Number = @account_number;";
                // A null customer number is sent as an empty string, which can only match a
                // customer whose number is empty.
                cmd.Parameters.AddWithValue("@customer_number", Customer_Number ?? string.Empty);
                cmd.Parameters.AddWithValue("@bank_id", Bank_ID);
                // A plain-text number is encrypted just for this comparison; the property itself
                // is left as it is.
                cmd.Parameters.AddWithValue("@account_number", (Encrypted ? Account_Number : VBCode.VBCode.Encrypt(Account_Number)) ?? string.Empty);
                result = int.Parse(cmd.ExecuteScalar().ToStringOrDefault("0"));
            });

            return result;
        }

        private string tokenizeBankAcctUsingNewEFTAPI()
        {
            // The account number is encrypted before it goes to the processor, and the flag is set
            // so the save that follows does not encrypt it again.
            if (!string.IsNullOrEmpty(Account_Number) && !Encrypted)
            {
                Account_Number = VBCode.VBCode.Encrypt(Account_Number);
                Encrypted = true;
            }

            ManagePaymentMethods ePayment;
            switch (_paymentProcessor)
            {
                case ProcessorType.Forte:
                    ePayment = new ManagePaymentMethods(ProcessorType.Forte);
                    break;
                case ProcessorType.IntegraPay:
                    ePayment = new ManagePaymentMethods(ProcessorType.IntegraPay);
                    break;
                default:
                    // Reached only if the processor was never set to one of the two known values,
                    // which the constructor does only when the new EFT API is on.
                    throw new Exception(string.Format("Unknown value for setting {0} found in web.config!", "PaymentProcessor"));
            }

            // Customer, account name, encrypted account number, routing number and account type
            // are passed to the processor. The token returned next becomes Ach_Direct_Token in
            // Add, and an empty result stops the add.
            ePayment.BuildBankPaymentInfo(Customer_Number, Bank_Account_Name, Account_Number, Routing_Number, Checking_or_Savings);

            return ePayment.TokenizeCustomerBankAccount();
        }
    }
}
