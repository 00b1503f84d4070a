/*
 * Saves, changes and removes deposit rows, and records deposits in a register, each call through
 * its own stored procedure on a fresh connection built from the constructor's connection string.
 * Add writes the id returned by the procedure back onto the passed Deposit and returns it, so
 * Update, Delete and RegisterAdd can key on that id. Update and Delete skip items whose id is not
 * positive. The two-argument-free RegisterAdd looks up the default branch and forwards to the
 * three-argument form.
 */
using System.Data;
using PaymentProcessing.Models.Deposits;
using System.Data.SqlClient;
using PaymentProcessing.Extensions;
using PaymentProcessing.Data.Branches;

namespace PaymentProcessing.Data.Deposits
{
    /// <summary>
    /// Deposit handler class.
    /// </summary>
    public class DepositHandler
    {
        /// <summary>
        /// This connection string serves every call, and each method opens and disposes its own
        /// connection with it.
        /// </summary>
        string _ConnectionString;

        /// <summary>
        /// Initializes the <see cref="DepositHandler"/> class.
        /// </summary>
        public DepositHandler(string connectionString)
        {
            _ConnectionString = connectionString;
        }


        /// <summary>
        /// Add Payment Deposit
        /// </summary>
        /// <param name="item">Payment deposit model object.</param>
        /// <returns>ID of new Deposit.</returns>
        public int Add(Deposit item)
        {
            using (SqlConnection conn = new SqlConnection(this._ConnectionString))
            {
                using (SqlCommand comm = new SqlCommand("dbo.Deposit_ADD", conn))
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    // Zero lifts the command time limit, here and in every later command of this
                    // class.
                    comm.CommandTimeout = 0;
                    comm.Parameters.AddWithValue("@description", item.Description);
                    comm.Parameters.AddWithValue("@bank_account_code", item.BankAccount);
                    comm.Parameters.AddWithValue("@deposit_date", item.DepositDate);
                    comm.Parameters.AddWithValue("@amount", item.Amount);
                    comm.Parameters.AddWithValue("@items", item.Items);
                    // The boolean goes through the ToYN extension and is sent in its string form,
                    // and Update sends the same form.
                    comm.Parameters.AddWithValue("@reconciled", item.Reconciled.ToYN().ToString());

                    // The id gets an explicit Int type because an output parameter has no value
                    // from which AddWithValue could infer one.
                    SqlParameter p = comm.Parameters.Add("@deposit_id", SqlDbType.Int);
                    p.Direction = ParameterDirection.Output;

                    conn.Open();
                    comm.ExecuteNonQuery();

                    // The unboxing cast needs the procedure to set @deposit_id to an int. The id
                    // is stored on the caller's object so it can later be updated, deleted or
                    // registered.
                    item.Id = (int)comm.Parameters["@deposit_id"].Value;
                }
            }
            return item.Id;
        }

        /// <summary>
        /// Update Payment Deposit
        /// </summary>
        /// <param name="item">Payment deposit model object.</param>
        public void Update(Deposit item)
        {
            // Items without a positive id are ignored without error, so an unsaved deposit causes
            // no database call.
            if (item.Id > 0)
            {
                using (SqlConnection conn = new SqlConnection(_ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("dbo.Deposit_UPD", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.CommandTimeout = 0;
                        comm.Parameters.AddWithValue("@deposit_id", item.Id);
                        comm.Parameters.AddWithValue("@description", item.Description);
                        comm.Parameters.AddWithValue("@bank_account_code", item.BankAccount);
                        comm.Parameters.AddWithValue("@deposit_date", item.DepositDate);
                        comm.Parameters.AddWithValue("@amount", item.Amount);
                        comm.Parameters.AddWithValue("@items", item.Items);
                        comm.Parameters.AddWithValue("@reconciled", item.Reconciled.ToYN().ToString());

                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the payment deposit.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Delete(Deposit item)
        {
            // This uses the same guard as Update, so nothing is deleted unless the item carries a
            // positive id.
            if (item.Id > 0)
            {
                using (SqlConnection conn = new SqlConnection(_ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("dbo.Deposit_DEL", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.CommandTimeout = 0;
                        comm.Parameters.AddWithValue("@deposit_id", item.Id);
                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }
        }

        public void GetDetails(Deposit item)
        {

        }

        /// <summary>
        /// Registers a payment Add.
        /// </summary>
        /// <param name="item">The item.</param>
        public void RegisterAdd(Deposit item)
        {
            // The lookup may yield null, and the branch code then falls back to the literal "N/A".
            // Either way the deposit is registered as a single deposit.
            var branch = BranchHandler.GetDefaultBranch(_ConnectionString);
            RegisterAdd(item, branch?.Code ?? "N/A", true);
        }

        /// <summary>
        /// Registers a payment Add.
        /// </summary>
        /// <param name="item">The item.</param>
        public void RegisterAdd(Deposit item, string branchCode, bool singleDeposit)
        {
            using (SqlConnection conn = new SqlConnection(_ConnectionString))
            {
                using (SqlCommand comm = new SqlCommand("dbo.Deposit_Register_Add", conn))
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandTimeout = 0;
                    // Item.Id is sent as it is, so the deposit should already have been added and
                    // carry its id.
                    comm.Parameters.AddWithValue("@deposit_id", item.Id);
                    comm.Parameters.AddWithValue("@description", item.Description);
                    comm.Parameters.AddWithValue("@deposit_date", item.DepositDate);
                    comm.Parameters.AddWithValue("@amount", item.Amount);
                    comm.Parameters.AddWithValue("@branch_code", branchCode);
                    // The flag goes through ToYN, like the reconciled flag in Add.
                    comm.Parameters.AddWithValue("@single_deposit", singleDeposit.ToYN().ToString());
                    conn.Open();
                    comm.ExecuteNonQuery();
                }
            }
        }

    } // end class
} // end namespace
