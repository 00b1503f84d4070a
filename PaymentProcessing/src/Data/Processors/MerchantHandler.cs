/*
 * Loads and saves merchant rows of AR_ACH_Direct over ADO.NET and turns a loaded merchant into a
 * payment processor. Both lookups build one SELECT from the shared column list and FROM clause,
 * append their own joins and a WHERE on @Key, and hand it to _Fetch, which maps the first row to a
 * MerchantInfo and puts defaults in place of nulls. Update writes back only part of those fields
 * and finds the row by Id, so the MerchantInfo passed in needs the Id a fetch gave it.
 * CreateProcessor is static and needs no database; it picks the processor class from the
 * merchant's provider type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PaymentProcessing.Extensions;
using PaymentProcessing.Forte;
using PaymentProcessing.IntegraPay;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Data.Processors
{
    /// <summary>
    /// Reads and saves the merchant (processor account) rows of the company database, table
    /// AR_ACH_Direct, and builds the processor a merchant uses. A customer's merchant is the one
    /// its branch names (AR_Branch.ACH_Direct_MerchantId).
    /// </summary>
    public class MerchantHandler
    {
        /// <summary>
        /// Column list without FROM. FetchMerchantInfoForCustomer appends ", b.Branch_Code" between
        /// it and FromMerchant, so it must not end in a comma. The two payment method codes are
        /// aliased to the names _Fetch reads them by.
        /// </summary>
        private const string SelectMerchant = @"SELECT a.ACH_Direct_Id, a.Merchant_Id, a.Merchant_Name, a.Provider_Name, a.Login, a.Secure_Key,
a.Organization_Id, a.Options, a.Transmit_Id, a.Password, a.PCI_Compliant, a.PCI_APILoginId, a.PCI_SecureKey, a.AVS_Password,
a.Batch_Description, a.CC_Invoice_Msg, a.ACH_Invoice_Msg, a.Test_Service, a.Card_Update_Service, a.Send_Branch, a.Update_Service_Last_Run,
CC_Payment_Method = cm.Payment_Method_Code, EFT_Payment_Method = em.Payment_Method_Code";

        /// <summary>
        /// The outer joins keep a merchant that has no card or EFT payment method set. The codes
        /// then come back null, and _Fetch turns them into "".
        /// </summary>
        private const string FromMerchant = @"
FROM dbo.AR_ACH_Direct a
LEFT OUTER JOIN dbo.AR_Payment_Method cm ON a.CC_Payment_Method_Id = cm.Payment_Method_Id
LEFT OUTER JOIN dbo.AR_Payment_Method em ON a.Payment_Method_Id = em.Payment_Method_Id";

        private readonly string _connectionString;

        public MerchantHandler(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The merchant of the customer's branch, with the branch code as Branch; null when the
        /// customer or its merchant is not found.
        /// </summary>
        public MerchantInfo FetchMerchantInfoForCustomer(string customerNumber)
        {
            // Goes from customer to branch to merchant, matching the branch's
            // ACH_Direct_MerchantId to Merchant_Id rather than to ACH_Direct_Id. A null customer
            // number is sent as "" because SqlCommand fails on a parameter whose value is null.
            return _Fetch(SelectMerchant + ", b.Branch_Code" + FromMerchant + @"
INNER JOIN dbo.AR_Branch b ON b.ACH_Direct_MerchantId = a.Merchant_Id
INNER JOIN dbo.AR_Customer cu ON cu.Branch_Id = b.Branch_Id
WHERE cu.Customer_Number = @Key", customerNumber ?? "", true);
        }

        /// <summary>
        /// The merchant with this merchant id; null when there is none.
        /// </summary>
        public MerchantInfo Fetch(string merchantId)
        {
            // Null merchant id is sent as "" for the same reason. If several rows share the id,
            // _Fetch keeps only the first.
            return _Fetch(SelectMerchant + FromMerchant + @"
WHERE a.Merchant_Id = @Key", merchantId ?? "", false);
        }

        /// <summary>
        /// Saves the merchant's processor settings and the card update service's last run.
        /// </summary>
        public void Update(MerchantInfo info)
        {
            // Only the names, credentials, options, flags and last run are saved. Transmit_Id, the
            // passwords, PCI keys, payment methods, messages and batch description are not
            // written, so changes to them on MerchantInfo are dropped. If no row has the Id,
            // nothing is updated and no error is raised.
            using (var cn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(@"UPDATE dbo.AR_ACH_Direct SET Merchant_Name = @Merchant_Name, Provider_Name = @Provider_Name,
Login = @Login, Secure_Key = @Secure_Key, Organization_Id = @Organization_Id, Options = @Options, Test_Service = @Test_Service,
Card_Update_Service = @Card_Update_Service, Send_Branch = @Send_Branch, Update_Service_Last_Run = @Update_Service_Last_Run
WHERE ACH_Direct_Id = @ACH_Direct_Id", cn))
            {
                cmd.CommandType = CommandType.Text;
                // A timeout of 0 means no limit, so the call waits as long as the database takes.
                cmd.CommandTimeout = 0;
                // Null strings are saved as "", except Options, which is saved as NULL; _Fetch
                // reads Options without a default and so returns that null as it was.
                cmd.Parameters.AddWithValue("@Merchant_Name", info.MerchantName ?? "");
                cmd.Parameters.AddWithValue("@Provider_Name", info.ProviderName ?? "");
                cmd.Parameters.AddWithValue("@Login", info.Login ?? "");
                cmd.Parameters.AddWithValue("@Secure_Key", info.SecureKey ?? "");
                cmd.Parameters.AddWithValue("@Organization_Id", info.OrganizationId ?? "");
                cmd.Parameters.AddWithValue("@Options", (object)info.Options ?? DBNull.Value);
                // Flags are stored as "Y"/"N", the form GetYN reads back.
                cmd.Parameters.AddWithValue("@Test_Service", info.TestService ? "Y" : "N");
                cmd.Parameters.AddWithValue("@Card_Update_Service", info.CardUpdateService ? "Y" : "N");
                cmd.Parameters.AddWithValue("@Send_Branch", info.SendBranch ? "Y" : "N");
                // A merchant whose last run was null was fetched with OAZeroDate, and that date is
                // written back here instead of NULL.
                cmd.Parameters.AddWithValue("@Update_Service_Last_Run", info.UpdateServiceLastRun);
                cmd.Parameters.AddWithValue("@ACH_Direct_Id", info.Id);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The processor for the merchant, without a service log.
        /// </summary>
        public static PaymentProcessor CreateProcessor(MerchantInfo info)
        {
            return CreateProcessor(info, null);
        }

        /// <summary>
        /// The Forte or IntegraPay processor that the merchant's provider names, set up with the
        /// merchant's account and its test server choice; the connection string is the company
        /// database that takes the processor's service log. Null for no merchant or another
        /// provider.
        /// </summary>
        public static PaymentProcessor CreateProcessor(MerchantInfo info, string connectionString)
        {
            // Callers get null both for a missing merchant and for an unknown provider, so a null
            // result does not tell the two apart.
            if (info == null) return null;

            PaymentProcessor processor;
            switch (info.GetProcessorType())
            {
                case ProcessorType.Forte:
                    // Only the Forte processor receives the connection string for its service log;
                    // the IntegraPay processor is built without it.
                    processor = new ForteProcessor(connectionString);
                    break;
                case ProcessorType.IntegraPay:
                    processor = new IntegraPayProcessor();
                    break;
                default:
                    return null;
            }

            // The merchant and the test server choice are set after construction, so both
            // constructors run without the merchant.
            processor.ProcessorInfo = info;
            processor.UseTestServer = info.TestService;
            return processor;
        }

        private MerchantInfo _Fetch(string sql, string key, bool withBranch)
        {
            using (var cn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@Key", key);
                cn.Open();

                // SingleRow reads the first row only. Neither query has an ORDER BY, so when rows
                // repeat, which row comes first is not fixed.
                using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read()) return null;

                    // Only the first character is kept: "Yes" gives 'Y', and a null or empty value
                    // gives 'N'.
                    var pciCompliant = reader.ReadString("PCI_Compliant", "N");
                    // Every string except Options and Branch_Code gets "" for null. A null
                    // Update_Service_Last_Run becomes OAZeroDate, so UpdateServiceLastRun is never
                    // null.
                    var info = new MerchantInfo
                    {
                        Id = reader.Get<int>("ACH_Direct_Id"),
                        MerchantId = reader.ReadString("Merchant_Id", ""),
                        MerchantName = reader.ReadString("Merchant_Name", ""),
                        ProviderName = reader.ReadString("Provider_Name", ""),
                        Login = reader.ReadString("Login", ""),
                        SecureKey = reader.ReadString("Secure_Key", ""),
                        OrganizationId = reader.ReadString("Organization_Id", ""),
                        Options = reader.ReadString("Options"),
                        TransmitterId = reader.ReadString("Transmit_Id", ""),
                        LegacyPassword = reader.ReadString("Password", ""),
                        PCICompliant = pciCompliant.Length > 0 ? pciCompliant[0] : 'N',
                        PCIAPILoginId = reader.ReadString("PCI_APILoginId", ""),
                        PCISecureKey = reader.ReadString("PCI_SecureKey", ""),
                        AVSPassword = reader.ReadString("AVS_Password", ""),
                        BatchDescription = reader.ReadString("Batch_Description", ""),
                        CCPosting = new ProcessorPostingInfo
                        {
                            PaymentMethod = reader.ReadString("CC_Payment_Method", ""),
                            InvoiceDescription = reader.ReadString("CC_Invoice_Msg", "")
                        },
                        ACHPosting = new ProcessorPostingInfo
                        {
                            PaymentMethod = reader.ReadString("EFT_Payment_Method", ""),
                            InvoiceDescription = reader.ReadString("ACH_Invoice_Msg", "")
                        },
                        TestService = reader.GetYN("Test_Service"),
                        CardUpdateService = reader.GetYN("Card_Update_Service"),
                        SendBranch = reader.GetYN("Send_Branch"),
                        UpdateServiceLastRun = reader.ReadDate("Update_Service_Last_Run") ?? BaseExtensions.OAZeroDate
                    };
                    // Branch is filled only on the customer path; a lookup by merchant id leaves
                    // it at its default.
                    if (withBranch)
                        info.Branch = reader.ReadString("Branch_Code");
                    return info;
                }
            }
        }
    }
}
