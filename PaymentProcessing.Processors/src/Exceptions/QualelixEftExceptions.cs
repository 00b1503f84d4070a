namespace PaymentProcessing.Processors.Exceptions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Windows.Forms;
    using MelneRex;
    using ComForms.ErrorHandling;

    #endregion

    public static class QualelixEftExceptions
    {
        #region Constants

        private const string ApplicationName = "Northgate Billing Suite";

        #endregion

        public static void ShowEx(Exception ex, string supData = "")
        {
            try
            {
                var supplementaryData = _GetSupplementaryData(supData);
                // The crash notice always comes first, ahead of the caller's data and the system
                // data.
                supplementaryData.Insert(0, "ATTN: This error crashed QualelixEFT.");

                ErrorProcessorForm.ShowEx(ex, "", supData: supplementaryData.ToArray(), sourceApplication: Application.ProductName);
            }
            catch (Exception iexc)
            {
                // If showing the dialog fails, the second failure is reported without a dialog.
                // The original exception is not passed along.
                TryWriteError(iexc, "An error occurred logging the previous exception.");
            }
        }

        #region Qualelix Supplementary Data

        private static List<string> _GetSupplementaryData(string supData = "")
        {
            var sysData = GetQualelixSystemData();

            if (!String.IsNullOrEmpty(supData))
            {
                // Caller-supplied text is placed ahead of the system data.
                sysData.Insert(0, supData);
            }
            return sysData;
        }

        public static List<string> GetQualelixSystemData()
        {
            return new List<string>();
        }

        #endregion

        #region Write/Email Error Methods

        public static bool TryWriteError(Exception exception, string reason = "", bool captureScreen = false)
        {
            try
            {
                // Unlike the two methods below, this one uses the product name of the running
                // application, not the fixed ApplicationName, and passes reason without a
                // "Reason:" prefix.
                return ErrorProcessorForm.HandleErrorWithoutDialog(exception, sourceApp: Application.ProductName, additionalData: _GetSupplementaryData(reason), captureScreenShot: captureScreen, emailError: true, toEmail: "errors@billing.example", fromEmail: "errors@billing.example");
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryEmailError(Exception exception, string reason = "", bool captureScreen = false)
        {
            try
            {
                // A null or empty reason stays empty, so no bare "Reason: " line is produced.
                var reasonString = reason.FormatIfNotNull(@"Reason: {0}");
                return ErrorProcessorForm.HandleErrorWithoutDialog(exception, sourceApp: ApplicationName, additionalData: _GetSupplementaryData(reasonString), captureScreenShot: captureScreen, emailError: true, toEmail: "errors@billing.example", fromEmail: "errors@billing.example");
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryWriteErrorWithoutEmail(Exception exception, string reason = "", bool captureScreen = false)
        {
            try
            {
                return ErrorProcessorForm.HandleErrorWithoutDialog(exception, sourceApp: ApplicationName, additionalData: _GetSupplementaryData(reason), captureScreenShot: captureScreen, emailError: false, toEmail: "errors@billing.example", fromEmail: "errors@billing.example");
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SendErrorAndShowMessage(Exception ex, string message)
        {
            TryEmailError(ex, message);
            // The error is sent before the message box appears, so the report does not wait for
            // the user to close the box. Any failure to send is ignored.
            MessageBox.Show(message, ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        /// <summary>
        /// Formats the specified text with the current value when its text is not null or empty.
        /// </summary>
        /// <param name="current">The value to insert into the format text.</param>
        /// <param name="formatText">The composite format text.</param>
        /// <returns>The formatted text, or the empty text of the value.</returns>
        public static string FormatIfNotNull(this object current, string formatText)
        {
            // This tests the string form of the value, so a value whose ToString is empty is
            // returned as empty without formatting.
            var text = ExtensionMethods.ToStringOrDefault(current, "");
            if (!string.IsNullOrEmpty(text))
            {
                return string.Format(formatText, current);
            }
            return text;
        }

        /// <summary>
        /// Indicates whether the specified exception is [SqlException] and raised 50000 as its error number.
        /// Sample use: 
        ///             try
        ///             { some sql operation that may raise an sql exception }
        ///             catch(exception)
        ///             { if(exception.IsSqlRaisedError()) { do something after finding out sql raised error } } 
        /// </summary>
        /// <param name="current">Represents a runtime exception that is thrown during execution of operations.</param>
        /// <returns>True if it is [SqlException] and {SqlException}.Number equals 50000.</returns>
        public static bool IsSqlRaisedError(this Exception current)
        {
            if (!(current is SqlException))
                return false;

            // 50000 is the number SQL Server gives to messages raised with RAISERROR without a
            // message id, so it marks an error raised on purpose by a procedure and not one from
            // the engine.
            return ((SqlException) current).Number == 50000;
        }
    }
}
