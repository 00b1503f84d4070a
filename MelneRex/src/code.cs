/*
 * Provides the shared plumbing for a SQL Server data layer plus small diagnostic and utility
 * helpers. Db builds parameterized INSERT, SELECT, UPDATE and DELETE text from DbCol name/value
 * pairs, and also runs stored procedures and free SQL text against a DbConn. Each Db method opens
 * the connection only if it was closed and closes it afterwards only in that case, so a caller can
 * hold one connection and transaction open across several calls. SqlExceptions come back wrapped
 * with the SQL text or procedure name attached. Deflater round-trips bytes and UTF-8 strings
 * through raw Deflate, ErrorMessageBuilder writes diagnostic reports into a StringBuilder using
 * the AppendLine extension from ExtensionMethods, and Logger appends lines to text files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.IO.Compression;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.Reflection;
using System.Linq;

namespace MelneRex
{
    /// <summary>
    /// Every database method follows the same steps: open the connection if it is closed and note
    /// that in localConn, bind a SqlCommand to dbConn.Connection and dbConn.Transaction, run it
    /// through RetryCode, and in finally close the connection only if this call opened it.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// The column name is used twice: as the column identifier in the generated SQL and, with
        /// "@" in front, as the parameter name. It must therefore be valid as both.
        /// </summary>
        public class DbCol
        {
            private string _name;
            public string Name { get { return _name; } set { _name = value; } }
            private object _obj;
            public object Obj { get { return _obj; } set { _obj = value; } }

            /// <summary>
            /// Obj stays null with this constructor; that fits Select's column list, where only
            /// names are read.
            /// </summary>
            public DbCol(string name)                 { _name = name; }
            public DbCol(string name, object obj)     { _name = name; _obj = obj; }
        }

        /// <summary>
        /// Returns the identity value generated by the insert, or 0 when none was generated.
        /// </summary>
        public static int Insert(DbConn dbConn, string tabName, params DbCol[] cols)
        {
            int id = 0;
            string cs = "", vs= "", sqlStmt;
            bool localConn = false;
            // For columns A and B this loop gives cs "A, B, " and vs "@A, @B, ". The trailing ", "
            // is cut off below. With no columns, Length-2 is negative and Substring throws before
            // any connection is opened.
            foreach(var dbCol in cols) {
                cs += dbCol.Name + ", ";
                vs += "@" + dbCol.Name + ", ";
            }
            cs = cs.Substring(0, cs.Length-2);
            vs = vs.Substring(0, vs.Length-2);
            // SCOPE_IDENTITY reads only the identity produced in this batch's scope. ISNULL turns
            // "no identity" into 0, so the unboxing cast below never sees DBNull.
            sqlStmt = string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT ISNULL(CAST(SCOPE_IDENTITY() AS INT), 0) AS NewId;", tabName, cs, vs);
            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }

                // Passing the transaction enlists the command in whatever transaction the caller
                // has started on the shared connection.
                var cmd = new SqlCommand(sqlStmt, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.Text;
                for (int i = 0; i < cols.Length; i++) {
                    cmd.Parameters.AddWithValue("@" + cols[i].Name, cols[i].Obj);
                }

                // The INSERT produces no result set, so ExecuteScalar returns NewId from the
                // SELECT. The unboxing cast needs exactly an int, which the CAST in the SQL
                // guarantees.
                id = (int) RetryCode.ExecuteObject(() => cmd.ExecuteScalar());
            }
            catch (SqlException ex) {
                // ThrowWithSql always throws. The following throw only satisfies flow analysis,
                // which cannot see that ThrowWithSql never returns.
                ThrowWithSql(ex, sqlStmt);
                throw;
            }
            finally {
                // Runs on success and on failure alike, and leaves a caller-opened connection and
                // its transaction untouched.
                if (localConn) dbConn.Close();
            }
            return id;
        }

        public static DataTable Select(DbConn dbConn, string tabName, DbCol whereCol, DbCol[] selCols)
        {
            string cs = "", sqlStmt;
            foreach(var col in selCols)
                cs += col.Name + ", ";
            cs = cs.Substring(0, cs.Length-2);
            sqlStmt = string.Format("SELECT {0} FROM {1} WHERE ({2}); ", cs, tabName, whereCol.Name + " = @" + whereCol.Name);

            SqlCommand cmd = null;
            SqlDataAdapter sda;
            DataSet ds = null;
            bool localConn = false;
            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }
                cmd = new SqlCommand(sqlStmt, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@" + whereCol.Name, whereCol.Obj);
                sda = new SqlDataAdapter(cmd);
                ds = new DataSet();

                // Fill keeps a connection open if it was already open, so localConn still decides
                // who closes it.
                RetryCode.ExecuteVoid(() => sda.Fill(ds));
            }
            catch (SqlException ex) {
                ThrowWithSql(ex, sqlStmt);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            // Fill creates a table even when no row matches, so a miss yields an empty DataTable
            // with the selected columns rather than an error.
            return ds.Tables[0];
        }

        public static bool Update(DbConn dbConn, string tabName, DbCol whereCol, params DbCol[] setCols)
        {
            string cs = "", sqlStmt;
            foreach(var col in setCols)
                cs += col.Name + " = @" + col.Name + ", ";
            cs = cs.Substring(0, cs.Length-2);
            sqlStmt = string.Format("UPDATE {0} SET {1} WHERE ({2}); ", tabName, cs, whereCol.Name + " = @" + whereCol.Name);
            bool localConn = false;

            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }

                SqlCommand cmd = new SqlCommand(sqlStmt, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@" + whereCol.Name, whereCol.Obj);
                for (var i = 0; i < setCols.Length; i++) {
                    cmd.Parameters.AddWithValue("@" + setCols[i].Name, setCols[i].Obj);
                }

                RetryCode.ExecuteVoid(() => cmd.ExecuteNonQuery());
            }
            catch (SqlException ex) {
                ThrowWithSql(ex, sqlStmt);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            // The affected-row count from ExecuteNonQuery is discarded, so true is returned even
            // when nothing matched; failures arrive only as exceptions.
            return true;
        }

        /// <summary>
        /// Removes every row whose whereCol column equals whereCol.Obj; how many rows were removed
        /// is not reported.
        /// </summary>
        public static void Delete(DbConn dbConn, string tabName, DbCol whereCol)
        {
            string sqlStmt = string.Format("DELETE FROM {0} WHERE ({1}); ", tabName, whereCol.Name + " = @" + whereCol.Name);
            bool localConn = false;

            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }

                SqlCommand cmd = new SqlCommand(sqlStmt, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@" + whereCol.Name, whereCol.Obj);
                RetryCode.ExecuteVoid(() => cmd.ExecuteNonQuery());

            }
            catch (SqlException ex) {
                ThrowWithSql(ex, sqlStmt);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            return;
        }

        // Given a List of ints, turn it into an XML string for a stored procedure
        //
        public static string GetXmlFromList(string rootName, string elementName, string attrName, List<int> nL)
        {
            // For the list {3, 7} with names Ids, Id and v, this yields an XML declaration
            // followed by <Ids><Id v="3" /><Id v="7" /></Ids>. An empty list gives just <Ids />.
            string xmlData = null;
            using (var stringWriter = new StringWriter())
            {
                var settings = new XmlWriterSettings {Encoding = Encoding.UTF8};
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement(rootName);
                    foreach (var n in nL)
                    {
                        writer.WriteStartElement(elementName);
                        writer.WriteAttributeString(attrName, n.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
                // The StringWriter is read only after the XmlWriter has been closed and disposed,
                // so all of its buffered output has been flushed into it.
                xmlData = stringWriter.ToString();
            }
            return xmlData;
        }

        // Given a List of strings, turn it into an XML string for a stored procedure
        //
        public static string GetXmlFromList(string rootName, string elementName, string attrName, List<string> nL)
        {
            // Each string appears twice, as an attribute and as element text. For "a" with names
            // Items, Item and v, the element is <Item v="a">a</Item>.
            string xmlData = null;
            using (var stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement(rootName);
                    foreach (var n in nL)
                    {
                        writer.WriteStartElement(elementName);
                          writer.WriteAttributeString(attrName, n);
                          writer.WriteValue(n);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                xmlData = stringWriter.ToString();
            }
            return xmlData;
        }

        /// <summary>
        /// Returns the procedure's RETURN value. Values in outParms act only as type markers on the
        /// way in and are replaced by the procedure's output values on the way out.
        /// </summary>
        public static int ExecuteProc(DbConn dbConn, string procName, Dictionary<string, object> inParms, Dictionary<string, object> outParms = null)
        {
            // return value of proc
            int status = 0;
            bool localConn = false;

            try {
            if (!dbConn.IsOpen()) {
                dbConn.Open();
                localConn = true;
            }

            // build sql command
            var cmd = new SqlCommand(procName, dbConn.Connection, dbConn.Transaction);
            // Input types are inferred by AddWithValue from each .NET value.
            cmd.CommandType = CommandType.StoredProcedure;
            if (inParms != null) {
                foreach(var key in inParms.Keys) {
                    cmd.Parameters.AddWithValue(key, inParms[key]);
                }
            }

            // We're expecting specific data types for outputs, so don't use AddWithValue here
            if (outParms != null) {
                foreach(var key in outParms.Keys) {
                    SqlParameter outParam = new SqlParameter();
                    outParam.ParameterName = key;
                    outParam.Direction = ParameterDirection.Output;
                    // A string marker maps to VarChar with size 32000, and an int marker maps to
                    // Int. Any other marker throws InvalidOperationException. That exception is
                    // not a SqlException, so it passes the catch unwrapped, while finally still
                    // closes a local connection.
                    if (outParms[key] is string) {
                        outParam.SqlDbType = SqlDbType.VarChar;
                        outParam.Size = 32000;
                    }
                    else if (outParms[key] is int) {
                        outParam.SqlDbType = SqlDbType.Int;
                        outParam.Size = 4;
                    }
                    else {
                        throw new InvalidOperationException("Invalid data type in outValues");
                    }
                    cmd.Parameters.Add(outParam);
                }
            }

            // execute proc
            SqlParameter returnparm = new SqlParameter();
            // The return-value parameter is added after the others. Its name is looked up again
            // below to read the result.
            returnparm.ParameterName = "@ReturnValue";
            returnparm.Direction = ParameterDirection.ReturnValue;
            returnparm.SqlDbType = SqlDbType.Int;
            cmd.Parameters.Add(returnparm);
            RetryCode.ExecuteVoid(() => cmd.ExecuteNonQuery());

            // grab return value
            status = (int) cmd.Parameters["@ReturnValue"].Value;

            // grab output values
            if (outParms != null) {
                // Loops over the command's parameters rather than the dictionary, so the
                // dictionary can be written to. A SQL NULL output comes back as DBNull.Value, not
                // null.
                foreach (SqlParameter param in cmd.Parameters) {
                    if (param.Direction == ParameterDirection.Output || param.Direction == ParameterDirection.InputOutput) {
                        outParms[param.ParameterName] = param.Value;
                    }
                }
            }
            }
            catch (SqlException ex)
            {
                ThrowWithSql(ex, procName);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            return status;
        }

        /// <summary>
        /// Runs arbitrary SQL text with optional parameters and returns only the first result set
        /// that Fill produced; any further tables are dropped.
        /// </summary>
        public static DataTable GetDataTableStmt(DbConn dbConn, string sql, Dictionary<string, object> inParms = null)
        {
            SqlCommand cmd = null;
            SqlDataAdapter sda;
            DataSet ds = null;
            bool localConn = false;
            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }
                cmd = new SqlCommand(sql, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.Text;
                // Dictionary keys become parameter names exactly as given, so they must match the
                // placeholders in the SQL text.
                if (inParms != null) {
                    foreach (var key in inParms.Keys) {
                        cmd.Parameters.AddWithValue(key, inParms[key]);
                    }
                }
                sda = new SqlDataAdapter(cmd);
                ds = new DataSet();

                RetryCode.ExecuteVoid(() => sda.Fill(ds));
            }
            catch (SqlException ex) {
                ThrowWithSql(ex, sql);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// inParms is required here: there is no null check, and a null dictionary throws
        /// NullReferenceException, which passes the catch unwrapped.
        /// </summary>
        public static DataTable GetDataTableProc(DbConn dbConn, string procName, Dictionary<string, object> inParms)
        {
            SqlCommand cmd = null;
            SqlDataAdapter sda;
            DataSet ds = null;
            bool localConn = false;
            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }
                cmd = new SqlCommand(procName, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (var key in inParms.Keys) {
                    cmd.Parameters.AddWithValue(key, inParms[key]);
                }
                sda = new SqlDataAdapter(cmd);
                ds = new DataSet();

                RetryCode.ExecuteVoid(() => sda.Fill(ds));
                
            }
            catch (SqlException ex) {
                ThrowWithSql(ex, procName);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the first column of the first row. That is null when the query returns no rows
        /// and DBNull.Value when the value is SQL NULL.
        /// </summary>
        public static object GetScalarStmt(DbConn dbConn, string sql, Dictionary<string, object> inParms = null)
        {
            object obj = null;
            bool localConn = false;
            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }

                SqlCommand cmd = new SqlCommand(sql, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.Text;
                if (inParms != null) {
                    foreach(var key in inParms.Keys) {
                        cmd.Parameters.AddWithValue(key, inParms[key]);
                    }
                }

                obj = RetryCode.ExecuteObject(() => cmd.ExecuteScalar());
            }
            catch (SqlException ex) {
                ThrowWithSql(ex, sql);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            return obj;
        }

        /// <summary>
        /// Same scalar rules as GetScalarStmt, applied to a stored procedure's first result set.
        /// </summary>
        public static object GetScalarProc(DbConn dbConn, string procName, Dictionary<string, object> inParms = null)
        {
            object obj = null;
            bool localConn = false;
            try {
                if (!dbConn.IsOpen()) {
                    dbConn.Open();
                    localConn = true;
                }

                SqlCommand cmd = new SqlCommand(procName, dbConn.Connection, dbConn.Transaction);
                cmd.CommandType = CommandType.StoredProcedure;
                if (inParms != null) {
                    foreach(var key in inParms.Keys) {
                        cmd.Parameters.AddWithValue(key, inParms[key]);
                    }
                }

                obj = RetryCode.ExecuteObject(() => cmd.ExecuteScalar());
            }
            catch (SqlException ex) {
                ThrowWithSql(ex, procName);
                throw;
            }
            finally {
                if (localConn) dbConn.Close();
            }
            return obj;
        }

        /// <summary>
        /// Gives a year-first timestamp with 24-hour time and milliseconds.
        /// </summary>
        public static string FormatDt(DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public static string FormatDtShort(DateTime d)
        {
            return d.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Always throws. The new exception's message is "SQL for Exception:" followed by the SQL
        /// text. The original is kept as InnerException, so callers catch a plain Exception, and
        /// BuildExceptionInfo still finds the SQL errors when it walks the inner chain.
        /// </summary>
        private static void ThrowWithSql(Exception ex, string sql)
        {
            string errorSql = "SQL for Exception:\r\n" + sql + "\r\n";
            throw new Exception(errorSql, ex);
        }
    }

    /// <summary>
    /// Uses raw Deflate without gzip or zlib headers, so the output must be read back with a
    /// raw-deflate decoder such as DecompressMs.
    /// </summary>
    public static class Deflater
    {
        public static byte[] CompressStr(string str)
        {
            // UTF-8 is used here and in DecompressStr, so a string survives the round trip
            // unchanged.
            var bufferMs = new MemoryStream(Encoding.UTF8.GetBytes(str));
            return CompressMs(bufferMs);
        }

        public static byte[] CompressBa(byte[] ba)
        {
            var bufferMs = new MemoryStream(ba);
            return CompressMs(bufferMs);
        }

        public static byte[] CompressMs(MemoryStream inMs)
        {
            var compressedMs = new MemoryStream();
            // Disposing the DeflateStream writes the final compressed block. ToArray still works
            // after the MemoryStream has been closed, which is why it is called after the using
            // block.
            using (var stream = new DeflateStream(compressedMs, CompressionMode.Compress))
            {
                // CopyTo starts at the input's current position. The streams built by CompressStr
                // and CompressBa start at 0, but a caller-supplied stream that has already been
                // read to its end compresses nothing.
                inMs.CopyTo(stream);
            }
            return compressedMs.ToArray();
        }

        public static string DecompressStr(byte[] inBa)
        {
            var bufferMs = DecompressMs(inBa);
            byte[] outBa = bufferMs.ToArray();
            return Encoding.UTF8.GetString(outBa);
        }

        public static byte[] DecompressBa(byte[] inBa)
        {
            var bufferMs = DecompressMs(inBa);
            return bufferMs.ToArray();
        }

        public static MemoryStream DecompressMs(byte[] inBa)
        {
            var compressedMs = new MemoryStream(inBa);
            var bufferMs = new MemoryStream();
            using (var stream = new DeflateStream(compressedMs, CompressionMode.Decompress))
            {
                stream.CopyTo(bufferMs);
            }
            // The returned stream is positioned at its end. ToArray ignores position, but a reader
            // must set Position to 0 first.
            return bufferMs;
        }
    }

    public static class ErrorMessageBuilder
    {
        public static void BuildExceptionHeader(
            StringBuilder builder, 
            DateTime started, 
            string source, 
            string version, 
            bool lookupUserPrincipalOnDomain = true)
        {
            // With two or more arguments, this call binds to the params AppendLine extension,
            // which joins the tokens on one line.
            builder.AppendLine("Source: ", source, " ", version);
            builder.AppendLine("DateTime: ", started.ToString("MM/dd/yyyy @ HH:mm:ss tt"));
            builder.AppendLine("Machine Name: ", Environment.MachineName);
            builder.AppendLine(_TryGetUserInfo(lookupUserPrincipalOnDomain));
            builder.AppendLine("OS Version: ", Environment.OSVersion);
            builder.AppendLine("64bit OS: ", Environment.Is64BitOperatingSystem);
            builder.AppendLine(".Net Version: ", Environment.Version);
            builder.AppendLine("AppData Path: ", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        // include a stack trace back if you don't hand this exception a stack trace from an exception
        public static void BuildExceptionInfo(StringBuilder builder, Exception ex, bool includeStacktraceBack = false)
        {
            // For each exception in the inner chain, this appends its Data entries, its SQL errors
            // and its ToString text, then recurses. The recursive call uses the default false, so
            // the stack trace back is written once, at the end.
            try
            {
                _AppendExceptionData(builder, ex);
                _AppendSqlErrors(builder, ex);

                builder.AppendLine(ex.ToString());

                // The finally block still runs after this early return, so the stack trace back is
                // appended whether or not there is an inner exception.
                if (ex.InnerException == null) return;

                builder.AppendLine();
                builder.AppendLine("-- Inner Exception --");
                BuildExceptionInfo(builder, ex.InnerException);
            }
            finally
            {
                if (includeStacktraceBack) builder.AppendLine().AppendLine("  -- Stack Trace Back --  ").AppendLine(Environment.StackTrace);
            }
        }

        private static void _AppendSqlErrors(StringBuilder builder, Exception ex)
        {
            var sqlException = ex as SqlException;
            if (sqlException == null) 
                return;

            builder.AppendLine();

            // AppendFormat adds no line break of its own, so {5} supplies Environment.NewLine and
            // each SqlError ends up on its own line.
            foreach (SqlError error in sqlException.Errors)
                builder.AppendFormat(
                    "Server: {0} - Procedure:{1} - Number:{2} - LineNumber:{3} - Message:{4}{5}",
                    error.Server, error.Procedure, error.Number, error.LineNumber, error.Message, Environment.NewLine);
        }

        private static void _AppendExceptionData(StringBuilder builder, Exception ex)
        {
            // Exceptions without Data entries add nothing, not even the heading.
            if (ex.Data.Keys.Count == 0)
                return;

            builder.AppendLine();
            builder.AppendLine("Exception Data:");

            foreach (var key in ex.Data.Keys)
                builder.AppendLine(key + ": " + ex.Data[key]);
        }

        public static void BuildModuleList(StringBuilder builder)
        {
            builder.AppendLine("Module List:");

            try
            {
                // Assemblies are sorted by full name so the list reads the same way each time.
                var assemblies =
                    from assembly in AppDomain.CurrentDomain.GetAssemblies()
                    orderby assembly.FullName
                    select assembly;

                foreach (var assembly in assemblies)
                {
                    // Dynamic assemblies have no file behind them, and Location throws
                    // NotSupportedException for them, so they are skipped.
                    if (assembly.IsDynamic)
                        continue;

                    builder.AppendLine(Path.GetFileName(assembly.Location) + "  " + assembly.GetName().Version + "  " +
                                      File.GetCreationTime(assembly.Location) + "  " + Path.GetDirectoryName(assembly.Location));
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the listing with a one-line note. Lines already written stay in
                // the builder.
                builder.AppendLine(ex.GetType() + " occurred listing modules: " + ex.Message);
            }
        }

        private static string _TryGetUserInfo(bool lookupUserPrincipalOnDomain)
        {
            var userInfo = "User Domain \\ User Name: " + Environment.UserDomainName + "\\" + Environment.UserName;
            if (lookupUserPrincipalOnDomain) return TryGetUserPrincipal(userInfo);

            return userInfo;
        }

        private static string TryGetUserPrincipal(string info)
        {
            try
            {
                var uPrincipal = UserPrincipal.FindByIdentity(
                    new PrincipalContext(ContextType.Domain), Environment.UserName);

                // A lookup that finds no principal returns the plain info unchanged.
                return uPrincipal == null ? info :
                    info + Environment.NewLine +
                        "User Display Name: " + uPrincipal.DisplayName + Environment.NewLine +
                        "User Email Address: " + uPrincipal.EmailAddress;
            }
            catch (Exception) 
            {
                // Any exception, such as no reachable domain, also returns the plain info, so
                // building a report never fails here.
                return info;
            }  
        }
    }
    public static class ExtensionMethods
    {
        /// <summary>
        /// Converts any object to a string using .ToString(), trims white-space and converts empty objects 
        /// to the supplied default value.
        /// </summary>
        /// <param name="current">Object to convert to string</param>
        /// <param name="defaultValue">Value to use if Object is null or empty</param>
        public static string ToStringOrDefault(this object current, string defaultValue = "")
        {
            if (current == null) return defaultValue;

            // Whitespace-only text counts as empty; for example, "  " with the default yields "".
            var trimmed = current.ToString().Trim();
            return string.IsNullOrEmpty(trimmed) ? defaultValue : trimmed;
        }

        /// <summary>
        /// Returns decimal rounded to two decimal places
        /// </summary>
        public static decimal AsMoney(this decimal current)
        {
            // Math.Round with no mode rounds halves to even: 2.345 becomes 2.34 and 2.355 becomes
            // 2.36.
            return Math.Round(current, 2);
        }

        public static bool IntAsBool(this int current)
        {
            // Only positive values are true; 0 and negatives are false.
            return current > 0;
        }

        public static string AsMoneyString(this decimal current)
        {
            // 1234.5 gives "1,234.50" and 0.5 gives "0.50", because the "0.00" part forces the
            // leading zero and both decimals.
            return current.AsMoney().ToString("#,###,###,##0.00");
        }

        public static string FormatCountAsLabel(this int count, string singularLabel, string pluralLabel, string format = "#,###,###,##0")
        {
            // 1 gives "1 item", 0 gives "0 items" and 1500 gives "1,500 items".
            return count == 1 
                ? "1 " + singularLabel 
                : count.ToString(format) + " " + pluralLabel;
        }

        public static StringBuilder AppendLine(this StringBuilder current, params object[] lineTokens)
        {
            // Each token goes through Append(object), so a null token appends nothing. The builder
            // is returned so calls can be chained.
            foreach (var arg in lineTokens) current.Append(arg);
            current.AppendLine();
            return current;
        }

        public static void DisposeIfNotNull(this IDisposable current)
        {
            if (current == null) return;
            current.Dispose();
        }

        public static Exception AddData(this Exception current, string dataKey, object dataValue)
        {
            // Data.Add throws on a duplicate key, so an existing key is overwritten instead.
            // Returning the exception allows "throw ex.AddData(...)".
            if (!current.Data.Contains(dataKey))
                current.Data.Add(dataKey, dataValue);
            else
                current.Data[dataKey] = dataValue;

            return current;
        }

        public static void IfNotNull<TCurrent>(this TCurrent current, Action<TCurrent> act)
            where TCurrent : class
        {
            if (current == null) return;

            act(current);
        }

        public static double BytesToMegabytes(this long bytes)
        {
            // The division is done in float and then widened to double: 5242880 gives 5.0.
            return bytes/1024f/1024f;
        }

        public static Int64 MegaBytesToBytes(this double megaBytes)
        {
            // 1.5 gives 1572864. Convert.ToInt64 rounds to the nearest integer and throws
            // OverflowException when the result is beyond the Int64 range.
            return Convert.ToInt64(megaBytes*Math.Pow(1024, 2));
        }
    }
    /// <summary>
    /// Logs strings to a log file well away from all mortals. Only useful for debugging. 
    /// Write should fail silently.
    /// </summary>
    public static class Logger
    {
        public static bool Log(string str)
        {
            // Logging is opt-in: the text is written only if Logger.txt already exists on the
            // desktop. Otherwise the method returns false.
            string logPathDsk = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"\Logger.txt";
            if (!File.Exists(logPathDsk))
                return false;       // Fail silently

            if (string.IsNullOrEmpty(str))
                return true;

            using (var sw = new StreamWriter(logPathDsk, true)) {
                sw.Write(DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss.ffff-"));
                // CRLF pairs become two spaces so each entry stays on one line; a lone LF is left
                // as is.
                sw.WriteLine(str.Replace("\r\n", "  "));
            }
            return true;
        }
        /// <summary>
        /// Writes to a log file.
        /// </summary>
        /// <param name="filename">Name of file to write log information to</param>
        /// <param name="logText">String to write into file</param>
        /// <returns>Null with no problem or the Exception object with a problem</returns>
        public static Exception Log(string filename, string logText, PrefixOption prefixOpt = PrefixOption.DateTime)
        {
            // Whitespace-only text is also skipped and reported as success.
            if (string.IsNullOrWhiteSpace(logText))
                return null;            // Nothing to log, no errors
            try
            {
                string prefix;
                switch (prefixOpt)
                {
                    case PrefixOption.DateTime:
                        // Produces a prefix such as "yyyy/MM/dd-HH:mm:ss.fff: " filled with the
                        // current local time; the Time option keeps only the clock part.
                        prefix = string.Format("{0:yyyy/MM/dd-HH:mm:ss.fff}: ", DateTime.Now);
                        break;
                    case PrefixOption.Time:
                        prefix = string.Format("{0:HH:mm:ss.fff}: ", DateTime.Now);
                        break;
                    // Also catches any undefined PrefixOption value, which gets no prefix.
                    default: // None
                        prefix = string.Empty;
                        break;
                }
                // Creates missing parent folders and does nothing if they exist. A bare file name
                // has an empty directory part, which makes CreateDirectory throw, and that
                // exception is returned like any other.
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                using (var sw = new StreamWriter(filename, true))
                {
                    sw.AutoFlush = true;
                    sw.WriteLine(prefix + logText);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are returned rather than thrown, so callers must check for a non-null
                // result.
                return ex;
            }
            return null;        // Success, return null
        }

        public enum PrefixOption
        {
            None = 0,
            DateTime = 1,
            Time = 2
        }
    }
}
