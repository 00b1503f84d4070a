/*
 * Extension helpers for the data layer: they read parameter and column values with null handling,
 * load a reader into a DataTable, run a SqlCommand on a connection opened just for the call, and
 * open or close a DbConn around an action. Columns are looked up by name with GetOrdinal, and the
 * nullable readers return null for DBNull instead of throwing. ExecuteCommandWhileOpen leaves an
 * already open connection open, while WhileOpen closes it afterwards unless it is in a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;

namespace MelneRex.Data
{
    public static class ExtentionMethods
    {
        /// <summary>
        /// Determines if the value of specified parameter is DbNull or null.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>true if [is null parameter] [the specified parameter]; otherwise, false.</returns>
        public static bool IsNullParameter(this IDbDataParameter parameter)
        {
            return parameter.Value == DBNull.Value || parameter.Value == null;
        }

        /// <summary>
        /// Returns the int value of a DataParameter, using a default value if the value is non-numeric or null
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int GetIntParameterValue(this IDbDataParameter parameter, int defaultValue = 0)
        {
            int result;

            // The value is parsed from its string form, so 42 or "42" gives 42, while 4.5 or "abc"
            // fails TryParse and gives defaultValue; IsNullParameter is checked first so ToString
            // is never called on a null value.
            if (parameter.IsNullParameter() || !Int32.TryParse(parameter.Value.ToString(), out result))
                return defaultValue;
            return result;
        }

        /// <summary>
        ///   Un-marshalls the result of an <see cref="IDataReader "/> to a <see cref="DataTable " />
        /// </summary>
        /// <param name="reader"> </param>
        /// <returns> </returns>
        public static DataTable ToDataTable(this IDataReader reader)
        {
            var dt = new DataTable();
            dt.Load(reader);
            return dt;
        }

        /// <summary>
        /// An empty string counts as a supplied default, so ReadString(column, "") does not throw
        /// for DBNull. With the default left null, DBNull throws SqlNullValueException passed to
        /// AddData with the column under the key Null Column. Non-null values of any type come back
        /// through ToString.
        /// </summary>
        public static string ReadString(this IDataReader reader, string column, string defaultValue = null)
        {
            int columnIndex = reader.GetOrdinal(column);

            if (!reader.IsDBNull(columnIndex))
                return reader.GetValue(columnIndex).ToString();

            if (defaultValue != null)
                return defaultValue;

            throw (new SqlNullValueException("Null value read where no default value is supplied.")).AddData("Null Column", column);
        }
        /// <summary>
        /// The typed readers share one shape: DBNull yields null, other values go through the typed
        /// getter, and a SqlNullValueException raised there gets the column name added to Data
        /// before being rethrown with its stack trace kept.
        /// </summary>
        public static bool? ReadBool(this IDataReader reader, string column)
        {
            try
            {
                var i = reader.GetOrdinal(column);
                return reader.IsDBNull(i) ? (bool?)null : reader.GetBoolean(i);
            }
            catch (SqlNullValueException s)
            {
                s.Data.Add("Null Column", column);
                throw;
            }
        }
        public static DateTime? ReadDate(this IDataReader reader, string column)
        {
            try
            {
                var i = reader.GetOrdinal(column);
                return reader.IsDBNull(i) ? (DateTime?)null : reader.GetDateTime(i);
            }
            catch (SqlNullValueException s)
            {
                s.Data.Add("Null Column", column);
                throw;
            }
        }
        public static int? ReadInt(this IDataReader reader, string column)
        {
            try
            {
                var i = reader.GetOrdinal(column);
                return reader.IsDBNull(i) ? (int?)null : reader.GetInt32(i);
            }
            catch (SqlNullValueException s)
            {
                s.Data.Add("Null Column", column);
                throw;
            }
        }
        public static double? ReadDouble(this IDataReader reader, string column)
        {
            try
            {
                var i = reader.GetOrdinal(column);
                return reader.IsDBNull(i) ? (double?)null : reader.GetDouble(i);
            }
            catch (SqlNullValueException s)
            {
                s.Data.Add("Null Column", column);
                throw;
            }
        }
        public static decimal? ReadDecimal(this IDataReader reader, string column)
        {
            try
            {
                var i = reader.GetOrdinal(column);
                return reader.IsDBNull(i) ? (decimal?)null : reader.GetDecimal(i);
            }
            catch (SqlNullValueException s)
            {
                s.Data.Add("Null Column", column);
                throw;
            }
        }

        /// <summary>
        /// With a null connection only the action check runs, and act is never called. The command
        /// is created with no text, so act must set CommandText and execute the command itself.
        /// </summary>
        public static void ExecuteCommandWhileOpen(this SqlConnection connection,
            CommandType commandType = CommandType.Text,
            IEnumerable<SqlParameter> parameters = null, Action<SqlCommand> act = null)
        {
            if (act == null)
                throw new ArgumentNullException("act", "ExecuteCommandWhileOpen requires a non-null action to execute.");

            var closeWhenDone = connection != null;
            try
            {
                if (!closeWhenDone) return;

                // A closed connection is opened here and disposed in finally, while one already
                // open stays open for its caller. After the early null return closeWhenDone is
                // false, so finally does nothing.
                closeWhenDone = connection.State != ConnectionState.Open;
                if (closeWhenDone)
                    connection.Open();

                using (var command = new SqlCommand(null, connection) { CommandType = commandType })
                {
                    _SetParameters(command, parameters);
                    act(command);
                }
            }
            finally
            {
                if (closeWhenDone)
                    connection.Dispose();
            }
        }

        private static void _SetParameters(SqlCommand command, IEnumerable<SqlParameter> parameters)
        {
            if (parameters == null) return;
            command.Parameters.AddRange(parameters.ToArray());
        }

        public static void EnsureClosed(this DbConn connection)
        {
            if (connection == null)
                return;

            // Among callers that also lock on the connection, the check and Close cannot
            // interleave. A connection inside a transaction is left open.
            lock (connection)
            {
                if (connection.IsOpen() && !connection.InTransaction())
                    connection.Close();
            }
        }

        public static void EnsureOpened(this DbConn connection)
        {
            if (connection == null)
                return;

            lock (connection)
            {
                if (!connection.IsOpen())
                    connection.Open(false, null);
            }
        }

        /// <summary>
        /// With a null connection both helpers return at once and act still runs. The close in
        /// finally also runs when act throws.
        /// </summary>
        public static void WhileOpen(this DbConn connection, Action act)
        {
            try
            {
                connection.EnsureOpened();
                act();
            }
            finally
            {
                connection.EnsureClosed();
            }
        }

        public static string TrimLength(this object current, int maxLength)
        {
            var curStr = current.ToStringOrDefault("");
            // A string exactly maxLength long is returned whole by Substring; "abcdef" with
            // maxLength 4 gives "abcd".
            return curStr.Length >= maxLength ? curStr.Substring(0, maxLength) : curStr;
        }
    }
}
