/*
 * Base SQL Server connection factory that keeps every connection setting in one
 * SqlConnectionStringBuilder. The server, database and application properties edit that builder
 * directly, so changes show in ConnectionString and in every connection created afterwards.
 * CreateConnection, CreateCommand and CreateDataParameter return new SqlClient objects.
 * CreateQuery picks the query wrapper by command type.
 */
using System.Data;
using System.Data.SqlClient;

namespace MelneRex.Data
{
    public class DbConnectionFactory : IDbConnectionFactory
    {
        private readonly SqlConnectionStringBuilder _Builder;
        
        public string ConnectionStringServer { get { return _Builder.DataSource; } set { _Builder.DataSource = value; } }

        public string ConnectionStringDatabase { get { return _Builder.InitialCatalog; } set { _Builder.InitialCatalog = value; } }

        /// <summary>
        /// Assigning parses the new string and replaces all builder keys; the setter is protected,
        /// so outside code goes through FromConnectionString.
        /// </summary>
        public string ConnectionString { get { return _Builder.ConnectionString; } protected set { _Builder.ConnectionString = value; } }

        public string ConnectionStringApplication { get { return _Builder.ApplicationName; } set { _Builder.ApplicationName = value; } }

        public DbConnectionFactory() : this(new SqlConnectionStringBuilder())
        {
        }

        /// <summary>
        /// A malformed string throws from the SqlConnectionStringBuilder constructor.
        /// </summary>
        protected DbConnectionFactory(string connectionString)
            : this(new SqlConnectionStringBuilder(connectionString))
        {
        }

        protected DbConnectionFactory(SqlConnectionStringBuilder builder)
        {
            _Builder = builder;
        }

        public static DbConnectionFactory FromConnectionString(string connectionString)
        {
            return new DbConnectionFactory{ConnectionString = connectionString};
        }

        public IDbConnection CreateConnection()
        {
            // Returns a new, unopened connection on each call; the caller opens and disposes it.
            return new SqlConnection(ConnectionString);
        }

        public IDbCommand CreateCommand()
        {
            return new SqlCommand();
        }

        public IDataParameter CreateDataParameter()
        {
            return new SqlParameter();
        }

        public IQuery CreateQuery(string commandText, CommandType commandType = CommandType.Text, int? commandTimeout = null)
        {
            // Only StoredProcedure gets its own wrapper; Text and every other command type go to
            // Query with the type passed along.
            return commandType == CommandType.StoredProcedure
                ? new StoredProcedure(this, commandText, commandTimeout)
                : new Query(this, commandText, commandType, commandTimeout);
        }
    }
}
