using System.Data.SqlClient;

namespace PaymentProcessing.Data.Customers
{
    /// <summary>
    /// Edit Log Methods
    /// </summary>
    internal class EditLog
    {
        /// <summary>
        /// Gets or Sets the Default Qualelix Edit Log User.
        /// </summary>
        public static string DefaultUser { get; set; } = "QualelixEFT";

        /// <summary>
        /// Qualelix AddEditLog Method
        /// </summary>
        /// <param name="userCode">Operator, default is "QualelixEFT".</param>
        /// <param name="tableName">Table name of modified record.</param>
        /// <param name="editType">INSERT, DELETE, or UPDATE.</param>
        /// <param name="keyField">Primary key field name.</param>
        /// <param name="keyData">Primary key value of modified record.</param>
        /// <param name="description">Description of action.</param>
        /// <param name="userComments">Additional Notes, such as user name.</param>
        /// <param name="editColumn">Edited Column Name, Blank for ADD or DELETE.</param>
        /// <param name="oldColumnData">Old Data, blank for ADD or DELETE.</param>
        /// <param name="newColumnData">New Data, blank for ADD or DELETE.</param>
        internal static void Add(string connectionString, string userCode, string tableName, EditType editType, string keyField, string keyData, string description, string userComments,
            string editColumn = null, string oldColumnData = null, string newColumnData = null)
        {
            // Always opens and disposes its own connection and never uses one supplied by a
            // caller.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand comm = new SqlCommand("dbo.Edit_Log_Add", conn))
                {
                    comm.CommandType = System.Data.CommandType.StoredProcedure;
                    comm.CommandTimeout = 0;
                    // A null userCode falls back to DefaultUser. That property is static and
                    // shared by every caller.
                    comm.Parameters.AddWithValue("@usercode", (userCode ?? DefaultUser));
                    comm.Parameters.AddWithValue("@tablename", tableName);
                    // The enum value is cast to char, so each EditType member must hold a
                    // character code; a member whose value is 'U' is sent as "U".
                    comm.Parameters.AddWithValue("@edit_type_aud", ((char)editType).ToString());
                    comm.Parameters.AddWithValue("@keyfield", keyField);
                    comm.Parameters.AddWithValue("@keydata", keyData);
                    // Optional text is sent as an empty string and never as DB NULL. userComments
                    // goes to @systemcomm and description goes to @comments.
                    comm.Parameters.AddWithValue("@systemcomm", (userComments ?? string.Empty));
                    comm.Parameters.AddWithValue("@comments", (description ?? string.Empty));
                    comm.Parameters.AddWithValue("@edit_column", (editColumn ?? string.Empty));
                    comm.Parameters.AddWithValue("@old_data", (oldColumnData ?? string.Empty));
                    comm.Parameters.AddWithValue("@new_data", (newColumnData ?? string.Empty));
                    conn.Open();
                    comm.ExecuteNonQuery();
                }
            }
        }

    }

}
