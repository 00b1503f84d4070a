/*
 * Tests two ComForms pieces. SmtpSettingsReader decrypts one semicolon-separated setting into
 * server, password and port, and throws on a value with only three fields.
 * TryWriteErrorWithoutEmail writes an Error.txt report under the folder that XDG_CONFIG_HOME
 * names.
 */
using System;
using System.IO;
using ComForms.ErrorHandling;
using MelneRex.Cryptography;
using MelneRex.IO;
using PaymentProcessing.Processors.Exceptions;
using Xunit;

namespace Tests
{
    public class ComFormsTests
    {
        /// <summary>
        /// Returns Value for every key, so whatever setting the reader asks for, it gets the same
        /// encrypted text; connection strings always come back null.
        /// </summary>
        private class Settings : IAppSettingsReader
        {
            public string Value;
            public T GetSetting<T>(string key, T defaultValue) => (T)(object)Value;
            public string GetConnectionString(string name, string defaultValue = "") => null;
        }

        [Fact]
        public void SmtpSettingsAreReadFromTheEncryptedSetting()
        {
            var reader = new SmtpSettingsReader(new Settings { Value = Encryptor.EncryptText("mail.local;me;pw;2525", "smtpSettings") }, s => new Encryptor(s));
            reader.Initialize();

            Assert.Equal("mail.local", reader.ServerName);
            Assert.Equal("pw", reader.Password);
            Assert.Equal(2525, reader.Port);

            // With three fields instead of the four above, Initialize has to throw.
            var bad = new SmtpSettingsReader(new Settings { Value = Encryptor.EncryptText("mail.local;me;25", "smtpSettings") }, s => new Encryptor(s));
            Assert.ThrowsAny<Exception>(() => bad.Initialize());
        }

        [Fact]
        public void EftErrorReportIsWrittenToDisk()
        {
            var home = Path.Combine(Path.GetTempPath(), "eft-errors-" + Guid.NewGuid().ToString("N"));
            // A fresh folder for each run means Assert.Single meets only this run's report; the
            // finally block unsets the variable again for later tests.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            try
            {
                Assert.True(QualelixEftExceptions.TryWriteErrorWithoutEmail(new InvalidOperationException("card gateway down"), "nightly run"));

                var report = Directory.GetFiles(Path.Combine(home, "QualelixErrors"), "Error.txt", SearchOption.AllDirectories);
                var text = File.ReadAllText(Assert.Single(report));
                Assert.Contains("card gateway down", text);
                Assert.Contains("nightly run", text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            }
        }
    }
}
