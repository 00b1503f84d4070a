namespace MelneRex.IO
{
    /// <summary>
    /// A simple support interface for the retrieval of supported ConfigurationManager.AppSetting
    /// values. This type of interface wrapper is required for testing and accepting dependency 
    /// injection. In addition to appsettings, connection string retrieval is also supported in this
    /// interface
    /// </summary>
    public interface IAppSettingsReader
    {
        /// <summary>
        /// Fetches the type of the setting.
        /// </summary>
        /// <typeparam name="TType">The type of the t type.</typeparam>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        TType GetSetting<TType>(string keyName, TType defaultValue);

        /// <summary>
        /// Retrieves a connection string by name. A caller that omits defaultValue passes an empty
        /// string, so it should supply its own default to detect absence.
        /// </summary>
        string GetConnectionString(string name, string defaultValue = "");
    }
}
