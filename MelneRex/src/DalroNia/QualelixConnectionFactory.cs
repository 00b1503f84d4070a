/*
 * Connection factory for one company's database that carries the company's id, name and document
 * server. It can derive a factory for the "QualelixDocuments" database on that server. Both
 * connection strings come from QualelixMasterConnectionFactory.BuildConnectionString, so they use
 * the same built-in login as the master connection.
 */
using MelneRex.Data;

namespace MelneRex.DalroNia
{
    public class QualelixConnectionFactory : DbConnectionFactory, IQualelixConnectionFactory
    {
        public QualelixConnectionFactory(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Built from a Company row by GetCompanyFactories; the string-only constructor leaves
        /// CompanyId at 0 and the names null.
        /// </summary>
        public QualelixConnectionFactory(int companyId, string companyName, 
                                       string serverName, string databaseName, string documentServerName, 
                                       string applicationName = null) 
            : this(QualelixMasterConnectionFactory.BuildConnectionString(serverName, databaseName, applicationName))
        {
            CompanyId = companyId;
            CompanyName = companyName;
            DocumentServerName = documentServerName;
        }

        public string CompanyName { get; protected set; }

        public string DocumentServerName { get; protected set; }

        public int CompanyId { get; protected set; }

        public virtual IQualelixDocumentsConnectionFactory GetDocumentsConnectionFactory()
        {
            // Reuses this connection's application name, so the documents connection reports under
            // the same name.
            return new QualelixDocumentsConnectionFactory(QualelixMasterConnectionFactory.BuildConnectionString(DocumentServerName, "QualelixDocuments", ConnectionStringApplication));
        }
    }
}
