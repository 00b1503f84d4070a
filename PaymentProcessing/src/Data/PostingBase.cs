using System;
using System.Data;
using System.Data.SqlClient;
using PaymentProcessing.Processors.Logging;

namespace PaymentProcessing.Data {
    /// <summary>
    /// A posting runs on one lazily opened connection with at most one open transaction. Both are
    /// released by Dispose.
    /// </summary>
    public abstract class PostingBase : IDisposable {
		protected DebugLogger _logger;
        public DateTime PostingDate { get; set; }

        /// <summary>
        /// Gets or sets the user code.
        /// </summary>
        /// <value>
        /// The user code.
        /// </value>
        public string UserCode { get; set; }

        /// <summary>
        /// Gets the type of the register.
        /// </summary>
        /// <value>
        /// The type of the register.
        /// </value>
        public string RegisterType { get; protected set; }

        /// <summary>
        /// Gets the reference.
        /// </summary>
        /// <value>
        /// The reference.
        /// </value>
        public string Reference { get; protected set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; protected set; }

        /// <summary>
        /// Gets the posting identifier.
        /// </summary>
        /// <value>
        /// The posting identifier.
        /// </value>
        public int PostingId { get; private set; }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public string ErrorCode { get; protected set; }

        /// <summary>
        /// Gets the error description.
        /// </summary>
        /// <value>
        /// The error description.
        /// </value>
        public string ErrorDescription { get; protected set; }

        private SqlConnection _connection;
        private SqlTransaction _sqlTransaction;

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets the transaction.
        /// </summary>
        /// <value>
        /// The transaction.
        /// </value>
        public SqlTransaction Transaction
        {
            get { return _sqlTransaction; }
        }

        /// <summary>
        /// Gets the database connection.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        protected SqlConnection Connection
        {
            get
            {
                // The first access opens the connection. It stays open and is reused until
                // Dispose.
                if (_connection != null) return _connection;

                _connection = new SqlConnection(ConnectionString);
                _connection.Open();

                return _connection;
            }
        }

        /// <summary>
        /// Begins the transaction.
        /// </summary>
        protected void BeginTransaction()
        {
            // Transactions do not nest. A second call while one is open does nothing.
            if (_sqlTransaction != null) return;

            SqlConnection c = Connection;
            if (c == null)
            {
				if (_logger != null) _logger.Write("PostingBase: The database connection was null on BeginTransaction.", false);
                return;
            }
            if (c.State == ConnectionState.Closed)
                c.Open();
            _sqlTransaction = Connection.BeginTransaction();
        }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        protected void CommitTransaction()
        {
            try
            {
                // Failures are logged and rethrown. If Commit throws, _sqlTransaction keeps its value, so
                // a later BeginTransaction will not start a new one.
                _sqlTransaction.Commit();
                _sqlTransaction.Dispose();
                _sqlTransaction = null;
            }
            catch (Exception e)
            {
				if (_logger != null) _logger.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Rollbacks the transaction.
        /// </summary>
        protected void RollbackTransaction()
        {
            try
            {
                // Failures are only logged. With no open transaction, the failure is likewise
                // logged and nothing is thrown.
                _sqlTransaction.Rollback();
                _sqlTransaction.Dispose();
                _sqlTransaction = null;
            }
            catch (Exception e)
            {
				if (_logger != null) _logger.Write(e);
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <returns>if the method successfully created a posting record were it returns <c>true</c>.</returns>
        protected bool Start()
        {
            // Runs inside the current transaction when one is open. A timeout of 0 means the call
            // never times out.
            using (SqlCommand cmd = new SqlCommand("dbo.Posting_Start", Connection, Transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@description", Description);
                cmd.Parameters.AddWithValue("@usercode", UserCode);
                cmd.Parameters.AddWithValue("@reference", Reference);
                cmd.Parameters.AddWithValue("@reg_type", RegisterType);
                cmd.Parameters.Add("@posting_id", SqlDbType.Int);
                cmd.Parameters["@posting_id"].Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // The procedure must set @posting_id to an int for this cast. The method reports
                // true whenever no exception is thrown.
                PostingId = (int)(cmd.Parameters["@posting_id"].Value ?? 0);
            }
            return true;
        }

        protected bool LockTest() {
            // This command is not given Transaction, so call it before BeginTransaction. With a
            // local transaction pending, SqlClient refuses the command and the general catch
            // records code "17".
            var cmd = new SqlCommand("SELECT Posting_Lock_Id FROM dbo.GL_Posting_Lock (UPDLOCK) WHERE Posting_Lock_Id = 1", Connection);
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 300;

            try {
                // ExecuteScalar returns null when the lock row is missing, so the cast fails and
                // the result is false. The update lock lasts only as long as the statement's own
                // transaction.
                int result = (int)cmd.ExecuteScalar();
                return true;
            } catch (SqlException sex) {
                ErrorDescription = sex.Message;
                ErrorCode = sex.Number.ToString();
            } catch(Exception ex) {
                ErrorCode = "17"; // Constant for unknown.
                ErrorDescription = ex.Message;
            } finally {
                cmd.Dispose();
            }

            return false;
        }
        /// <summary>
        /// Finishes this instance and registers that the posting is complete.
        /// </summary>
        protected void Finish()
        {
            using (SqlCommand cmd = new SqlCommand("dbo.Posting_End", Connection, Transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@Posting_Id", PostingId);
                cmd.ExecuteNonQuery();
            }

            // Clearing the id means a PostError after Finish reports posting 0.
            PostingId = 0;
        }

        /// <summary>
        /// Posts the error.
        /// </summary>
        /// <param name="code">The error code.</param>
        /// <param name="description">The description.</param>
        protected void PostError(String code, String description)
        {
            ErrorCode = code;
            ErrorDescription = description;
            PostError();
        }

        /// <summary>
        /// Posts the error.
        /// </summary>
        protected void PostError()
        {
            // This command is not enlisted in Transaction. It must therefore run when no
            // transaction is open, which also means a rollback does not remove the logged error.
            using (SqlCommand cmd = new SqlCommand("dbo.Posting_Error", Connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@posting_id", PostingId);
                cmd.Parameters.AddWithValue("@errorcode", ErrorCode);
                cmd.Parameters.AddWithValue("@description", ErrorDescription);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Registers the post confirm.
        /// </summary>
        /// <param name="registerNumber">The register number.</param>
        protected void RegisterPostConfirm(int registerNumber)
        {
            // Runs inside the current transaction, so the balance check sees that transaction's
            // uncommitted postings.
            using (SqlCommand cmd = new SqlCommand("dbo.Register_Balance_Check", Connection, Transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@register_number", registerNumber);
                cmd.Parameters.Add("@errorcode", SqlDbType.Int);
                cmd.Parameters["@errorcode"].Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@errordescription", SqlDbType.NVarChar, 255);
                cmd.Parameters["@errordescription"].Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                object code = cmd.Parameters["@errorcode"].Value;
                if (code != null && code != DBNull.Value && (int)code != 0)
                {
                    ErrorCode = code.ToString();
                    ErrorDescription = cmd.Parameters["@errordescription"].Value as string;
                    throw new InvalidOperationException(ErrorDescription);
                }
            }
        }

        #region IDisposable Members

        private bool _disposed = false;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; 
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                // Get rid of managed resources	
                if (_sqlTransaction != null) {
                    // Disposing an uncommitted SqlTransaction rolls it back, so an unfinished
                    // posting is undone here.
                    _sqlTransaction.Dispose();
                    _sqlTransaction = null;
                }

                if (_connection != null) {
                    _connection.Close();
                    _connection = null;
                }

                _disposed = true;
            }
        }

        #endregion
    }
}
