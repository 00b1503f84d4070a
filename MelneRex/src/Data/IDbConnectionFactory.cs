using System.Data;

namespace MelneRex.Data
{
    /// <summary>This simple interface outlines the design idioms
    /// associated with creating a database (AKA Platform Specific)
    /// ConnectionFactory.</summary>
    public interface IDbConnectionFactory
    {
        /// <summary>The name of the database server and/or instance for use in the connection.</summary>
        string ConnectionStringServer { get; set; }
        /// <summary>The name of the database for use in the connection.</summary>
        string ConnectionStringDatabase { get; set; }
        /// <summary>The connection string for the current settings of the connection factory.</summary>
        string ConnectionString { get; }
        /// <summary>The base name of the application to be used for naming the connection source.</summary>
        string ConnectionStringApplication { get; set; }

        /// <summary>Constructs and returns a new IDbConnection associated with the connection string currently held/created
        /// by the ConnectionFactory.</summary>
        IDbConnection CreateConnection();

        /// <summary>Constructs and returns a new IDbCommand associated with the connection string currently held/created by
        /// the ConnectionFactory.</summary>
        IDbCommand CreateCommand();

        /// <summary>Returns a new IDataParameter associated with the connection string currently held/created  by the connection factory.</summary>
        IDataParameter CreateDataParameter();

        /// <summary>Returns a new IQuery object from the current connection string, the command text, the command type and command timeout.</summary>
        IQuery CreateQuery(string commandText, CommandType commandType = CommandType.Text, int? commandTimeout = null);
    }
}
