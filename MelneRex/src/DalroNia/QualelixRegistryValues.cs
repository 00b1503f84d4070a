/*
 * Reads and writes Qualelix client settings through the base class's Read and Write. The master
 * server name comes from the machine-wide keys, while the last user and company names are stored
 * per Windows user.
 */
using MelneRex.IO;

namespace MelneRex.DalroNia
{
    public class QualelixRegistryValues : RegistryValueReadWriter, IQualelixRegistryReadWriter
    {
        public virtual string ReadServerName()
        {
            // The Wow6432Node key is tried first; the plain key is read only when that returns
            // null or empty.
            var serverName = Read(QualelixRegistryNames.LocalMachineClientWow6432NodeKey, QualelixRegistryNames.QualelixMasterServerValue);
            if(string.IsNullOrEmpty(serverName))
            {
                serverName = Read(QualelixRegistryNames.LocalMachineClientKey, QualelixRegistryNames.QualelixMasterServerValue);
            }
            // "(local)" is the fallback handed to ToStringOrDefault when no server name was found.
            return serverName.ToStringOrDefault("(local)");
        }

        public string ReadLastUserName()
        {
            return Read(QualelixRegistryNames.CurrentUserClientKey, QualelixRegistryNames.UserNameValue).ToStringOrDefault();
        }

        public string ReadLastCompanyName()
        {
            return Read(QualelixRegistryNames.CurrentUserClientKey, QualelixRegistryNames.CompanyName).ToStringOrDefault();
        }

        public void WriteLastUserName(string value)
        {
            // Writes under HKEY_CURRENT_USER, so each Windows user keeps their own last user name.
            Write(QualelixRegistryNames.CurrentUserClientKey, QualelixRegistryNames.UserNameValue, value);
        }

        public void WriteLastCompanyName(string value)
        {
            Write(QualelixRegistryNames.CurrentUserClientKey, QualelixRegistryNames.CompanyName, value);
        }
    }
}
