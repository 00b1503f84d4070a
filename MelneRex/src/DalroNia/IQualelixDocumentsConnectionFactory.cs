using MelneRex.Data;

namespace MelneRex.DalroNia
{
    /// <summary>
    ///     Connection factory for a company's documents database
    /// </summary>
    public interface IQualelixDocumentsConnectionFactory : IDbConnectionFactory
    {
    }
}
