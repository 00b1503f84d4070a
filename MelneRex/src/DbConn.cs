/*
 * Holds one SQL Server connection and an optional transaction: Open creates and opens a new
 * connection, Commit or Rollback ends the transaction and then closes, and Close or Dispose clears
 * the transaction and closes.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MelneRex
{
    /// <summary>
    /// One SQL Server connection, optionally with one transaction, for the static <see cref="Db"/> helpers.
    /// Disposing closes the connection, which rolls back a transaction that was not committed.
    /// </summary>
    public class DbConn : IDisposable
    {
        public string ConnectionString { get; set; }
        public SqlConnection Connection { get; private set; }
        public SqlTransaction Transaction { get; private set; }

        /// <summary>
        /// A null connectionString keeps the stored one; a non-null one replaces it for this and
        /// later opens.
        /// </summary>
        public void Open(bool beginTransaction = false, string connectionString = null)
        {
            if (connectionString != null)
                ConnectionString = connectionString;
            Connection = new SqlConnection(ConnectionString);
            Connection.Open();
            if (beginTransaction)
                Transaction = Connection.BeginTransaction();
        }

        public bool IsOpen()
        {
            return Connection != null && Connection.State == ConnectionState.Open;
        }

        public bool InTransaction()
        {
            return Transaction != null;
        }

        public void Commit()
        {
            // Requires Open(beginTransaction: true) first; without a transaction, Transaction is
            // null and this throws.
            Transaction.Commit();
            Close();
        }

        public void Rollback()
        {
            Transaction.Rollback();
            Close();
        }

        public void Close()
        {
            // Clearing Transaction first makes InTransaction report false even when Connection is
            // null.
            Transaction = null;
            if (Connection != null)
                Connection.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
