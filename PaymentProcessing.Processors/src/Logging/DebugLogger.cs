/*
 * Implements IDebugLogger on top of the static Logger: each text message gets
 * Resources.LogMessagePrefix and goes to the desktop log file, and exceptions are turned into text
 * first.
 */
namespace PaymentProcessing.Processors.Logging
{
    #region Using Directives

    using System;
    using System.Text;
    using Properties;

    #endregion

    public class DebugLogger : IDebugLogger
    {
        public bool Write(string message, bool showUser = false)
        {
            message = Resources.LogMessagePrefix + message;
            Logger.Log(message);
            return true;
        }

        public bool Write(Exception exception, string userMessage = "")
        {
            var debugMessageBuilder = new StringBuilder(userMessage);
            // The exception text is appended straight after the user message with no separator,
            // and no stack trace back is added.
            Logger.BuildExceptionInfo(debugMessageBuilder, exception, false);

            return Write(debugMessageBuilder.ToString(), false);
        }
    }
}
