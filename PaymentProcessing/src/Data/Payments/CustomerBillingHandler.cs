/*
 * Reads and writes customer billing and payment-token data in a SQL Server database, using
 * parameterised queries and one stored procedure. Each method opens its own connection and command
 * and disposes both before returning, so calls share nothing beyond the fields set at construction
 * and may run in any order. GetPrimaryBilling maps a customer's primary billing row to a
 * BillingAddress and turns its numeric country id into a two-letter code through GetCountryCode.
 * The token methods look up, list or store tokens keyed by customer number and provider scope.
 * GetUnlinkedCustomer finds a customer at a merchant's branch that has card or bank details but no
 * token for the given provider yet.
 */
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Processors;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models;

namespace PaymentProcessing.Data.Payments
{
    public class CustomerBillingHandler
    {
        private readonly string _connectionString;
        private readonly string _QualelixUser;

        /// <summary>
        /// The connection string is kept as given and is only used when a method opens a
        /// connection.
        /// </summary>
        public CustomerBillingHandler(string connectionString, string qualelixUser = null)
        {
            _connectionString = connectionString;
            _QualelixUser = qualelixUser;
        }

        /// <summary>
        /// Returns null when the customer number matches no row flagged Is_Primary = 'Y'.
        /// </summary>
        public IBillingAddress GetPrimaryBilling(string customerNumber)
        {
            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand(@"SELECT cb.First_Name, cb.Last_Name, cb.Business_Name, cb.E_Mail, cb.Phone_1, cb.Address_1, cb.Address_2,
Locality = cb.GE1_Description, Region = cb.GE2_Short, Postal_Code = cb.GE3_Description, cb.Country_Id
FROM dbo.AR_Customer_Bill cb
INNER JOIN dbo.AR_Customer cu ON cb.Customer_Id = cu.Customer_Id
WHERE (cu.Customer_Number = @Customer_Number) AND (cb.Is_Primary = 'Y')", conn))
            {
                cmd.CommandType = CommandType.Text;
                // A timeout of zero lets this query run without an ADO.NET time limit.
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@Customer_Number", customerNumber);
                conn.Open();

                // SingleRow lets the provider fetch just one row, so only the first primary
                // billing row is used if there are several.
                using(IDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if(reader.Read())
                    {
                        return new BillingAddress
                        {
                            CustomerNumber = customerNumber,
                            FirstName = reader.ReadString("First_Name"),
                            LastName = reader.ReadString("Last_Name"),
                            StreetLine1 = reader.ReadString("Address_1"),
                            StreetLine2 = reader.ReadString("Address_2"),
                            Locality = reader.ReadString("Locality"),
                            Region = reader.ReadString("Region"),
                            PostalCode = reader.ReadString("Postal_Code"),
                            Email = reader.ReadString("E_Mail"),
                            Phone = reader.ReadString("Phone_1"),
                            CompanyName = reader.ReadString("Business_Name"),
                            CountryCode = GetCountryCode(reader.Get<int>("Country_Id"))
                        };
                    }
                }
            }

            return null;
        }

        /// <exception cref="System.ArgumentNullException"></exception>
        internal string GetUnlinkedCustomer(string metchantId, string provider)
        {
            if(provider.IsNullOrEmpty())
                throw new ArgumentNullException("provider");

            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand(
                @"SELECT  cu.Customer_Number FROM dbo.AR_Customer cu
INNER JOIN dbo.AR_Customer_CC cc ON cu.Customer_Id = cc.Customer_Id
INNER JOIN dbo.AR_Branch br ON cu.Branch_Id = br.Branch_Id AND br.ACH_Direct_MerchantId = @Merchant_Id
LEFT OUTER JOIN dbo.AR_ACH_Customer a ON cu.Customer_Id = a.Customer_Id AND a.Provider_Scope = @Provider_Scope
WHERE a.Customer_Token IS NULL
UNION SELECT cu.Customer_Number FROM dbo.AR_Customer cu
INNER JOIN dbo.AR_Customer_Bank cb ON cu.Customer_Id = cb.Customer_Id
INNER JOIN dbo.AR_Branch br ON cu.Branch_Id = br.Branch_Id AND br.ACH_Direct_MerchantId = @Merchant_Id
LEFT OUTER JOIN dbo.AR_ACH_Customer a ON cu.Customer_Id = a.Customer_Id AND a.Provider_Scope = @Provider_Scope
WHERE a.Customer_Token IS NULL;", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Provider_Scope", provider);
                // A null merchant id is sent as an empty string, so it matches branches whose
                // ACH_Direct_MerchantId is an empty string.
                cmd.Parameters.AddWithValue("@Merchant_Id", metchantId ?? "");
                conn.Open();

                // ExecuteScalar returns the first column of the first row, or null when nothing
                // matches. With no ORDER BY, the query does not fix which customer comes first
                // when several match.
                return (string)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Gathers the ACH_Direct_Token of every card record and every bank record for the
        /// customer. It returns an empty list, not null, when there are none.
        /// </summary>
        internal IList<string> GetPaymentTokens(string customerNumber, string provider)
        {
            if(customerNumber.IsNullOrEmpty())
                throw new ArgumentNullException("customerNumber");

            if(provider.IsNullOrEmpty())
                throw new ArgumentNullException("provider");

            var list = new List<string>();
            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand(
                @"SELECT cc.ACH_Direct_Token
FROM dbo.AR_Customer cu INNER JOIN dbo.AR_Customer_CC cc ON cu.Customer_Id = cc.Customer_Id
WHERE cu.Customer_Number = @Customer_Number
UNION ALL SELECT cb.ACH_Direct_Token
FROM dbo.AR_Customer cu INNER JOIN dbo.AR_Customer_Bank cb ON cu.Customer_Id = cb.Customer_Id
WHERE cu.Customer_Number = @Customer_Number", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@customer_number", customerNumber);
                conn.Open();

                using(IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        list.Add(reader.GetString(0));
                }
            }

            return list;
        }

        /// <exception cref="System.ArgumentNullException"></exception>
        public string GetCustomerToken(string customerNumber, string provider)
        {
            if(customerNumber.IsNullOrEmpty())
                throw new ArgumentNullException("customerNumber");

            if(provider.IsNullOrEmpty())
                throw new ArgumentNullException("provider");

            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand(
                @"SELECT ct.Customer_Token
FROM [dbo].[AR_ACH_Customer] ct
INNER JOIN [dbo].[AR_Customer] cu ON ct.Customer_Id = cu.Customer_Id
WHERE cu.Customer_Number = @Customer_Number AND ct.Provider_Scope = @Provider_Scope", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@customer_number", customerNumber);
                cmd.Parameters.AddWithValue("@Provider_Scope", provider);
                conn.Open();

                return (string)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// A null or empty token returns at once without touching the database. How the row is
        /// inserted or updated is left to the Customer_Token_SET procedure.
        /// </summary>
        public void SetCustomerToken(string customerNumber, string provider, string token)
        {
            if(token.IsNullOrEmpty())
                return;

            using(SqlConnection conn = new SqlConnection(_connectionString))
            using(SqlCommand cmd = new SqlCommand("[dbo].[Customer_Token_SET]", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Customer_Number", customerNumber);
                cmd.Parameters.AddWithValue("@Provider_Scope", provider);
                cmd.Parameters.AddWithValue("@Customer_Token", token);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns a two-letter country code based on a Qualelix Country Id. May return null.
        /// </summary>
        public static string GetCountryCode(int countryId)
        {
            switch(countryId)
            {
                case 2: return "us";    // United States
                case 3: return "ca";    // Canada
                case 4: return "ca";    // Canada
                case 5: return "nz";    // New Zealand
                case 6: return "au";    // Australia
                case 7: return "gb";    // United Kingdom
                case 8: return "cn";    // China
                case 9: return "hk";    // Hong Kong
                case 10: return "be";   // Belgium
                case 11: return "fr";   // France
                case 12: return "mx";   // Mexico
                case 13: return "it";   // Italy
                case 14: return "es";   // Spain
                case 15: return "jp";   // Japan
                case 16: return "gb";   // United Kingdom
                case 17: return "kr";   // South Korea
                case 18: return "br";   // Brazil
                case 19: return "jm";   // Jamaica
                case 20: return "ie";   // Ireland
                default: break;
            }

            return null;
        }
    }
}
