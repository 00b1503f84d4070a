using MelneRex.Data;

namespace LansaLor.SWSCore
{
    /// <summary>The company's main database.</summary>
    public interface ILansaLorDbConnectionFactory : IDbConnectionFactory
    {
    }

    /// <summary>The company's Qualelix Docs (documents) database.</summary>
    public interface IQualelixDocsDbConnectionFactory : IDbConnectionFactory
    {
    }

    /// <summary>
    /// Connection factory over one connection string, asked for by interface as the main or the
    /// documents database.
    /// </summary>
    public class LansaLorDbConnectionFactory : DbConnectionFactory, ILansaLorDbConnectionFactory, IQualelixDocsDbConnectionFactory
    {
        public LansaLorDbConnectionFactory(string connectionString) : base(connectionString)
        {
        }
    }
}
