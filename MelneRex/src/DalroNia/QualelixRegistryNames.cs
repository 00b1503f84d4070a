/*
 * Registry key paths and value names for the Qualelix client settings. They cover the machine-wide
 * hive, with a Wow6432Node copy for 32-bit entries on 64-bit Windows, and the current user's hive.
 * The full-path forms begin with the hive name because Registry.GetValue and Registry.SetValue
 * require that form.
 */
using Microsoft.Win32;

namespace MelneRex.DalroNia
{
    public static class QualelixRegistryNames
    {
        public static string QualelixDevelopmentCompanyClientKey { get { return @"SOFTWARE\Qualelix Development Company\Client"; } }

        public static string WOW6432NodeQualelixDevelopmentCompanyClientKey { get { return @"SOFTWARE\Wow6432Node\Qualelix Development Company\Client"; } }

        /// <summary>
        /// Joined with a backslash, giving a path of the form "HKEY_LOCAL_MACHINE\SOFTWARE\...".
        /// </summary>
        public static string LocalMachineClientKey { get { return Registry.LocalMachine.Name + @"\" + QualelixDevelopmentCompanyClientKey; } }

        public static string LocalMachineClientWow6432NodeKey { get { return Registry.LocalMachine.Name + @"\" + WOW6432NodeQualelixDevelopmentCompanyClientKey; } }

        /// <summary>
        /// The current-user key holds per-user values such as the last user and company names.
        /// </summary>
        public static string CurrentUserClientKey { get { return Registry.CurrentUser.Name + @"\" + QualelixDevelopmentCompanyClientKey; } }

        public static string QualelixMasterServerValue { get { return "ServerName"; } }

        public static string UserNameValue { get { return "UserName"; } }

        /// <summary>
        /// A value name, not a company; under CurrentUserClientKey it holds the last company name.
        /// </summary>
        public static string CompanyName { get { return "Company"; } }
    }
}
