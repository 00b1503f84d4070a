/*
 * Writes one collection event through the dbo.Collection_Event_ADD stored procedure and returns
 * the new event id from its output parameter. Add either runs on a caller's connection and
 * transaction, leaving them open, or builds its own connection from the constructor's string and
 * opens and closes it around the call.
 */
using System;
using System.Data;
using PaymentProcessing.Models.Collections;
using System.Data.SqlClient;

namespace PaymentProcessing.Data.Collections
{
    /// <summary>
    /// Collections handler methods.
    /// </summary>
    public class CollectionsHandler
    {
        /// <summary>
        /// This is read only when Add gets no connection, and it stays null after the parameterless
        /// constructor, so that instance needs a connection passed in.
        /// </summary>
        string _ConnectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionsHandler"/> class.
        /// </summary>
        public CollectionsHandler() { }

        /// <summary>
        /// Initializes the <see cref="CollectionsHandler"/> class.
        /// </summary>
        public CollectionsHandler(string connectionString)
        {
            _ConnectionString = connectionString;
        }

        /// <summary>
        /// Add Collection Event
        /// </summary>
        /// <param name="item">Collection event model object.</param>
        /// <param name="conn"></param>
        /// <param name="transaction"></param>
        /// <returns>ID of new collection event.</returns>
        public int Add(CollectionEvent item, SqlConnection conn = null, SqlTransaction transaction = null)
        {
            var connection = conn ?? new SqlConnection(_ConnectionString);

            using (SqlCommand comm = new SqlCommand("dbo.Collection_Event_ADD", connection))
            {
                // A command on a connection with a pending local transaction must be enlisted in
                // it, or ADO.NET refuses to run it.
                if (transaction != null)
                    comm.Transaction = transaction;

                comm.CommandType = CommandType.StoredProcedure;
                // Zero removes the command time limit, so the call waits until the procedure ends.
                comm.CommandTimeout = 0;
                comm.Parameters.AddWithValue("@customer_number", item.CustomerNumber);
                comm.Parameters.AddWithValue("@collection_status_code", item.CollectionStatusCode);
                comm.Parameters.AddWithValue("@collection_activity_code", item.CollectionActivityCode);
                comm.Parameters.AddWithValue("@collection_activity_id", item.CollectionActivityId);
                comm.Parameters.AddWithValue("@posting_date", item.PostingDate);
                comm.Parameters.AddWithValue("@usercode", item.UserCode);
                comm.Parameters.AddWithValue("@description", item.Description);
                comm.Parameters.AddWithValue("@balance", item.Balance);
                comm.Parameters.AddWithValue("@payment", item.Payment);

                SqlParameter p = new SqlParameter("@collection_event_id", SqlDbType.Int);
                p.Direction = ParameterDirection.Output;
                comm.Parameters.Add(p);

                // The connection is opened and closed here only when this method created it; a
                // caller's connection is expected to be open and is left as it was.
                if (conn == null)
                    connection.Open();
                comm.ExecuteNonQuery();
                if (conn == null)
                    connection.Close();

                // A DBNull output becomes an empty string here, so a procedure that sets no id
                // makes Add return 0 rather than throw.
                if (p.Value != null && !String.IsNullOrEmpty(p.Value.ToString()))
                    return Convert.ToInt32(p.Value);
            }

            return 0;
        }

    }

}
