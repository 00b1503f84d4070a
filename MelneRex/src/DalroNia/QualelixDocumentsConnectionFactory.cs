/*
 * Connection factory for the documents database, set apart only by its interface; all behavior
 * comes from DbConnectionFactory.
 */
using MelneRex.Data;

namespace MelneRex.DalroNia
{
    public class QualelixDocumentsConnectionFactory : DbConnectionFactory, IQualelixDocumentsConnectionFactory
    {
        public QualelixDocumentsConnectionFactory(string connectionString) : base(connectionString)
        {
        }
    }
}
