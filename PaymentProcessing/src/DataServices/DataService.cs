/*
 * Base for data services: whichever constructor runs, it leaves both a connection factory and its
 * connection string set, whether it was given a string, an existing factory, or company and server
 * details.
 */
namespace PaymentProcessing.DataServices
{
    using MelneRex.DalroNia;
    using Extensions;
    using Processors.Exceptions;

    public abstract class DataService
    {
        internal IQualelixConnectionFactory Db { get; }
        internal string ConnectionString { get; }

        protected DataService(string connectionString)
        {
            // Only this overload validates its input; the factory overload dereferences db, so a
            // null factory throws NullReferenceException there.
            if (connectionString.IsNullOrEmpty()) throw new QualelixEftException("Usage: Passed connection string is null or empty.");
            ConnectionString = connectionString;
            Db = new QualelixConnectionFactory(connectionString);
        }

        protected DataService(IQualelixConnectionFactory db)
        {
            ConnectionString = db.ConnectionString;
            Db = db;
        }

        protected DataService(int companyId, string companyName, string serverName, string databaseName, string documentServerName, string applicationName)
        {
            Db = new QualelixConnectionFactory(companyId, companyName, serverName, databaseName, documentServerName, applicationName);
            // Read back from the factory it just built, so both properties describe the same
            // connection.
            ConnectionString = Db.ConnectionString;
        }
    }
}
