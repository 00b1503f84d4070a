/*
 * Loads the payment-gateway merchant settings from the database into properties, either from the
 * setup row or from the merchant tied to a customer's branch, and writes customer edits to an edit
 * log through a stored procedure. Refresh fills the properties from the first matching row and
 * calls Clear when nothing matches. Clear resets the merchant values and sets PCICompliant to "X".
 * CreditCardsUseTokens reads that state, so it reflects only the latest Refresh or Clear.
 * LogCustomerEdit stands apart and uses only its own arguments.
 */
namespace LansaLor.SWSBill
{
    using SWSCore;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web;
    using MelneRex.Data;

    public class ACHManager : IAchManager
    {
        /// <summary>
        /// Set only by Refresh, from the major and minor part of SS_Version, and it decides whether
        /// the PCI columns are read.
        /// </summary>
        public double DbVersion { get; set; }
        public string PCICompliant { get; set; }
        public string MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string Password { get; set; }
        public string TransmitId { get; set; }
        public string CreditCardPaymentMethod { get; set; }
        public string BankPaymentMethod { get; set; }
        public string CreditCardMessage { get; set; }
        public string BankMessage { get; set; }
        public string AVSPassword { get; set; }
        public string BatchDescription { get; set; }
        public bool AuthConfig { get; set; }
        public string UserCode { get; set; }
        public string APILoginId { get; set; }
        public string SecureKey { get; set; }
        public string LogPath { get; private set; }
        /// <summary>
        /// Nothing in this class sets it to true.
        /// </summary>
        public bool BanksUseTokens { get; private set; }

        /// <summary>
        /// The log path is read once, here, and LogPath stays fixed after that.
        /// </summary>
        public ACHManager(LansaLor.SWSCore.ILogDirectory logDirectory)
        {
            this.BanksUseTokens = false;
            this.LogPath = logDirectory.GetPathToWritableLogDirectory();
        }

        // This method is used to settle transactions, so it needs the customer data
        public void Refresh(int customerId = 0)
        {
            // Customer id 0 selects the setup row with Setup_Id 1. Any other id finds the merchant
            // whose Merchant_Id equals the customer's branch ACH_Direct_MerchantId.
            SqlConnection connection = Database.GetConnMain();
            connection.ExecuteCommandWhileOpen(CommandType.Text, null, cmd => 
            {
                // The CROSS JOIN with SS_Version adds the Version column to every row. Only the
                // first row returned is used.
                cmd.CommandText = (customerId == 0) ?
                    "SELECT ach.*, CC_Payment_Method = cpm.Payment_Method_Code, EFT_Payment_Method = epm.Payment_Method_Code, v.Version\r\nFROM AR_ACH_Direct ach \r\nINNER JOIN AR_Payment_Method cpm ON ach.CC_Payment_Method_Id = cpm.Payment_Method_Id \r\nINNER JOIN AR_Payment_Method epm ON ach.Payment_Method_Id = epm.Payment_Method_Id \r\nCROSS JOIN SS_Version v \r\nWHERE ach.Setup_Id = 1;" :
                    "SELECT a.*, CC_Payment_Method = cm.Payment_Method_Code, EFT_Payment_Method = em.Payment_Method_Code, [Version] \r\nFROM \r\nAR_Customer c INNER JOIN\r\nAR_Branch b ON c.Branch_Id = b.Branch_Id INNER JOIN\r\nAR_ACH_Direct a ON a.Merchant_Id = b.ACH_Direct_MerchantId INNER JOIN\r\nAR_Payment_Method cm ON a.CC_Payment_Method_Id = cm.Payment_Method_Id INNER JOIN\r\nAR_Payment_Method em ON a.Payment_Method_Id = em.Payment_Method_Id CROSS JOIN\r\nSS_Version v\r\nWHERE c.Customer_Id = " + customerId.ToString();

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // When no row matches, the merchant values are cleared, so no data from an
                    // earlier Refresh stays in place.
                    if (!reader.Read())
                    {
                        this.Clear();
                        return;
                    }

                    // These are direct string casts, so a NULL in any of these columns throws an
                    // InvalidCastException instead of giving null.
                    this.MerchantId = (string)reader["Merchant_Id"];
                    this.TransmitId = (string)reader["Transmit_Id"];
                    this.MerchantName = (string)reader["Merchant_Name"];
                    this.Password = (string)reader["Password"];
                    this.BankPaymentMethod = (string)reader["EFT_Payment_Method"];
                    this.CreditCardPaymentMethod = (string)reader["CC_Payment_Method"];
                    this.AVSPassword = (string)reader["AVS_Password"];
                    this.BankMessage = (string)reader["ACH_Invoice_Msg"];
                    this.CreditCardMessage = (string)reader["CC_Invoice_Msg"];
                    this.BatchDescription = (string)reader["Batch_Description"];
                    string version = (string)reader["Version"];
                    if (version.Length > 0)
                    {
                        // The string is cut one character past the first dot. For "5.4.1", IndexOf
                        // gives 1 and the length is 3, so "5.4" is parsed. For a version with no
                        // dot, IndexOf gives -1 and only the first character is kept.
                        string versionMajMin = version.Substring(0, version.IndexOf(".") + 2);
                        this.DbVersion = double.Parse(versionMajMin);
                    }
                    // The test is strictly greater, so 5.4 itself takes the else branch while 5.5
                    // reads PCI_Compliant, PCI_APILoginId and PCI_SecureKey.
                    if (this.DbVersion > 5.4)
                    {
                        this.PCICompliant = (string)reader["PCI_Compliant"];
                        this.APILoginId = (string)reader["PCI_APILoginId"];
                        this.SecureKey = (string)reader["PCI_SecureKey"];
                    }
                    else
                    {
                        // APILoginId and SecureKey are left as they were. With "X",
                        // CreditCardsUseTokens returns false anyway.
                        this.PCICompliant = "X";
                    }
                }
            });
        }

        /// <summary>
        /// Resets the same merchant and PCI properties that Refresh sets, apart from the two
        /// messages, BatchDescription and DbVersion.
        /// </summary>
        public void Clear()
        {
            // Let's clear out all the non-static stuff  in case this is used again later
            this.MerchantId = null;
            this.TransmitId = null;
            this.MerchantName = null;
            this.Password = null;
            this.BankPaymentMethod = null;
            this.CreditCardPaymentMethod = null;
            this.AVSPassword = null;
            this.APILoginId = null;
            this.SecureKey = null;
            this.PCICompliant = "X";
        }

        public bool CreditCardsUseTokens()
        {
            // All three checks must pass. Null is not equal to "", so a null APILoginId or
            // SecureKey passes its check. After Clear, the method still returns false because
            // PCICompliant is "X".
            return (this.PCICompliant != "X" && this.APILoginId != "" && this.SecureKey != "");
        }

        /// <summary>
        /// Usercode defaults to "", and the check below needs it to be non-empty, so a call that
        /// leaves it out writes nothing.
        /// </summary>
        public void LogCustomerEdit(string CustomerNumber = "0", string Comments = "No Comment", string Action = "", string Usercode = "")
        {
            // The local UserCode takes the argument and hides the UserCode property, so the
            // property is never used here.
            string UserCode = Usercode;

            SqlCommand command = new SqlCommand();
            // An empty Action becomes "A" before the emptiness check, so Action alone never blocks
            // the log write.
            if (Action == "")
            {
                Action = "A";
            }

            // Log the Customer Edit if all the info we need is present
            if (!(string.IsNullOrEmpty(CustomerNumber) || string.IsNullOrEmpty(Comments) || string.IsNullOrEmpty(Action) || string.IsNullOrEmpty(Usercode)))
            {
                // Add Record to Edit Log
                command.CommandText = "Edit_Log_Add";
                command.CommandType = CommandType.StoredProcedure;
                // Only usercode, edit_type_aud, keydata and comments come from the caller. The
                // table name, key field and system comment are fixed, and the column and old/new
                // data are sent as empty strings.
                command.Parameters.Add(Database.SetParam("usercode", UserCode, ParameterDirection.Input, 0x19));
                command.Parameters.Add(Database.SetParam("tablename", "AR_Customer", ParameterDirection.Input, 50));
                command.Parameters.Add(Database.SetParam("edit_type_aud", Action, ParameterDirection.Input, 1));
                command.Parameters.Add(Database.SetParam("keyfield", "Customer_Number", ParameterDirection.Input, 50));
                command.Parameters.Add(Database.SetParam("keydata", CustomerNumber, ParameterDirection.Input, 50));
                command.Parameters.Add(Database.SetParam("systemcomm", "Generated by LansaLor", ParameterDirection.Input, 0xff));
                command.Parameters.Add(Database.SetParam("comments", Comments, ParameterDirection.Input, 0xff));
                command.Parameters.Add(Database.SetParam("edit_column", "", ParameterDirection.Input, 50));
                command.Parameters.Add(Database.SetParam("old_data", "", ParameterDirection.Input, 0xff));
                command.Parameters.Add(Database.SetParam("new_data", "", ParameterDirection.Input, 0xff));

                command.Connection = Database.GetConnMain();
                try
                {
                    command.Connection.Open();
                    command.ExecuteNonQuery();
                }
                finally
                {
                    // The connection is closed even when ExecuteNonQuery throws. The exception
                    // still reaches the caller.
                    command.Connection.Close();
                }
            }
        }
    }
}
