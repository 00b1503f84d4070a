#region

using System.Collections.Generic;
using MelneRex.Data;

#endregion

namespace MelneRex.DalroNia {
    /// <summary>
    ///     Defines a connection to a Qualelix Office System Database
    /// </summary>
    public interface IQualelixMasterConnectionFactory : IDbConnectionFactory {
        /// <summary>
        ///     Gets all the companies associated with this master connection
        /// </summary>
        /// <returns></returns>
        IEnumerable<IQualelixConnectionFactory> GetCompanyFactories();
    }
}
