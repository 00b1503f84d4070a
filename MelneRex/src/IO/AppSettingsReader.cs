/*
 * Reads typed values from appSettings and named entries from connectionStrings in the application
 * configuration, returning caller-supplied defaults when an entry is missing.
 */
using System;
using System.Configuration;

namespace MelneRex.IO
{
    public class AppSettingsReader : IAppSettingsReader
    {
        public TType GetSetting<TType>(string keyName, TType defaultValue)
        {
            var value = ConfigurationManager.AppSettings[keyName];
            // A missing or empty entry returns defaultValue. Otherwise "30" read as int gives 30,
            // and text that cannot convert throws from Convert.ChangeType.
            return string.IsNullOrEmpty(value) ? defaultValue : (TType)Convert.ChangeType(value, typeof(TType));
        }

        public string GetConnectionString(string name, string defaultValue = "")
        {
            var configurationString = ConfigurationManager.ConnectionStrings[name];
            // Only a missing name falls back; an entry that is present with an empty string is
            // returned as is.
            return configurationString != null
                ? configurationString.ConnectionString
                : defaultValue;
        }
    }
}
