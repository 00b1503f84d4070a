using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PaymentProcessing.Processors.Exceptions;
using Xunit;

// Error reports go to the folder that XDG_CONFIG_HOME names, which ComFormsTests changes for the whole process:
// test classes run one at a time, so that no report lands in another test's folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The headless error report (ComForms ErrorProcessorForm through PaymentProcessing.Processors QualelixEftExceptions), mailed to the
    /// SMTP server of the test App.config's smtpSettings, where a one-message SMTP listener takes it.
    /// </summary>
    public class ErrorReportTests
    {
        [Fact]
        public void EftErrorReportIsWrittenAndMailed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 2526);
            listener.Start();
            try
            {
                var mail = Task.Run(() => ReceiveOneMail(listener));

                Assert.True(QualelixEftExceptions.TryEmailError(new InvalidOperationException("settlement file missing"), "nightly settlement"));

                Assert.True(mail.Wait(TimeSpan.FromSeconds(30)));
                Assert.Contains("RCPT TO:<errors@billing.example>", mail.Result);
                Assert.Contains("Subject: Northgate Billing Suite - InvalidOperationException", mail.Result);
                Assert.Contains("Reason: nightly settlement", mail.Result);
                Assert.Contains("System.InvalidOperationException: settlement file missing", mail.Result);
                Assert.Contains("Err.zip", mail.Result);
            }
            finally
            {
                listener.Stop();
            }
        }

        // Answers one SMTP session and returns what the client sent.
        private static string ReceiveOneMail(TcpListener listener)
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var received = new StringBuilder();
                writer.WriteLine("220 localhost");
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    received.AppendLine(line);
                    if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteLine("354 go ahead");
                        for (line = reader.ReadLine(); line != null && line != "."; line = reader.ReadLine())
                            received.AppendLine(line);
                    }
                    if (line == null || line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    writer.WriteLine("250 ok");
                }
                return received.ToString();
            }
        }
    }
}
