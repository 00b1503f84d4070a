#region

using System;

#endregion

namespace MelneRex.DalroNia {
    /// <summary>
    ///     Specific registry read operations for Qualelix Office
    /// </summary>
    public interface IQualelixRegistryReadWriter {
        /// <summary>
        /// Reads the server name stored for Qualelix Office.
        /// </summary>
        String ReadServerName();

        String ReadLastUserName();

        String ReadLastCompanyName();

        /// <summary>
        /// Stores the user name so ReadLastUserName returns it later.
        /// </summary>
        void WriteLastUserName(String value);

        void WriteLastCompanyName(String value);
    }
}
