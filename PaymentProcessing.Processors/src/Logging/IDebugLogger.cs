namespace PaymentProcessing.Processors.Logging
{
    #region Using Directives

    using System;

    #endregion

    public interface IDebugLogger
    {
        /// <summary>
        /// Writes the message to the debug output.
        /// </summary>
        /// <param name="message">The message to write.</param>
        /// <param name="showUser">if set to <c>true</c> [show the message to the user].</param>
        bool Write(string message, bool showUser = false);

        /// <summary>
        /// Writes the user message and information about the exception to the debug output.
        /// </summary>
        /// <param name="exception">The exception to log.</param>
        /// <param name="userMessage">The message to display to the user.</param>
        bool Write(Exception exception, string userMessage = "");
    }
}
