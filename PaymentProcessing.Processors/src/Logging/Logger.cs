/*
 * Writes diagnostic text to a desktop log file and to a SQL Server stored procedure. The static
 * Logger appends only when a Logger.txt already exists on the current user's desktop or, failing
 * that, the common desktop, so creating that file is what turns logging on. BuildExceptionInfo
 * turns an exception and its chain of inner exceptions into text, which DebugLogger and
 * SEFTLogger's exception overload then pass on. SEFTLogger keeps a connection string and sends
 * each entry through a parameterized EXECUTE. Log and both SEFTLogger.Write overloads catch every
 * exception, so their failures never reach the caller.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PaymentProcessing.Processors.Logging
{
    using Extensions;

    /// <summary>
    /// Provides simple and fast logging capabilities.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Logs the specified string to the logger file on the Desktop.
        /// </summary>
        /// <param name="str">The string to log to the logger file.</param>
        /// <returns>
        /// Return <c>true</c> if the log is written; otherwise, <c>false</c>.
        /// </returns>
        public static bool Log(string str)
        {
            try
            {
                // The per-user desktop is checked first, and Path.DirectorySeparatorChar joins the
                // folder and the file name.
                var filePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + Path.DirectorySeparatorChar + "Logger.txt";
                if (!File.Exists(filePath))
                {
                    filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) + Path.DirectorySeparatorChar + "Logger.txt";
                }

                // With no file on either desktop, logging is off: false is returned and no file is
                // created.
                if (!File.Exists(filePath))
                {
                    return false;
                }

                // Null or empty text counts as success but writes nothing; the extension calls
                // string.IsNullOrEmpty, so a null string does not throw here.
                if (str.IsNullOrEmpty())
                {
                    return true;
                }

                // The file is opened in append mode and disposed on every call, so each entry
                // reopens the file.
                using (var writer = new StreamWriter(filePath, true))
                {
                    // A timestamp with four fractional-second digits and a trailing hyphen starts
                    // the line, directly before the message.
                    writer.Write(DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss.ffff-"));
                    // Each Environment.NewLine becomes two spaces, so multi-line text such as
                    // BuildExceptionInfo output is written as one line per entry.
                    writer.WriteLine(str.Replace(Environment.NewLine, "  "));
                }

                return true;
            }

            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes information about the specified exception to the specified StringBuilder.
        /// </summary>
        /// <param name="builder">StringBuilder to receive the output of this method.</param>
        /// <param name="ex">Information about this exception is written to the specified StringBuilder.</param>
        /// <param name="includeStacktraceBack">Includes additional information to the exception message.</param>
        public static void BuildExceptionInfo(StringBuilder builder, Exception ex, bool includeStacktraceBack = false)
        {
            try
            {
                // Exception.Data entries, when there are any, are written before the exception's
                // ToString output.
                _AppendExceptionData(builder, ex);
                builder.AppendLine(ex.ToString());
                
                if (ex.InnerException == null)
                {
                    return;
                }

                builder.AppendLine();
                builder.AppendLine("-- Inner Exception --");
                // The recursive call passes no flag, so includeStacktraceBack is false for nested
                // levels and only the outermost call can add the trace back.
                BuildExceptionInfo(builder, ex.InnerException);
            }

            finally
            {
                // Because this runs in finally, the trace back is appended even after the early
                // return for a missing inner exception. Environment.StackTrace is the current call
                // stack, not the stack of the exception.
                if (includeStacktraceBack)
                {
                    builder.AppendLine().AppendLine("  -- Stack Trace Back --  ").AppendLine(Environment.StackTrace);
                }
            }
        }

        #region Private Methods

        private static void _AppendExceptionData(StringBuilder builder, Exception ex)
        {
            // When Data is empty, the "Exception Data:" header is left out entirely.
            if (ex.Data.Keys.Count == 0)
            {
                return;
            }

            builder.AppendLine();
            builder.AppendLine(@"Exception Data:");
            foreach (var key in ex.Data.Keys)
            {
                // Key and value are joined by string concatenation, so a null value shows up as
                // empty text.
                builder.AppendLine(key + @": " + ex.Data[key]);
            }
        }

        #endregion

        /// <summary>
        /// Writes version information about all loaded modules (assemblies).
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static void BuildModuleList(StringBuilder builder)
        {
            builder.AppendLine("Module List:");

            try
            {
                // Sorting by full name gives the same order on every run.
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(assembly => assembly.FullName))
                {
                    // Dynamic assemblies are skipped because they have no file Location to read.
                    if (assembly.IsDynamic)
                    {
                        continue;
                    }

                    builder.AppendLine(Path.GetFileName(assembly.Location) + @"  " +
                                       assembly.GetName().Version + @"  " + File.GetCreationTime(assembly.Location) +
                                       @"  " + Path.GetDirectoryName(assembly.Location));
                }
            }

            catch (Exception ex)
            {
                // Any failure ends the listing and records the exception type and message, and the
                // lines already appended stay in the builder.
                builder.AppendLine(ex.GetType() + @" occurred listing modules: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Provides simple and fast logging capabilities.
    /// </summary>
    public class SEFTLogger
    {
        #region Constructor

            private readonly string _connectionString;

            /// <summary>
            /// Only the connection string is stored here; no connection is opened until Write runs.
            /// </summary>
            public SEFTLogger(string connectionString)
            {
                _connectionString = connectionString;
            }

        #endregion

        #region Methods

            public void Write(string info, bool isError = false, Exception e = null)
            {
                try
                {
                    var exception = new StringBuilder(string.Empty);

                    if (e != null)
                    {
                        Logger.BuildExceptionInfo(exception, e);
                    }

                    // Without an exception, the empty builder gives an empty string for @Exception
                    // rather than null.
                    Write(info, isError, exception.ToString());
                }
                catch (Exception)
                { }
            }

            public void Write(string info, bool isError, string exception)
            {
                try
                {
                    const string query = @"EXECUTE SEFT_Service_Log_Add @Description, @IsError, @CreatedOn, @Exception";

                    // A new connection is opened and disposed for every entry.
                    using (var connection = new System.Data.SqlClient.SqlConnection())
                    {
                        connection.ConnectionString = _connectionString;
                        connection.Open();

                        // Create the command.
                        using (var command = new System.Data.SqlClient.SqlCommand(query, connection))
                        {
                            command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.NVarChar) { Value = info });
                            // isError is sent as bit 1 or 0.
                            command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IsError", System.Data.SqlDbType.Bit) { Value = (isError ? 1 : 0) });
                            // @CreatedOn is always sent as database NULL, so no client-side time
                            // is passed.
                            command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime) { Value = DBNull.Value });
                            command.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Exception", System.Data.SqlDbType.NVarChar) { Value = exception });

                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch(Exception)
                { }
            }

        #endregion
    }
}
