/*
 * Looks up branches in two ways. List queries go through the injected factory's stored procedures,
 * while single-branch lookups open their own SqlConnection with inline SQL on the factory's
 * connection string. The instance methods GetCustomerBranch and GetDefaultBranch only forward that
 * connection string to internal static overloads, which other code in the assembly can call
 * directly. The list methods report errors and return null; the single-row lookups let exceptions
 * propagate and return null only when no row matches.
 */
namespace PaymentProcessing.Data.Branches
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using MelneRex.DalroNia;
    using Extensions;
    using Models;
    using PaymentProcessing.Processors.Exceptions;

    public class BranchHandler
    {
        private readonly IQualelixConnectionFactory _db;

        /// <summary>
        /// Only stores the factory, with no validation, so a null db fails on the first query
        /// instead.
        /// </summary>
        public BranchHandler(IQualelixConnectionFactory db)
        {
            try
            {
                _db = db;
            }
            catch (Exception e)
            {
                QualelixEftExceptions.TryEmailError(e);
            }
        }

        /// <summary>
        /// Always puts a synthetic "&lt;ANY&gt;" item with Id 0 at index 0, even when no rows come
        /// back. For example, two branch rows give a three-item list headed by "&lt;ANY&gt;". A
        /// caught error returns null.
        /// </summary>
        public IList<LookupItem> GetBranches(bool includeInactive = false)
        {
            try
            {
                using (var q = _db.CreateQuery("SEFT_Branch_List", CommandType.StoredProcedure))
                {
                    q.AddParameter("IncludeInactive", includeInactive.AsNorY(), DbType.String);
                    using (var reader = q.ExecuteReader())
                    {
                        var branches = new List<LookupItem>();
                        while (reader.Read())
                        {
                            var item = new LookupItem
                            {
                                Id = reader.ReadInt("BranchId") ?? 1,
                                Code = reader.ReadString("BranchCode"),
                                Description = reader.ReadString("BranchDescription"),
                            };
                            branches.Add(item);
                        }
                        // Inserted after the loop so it stays first regardless of the order the
                        // procedure returns rows in.
                        branches.Insert(0, new LookupItem { Id = 0, Code = "<ANY>", Description = "<ANY>", Inactive = false });
                        return branches;
                    }
                }
            }
            catch (Exception e)
            {
                QualelixEftExceptions.TryEmailError(e);
            }
            return null;
        }

        /// <summary>
        /// Uses the same row mapping as GetBranches but filters by merchant ID on the server and
        /// adds no "&lt;ANY&gt;" item. Zero matches give an empty list and a failure gives null.
        /// </summary>
        public IList<LookupItem> GetBranchInfoByMerchantId(string merchantId)
        {
            try
            {
                using (var q = _db.CreateQuery("SEFT_GetBranchInfoByMerchantID", CommandType.StoredProcedure))
                {
                    q.AddParameter("@merchantID", merchantId, DbType.String);
                    using (var reader = q.ExecuteReader())
                    {
                        var branches = new List<LookupItem>();
                        while (reader.Read())
                        {
                            var item = new LookupItem
                            {
                                Id = reader.ReadInt("BranchId") ?? 1,
                                Code = reader.ReadString("BranchCode"),
                                Description = reader.ReadString("BranchDescription"),
                            };
                            branches.Add(item);
                        }
                        return branches;
                    }
                }
            }
            catch (Exception e)
            {
                QualelixEftExceptions.TryEmailError(e);
            }
            return null;
        }

        public LookupItem GetCustomerBranch(string customerNumber)
        {
            // Forwards the factory's connection string so the static overload does the work.
            return GetCustomerBranch(_db.ConnectionString, customerNumber);
        }

        public LookupItem GetDefaultBranch()
        {
            return GetDefaultBranch(_db.ConnectionString);
        }

        /// <summary>
        /// Returns the branch linked to setup-defaults row 1, or null when that row or its branch
        /// is absent. GetString throws if the code or description column is null.
        /// </summary>
        internal static LookupItem GetDefaultBranch(string connectionString)
        {
            using (var target = new SqlConnection(connectionString))
            {
                using (var command = new SqlCommand(@"SELECT br.Branch_Id, br.Branch_Code, br.[Description]
FROM dbo.AR_Branch br INNER JOIN dbo.AR_Setup_Defaults sd ON sd.Branch_Id = br.Branch_Id
WHERE sd.Setup_Defaults_Id = 1;", target))
                {
                    command.CommandType = CommandType.Text;
                    // A timeout of 0 lets the command wait without limit.
                    command.CommandTimeout = 0;
                    target.Open();
                    using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return new LookupItem(reader.GetInt32(0), reader.GetString(1), reader.GetString(2));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A null, empty or whitespace customer number returns null without touching the database.
        /// Otherwise the number is sent as a parameter, and the first matching branch is returned,
        /// or null when none is found.
        /// </summary>
        internal static LookupItem GetCustomerBranch(string connectionString, string customerNumber)
        {
            if (!string.IsNullOrWhiteSpace(customerNumber))
            {
                using (var target = new SqlConnection(connectionString))
                {
                    using (var command = new SqlCommand(@"SELECT br.Branch_Id, br.Branch_Code, br.[Description]
FROM dbo.AR_Branch br INNER JOIN dbo.AR_Customer cu ON cu.Branch_Id = br.Branch_Id
WHERE cu.Customer_Number = @Customer_Number", target))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandTimeout = 0;
                        // AddWithValue infers the SQL type from the .NET string value.
                        command.Parameters.AddWithValue("@Customer_Number", customerNumber);

                        target.Open();
                        using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (reader.Read())
                            {
                                return new LookupItem(reader.GetInt32(0), reader.GetString(1), reader.GetString(2));
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
