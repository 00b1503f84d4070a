namespace ComForms.ErrorHandling
{
    /// <summary>
    /// Defines behaviors for reading SmtpSettings from configuration information.
    /// </summary>
    public interface ISmtpSettingsReader
    {
        /// <summary>
        /// Initializes an instance of the SmtpSettingsReader class.
        /// </summary>
        void Initialize(string settingKey = null, string delimiter = null, string defaultEncryptedValue = null);

        /// <summary>
        /// The port.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// The password.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// The user name.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// The server name.
        /// </summary>
        string ServerName { get; }
    }
}
