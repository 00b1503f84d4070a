#region

using MelneRex.Data;

#endregion

namespace MelneRex.DalroNia {
    /// <summary>
    ///     Defines requirements for a Qualelix Office specific database connection
    /// </summary>
    public interface IQualelixConnectionFactory : IDbConnectionFactory {
        /// <summary>
        ///     Gets the name of the company on this database connection
        /// </summary>
        string CompanyName { get; }

        /// <summary>
        ///     Gets the name of the document server on this company.
        /// </summary>
        string DocumentServerName { get; }

        /// <summary>
        ///     Returns the companies ID number from CMAS
        /// </summary>
        int CompanyId { get; }

        /// <summary>
        ///     Gets the <see cref="IQualelixDocumentsConnectionFactory" /> for this factory
        /// </summary>
        /// <returns></returns>
        IQualelixDocumentsConnectionFactory GetDocumentsConnectionFactory();
    }
}
