/*
 * Builds the connection to the QualelixMaster database and lists one QualelixConnectionFactory per
 * row of its Company table. The static BuildConnectionString assembles connection strings with a
 * built-in login. The application name falls back to the static DefaultApplicationName, which the
 * static constructor sets to "DalroNia". The parameterless constructor finds the server through
 * the registry; callers that pass a connection string skip that lookup.
 */
using System.Collections.Generic;
using MelneRex.Data;

namespace MelneRex.DalroNia
{
    public class QualelixMasterConnectionFactory : DbConnectionFactory, IQualelixMasterConnectionFactory
    {
        static QualelixMasterConnectionFactory()
        {
            DefaultApplicationName = "DalroNia";
        }

        /// <summary>
        /// A null application name here makes BuildConnectionString use DefaultApplicationName as
        /// it stands at construction.
        /// </summary>
        public QualelixMasterConnectionFactory() : this(new QualelixRegistryValues(), null)
        {
        }

        public QualelixMasterConnectionFactory(string connectionString) : base(connectionString)
        {
        }

        private QualelixMasterConnectionFactory(IQualelixRegistryReadWriter registryReader, string applicationName)
            : this(BuildConnectionString(registryReader.ReadServerName(), "QualelixMaster", applicationName))
        {
        }

        public static string BuildConnectionString(string serverName, string databaseName = "QualelixMaster",
            string applicationName = null)
        {
            var uid = "QualelixUser";
            var pwd = "<DB_PASSWORD>";
            // The assembled text is passed through ServerNameResolver, and that object's
            // ConnectionString is returned rather than the raw text.
            return new ServerNameResolver("server=" + serverName + "; database=" + databaseName + "; uid=" + uid + "; pwd=" + pwd + "; Application Name=" + (applicationName ?? DefaultApplicationName)).ConnectionString;
        }

        /// <summary>
        /// Settable at run time; only connection strings built afterwards pick up a new value.
        /// </summary>
        public static string DefaultApplicationName { get; set; }

        public virtual IEnumerable<IQualelixConnectionFactory> GetCompanyFactories()
        {
            const string capsql = "SELECT Company_Id, CompanyName, ComputerName, DataSource, Document_Server FROM Company ORDER BY CompanyName";
            using (IQuery query = CreateQuery(capsql))
            {
                // The list is filled completely before the reader and query are disposed, so
                // callers can enumerate it after the connection closes. An empty Company table
                // yields an empty list.
                List <IQualelixConnectionFactory> list = new List<IQualelixConnectionFactory>();
                using (var reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // ComputerName supplies the server and DataSource the database name. A
                        // null Company_Id becomes 0, and this factory's application name is passed
                        // on.
                        var company = new QualelixConnectionFactory(
                           reader.ReadInt("Company_Id").GetValueOrDefault(0),
                           reader.ReadString("CompanyName"),
                           reader.ReadString("ComputerName"),
                           reader.ReadString("DataSource"),
                           reader.ReadString("Document_Server"),
                           ConnectionStringApplication);

                        list.Add(company);
                    }
                }
                return list;
            }
        }
    }
}
