#region

using System;

#endregion

namespace MelneRex.IO {
    /// <summary>
    /// Reads and writes registry values as strings; the key path and value name are passed on every
    /// call, so one instance can serve any key.
    /// </summary>
    public interface IRegistryValueReadWriter {
        /// <summary>
        ///    Reads a registry value.
        /// </summary>
        /// <param name="keyName">Path of the registry key.</param>
        /// <param name="valueName">Name of the registry value.</param>
        /// <returns>The value in the registry.</returns>
        String Read(String keyName, String valueName);

        /// <summary>
        ///    Writes a value to the registry.
        /// </summary>
        /// <param name="keyName">Path of the registry key.</param>
        /// <param name="valueName">Name of the registry value.</param>
        /// <param name="value">The value to write to the registry.</param>
        void Write(String keyName, String valueName, String value);
    }
}
