using System;
using MelneRex;
using MelneRex.Cryptography;
using MelneRex.IO;

namespace ComForms.ErrorHandling
{
    /// <summary>
    /// Reads SmtpSettings from configuration information.
    /// </summary>
    public class SmtpSettingsReader : ISmtpSettingsReader
    {
        /// <summary>
        /// Both dependencies come from the constructor, so tests can supply a fake reader and
        /// decryptor.
        /// </summary>
        private readonly IAppSettingsReader _reader;
        private readonly Func<string, IEncryptable> _getEncryptable;

        /// <summary>
        /// Constructs an instance of the SmtpSettingsReader class.
        /// </summary>
        public SmtpSettingsReader()
            : this(new AppSettingsReader(), settingKey => new Encryptor(settingKey))
        {
        }

        /// <summary>
        /// Constructs an instance of the SmtpSettingsReader class.
        /// </summary>
        public SmtpSettingsReader(IAppSettingsReader reader, Func<string, IEncryptable> getEncryptable)
        {
            _reader = reader;
            _getEncryptable = getEncryptable;
        }

        /// <summary>
        /// Initializes an instance of the SmtpSettingsReader class.
        /// </summary>
        public void Initialize(string settingKey = null,
            string delimiter = null,
            string defaultEncryptedValue = null)
        {
            // Null arguments fall back to the "smtpSettings" key and the placeholder value, which
            // is decrypted like any stored setting.
            var encrypted = _reader.GetSetting<string>(settingKey.ToStringOrDefault("smtpSettings"),
                defaultEncryptedValue.ToStringOrDefault("ENCRYPTED_SMTP_SETTINGS_PLACEHOLDER"));

            // The setting key also selects the decryptor, so the same key names both the stored
            // value and how it is decrypted. A null delimiter falls back to ";".
            var tokens = _getEncryptable.Invoke(settingKey.ToStringOrDefault("smtpSettings")).Decrypt(encrypted)
                .Split(new[] {delimiter.ToStringOrDefault(";")}, StringSplitOptions.None);

            // Splitting uses StringSplitOptions.None, so empty tokens are kept; "a;b;;25" still
            // yields four tokens with an empty password.
            if (tokens.Length != 4)
                throw new QualelixException("Decrypted value must contain exactly four tokens but has "
                                          + tokens.Length + " instead.")
                    .AddData("delimiter", delimiter);
            
            // Properties are assigned in order, so if the port fails to parse, server, user and
            // password are already updated from this call.
            try
            {
                ServerName = tokens[0];
                UserName = tokens[1];
                Password = tokens[2];
                // int.Parse rejects blanks, signs-only text and values outside Int32, which
                // surface below as the wrapped exception.
                Port = int.Parse(tokens[3]);
            }
            catch (Exception ex)
            {
                throw new QualelixException("Error parsing tokens for SMTP settings.", ex)
                    .AddData("delimiter", delimiter);
            }
        }

        /// <summary>
        /// The port.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// The password.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// The user name.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// The server name.
        /// </summary>
        public string ServerName { get; private set; }
    }
}
