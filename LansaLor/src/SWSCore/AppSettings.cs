/*
 * Reads values from the application's appSettings configuration section as typed values, falling
 * back to a default that the caller supplies.
 */
using System;
using System.Configuration;
using MelneRex;

namespace LansaLor.SWSCore
{
    public class AppSettings : IAppSettings
    {
        public string GetString(string key, string defaultValue = "")
        {
            return ConfigurationManager.AppSettings[key].ToStringOrDefault(defaultValue);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            bool result;
            // A missing or unparseable value such as "yes" returns defaultValue; Boolean.TryParse
            // ignores case, so "TRUE" parses.
            bool success = Boolean.TryParse(ConfigurationManager.AppSettings[key].ToStringOrDefault(""), out result);

            return success ? result : defaultValue;
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            int result;
            bool success = Int32.TryParse(ConfigurationManager.AppSettings[key].ToStringOrDefault(""), out result);

            return success ? result : defaultValue;
        }
    }
}
