/*
 * Reads and writes registry values as strings by full key path.
 */
using Microsoft.Win32;

namespace MelneRex.IO
{
    public class RegistryValueReadWriter : IRegistryValueReadWriter
    {
        public string Read(string keyName, string valueName)
        {
            // Registry.GetValue returns null when the key is missing, and the given default, here
            // also null, when the value is missing.
            return Registry.GetValue(keyName, valueName, null).ToStringOrDefault();
        }

        public void Write(string keyName, string valueName, string value)
        {
            // SetValue creates the key if needed and stores the string as REG_SZ.
            Registry.SetValue(keyName, valueName, value);
        }
    }
}
