using MelneRex.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace MelneRex.Data.SqlScripts
{
    ///<summary>A standard implementation of the ISqlScriptRunner interface</summary> 
    public class SqlScriptRunner : ISqlScriptRunner
    {
        ///<summary> The directory utility used to find script files</summary> 
        private readonly IDirectoryUtility _Directory;

        ///<summary> The smallest valid script number is the minimum which is a valid script.</summary> 
        public static int MinimumValidScriptNumber => 1;

        ///<summary> The script id the runner uses in the absence of a specific value</summary> 
        public static int DefaultId => -1;

        ///<summary> The IDbConnectionFactory used to create connections to the scripts table DB</summary> 
        protected IDbConnectionFactory Factory { get; private set; }

        ///<summary> The name of the scripts table</summary> 
        public string TableName { get; private set; }

        /// <summary> Default constructor</summary>
        public SqlScriptRunner()
            : this(new DirectoryWrapper())
        { }

        /// <summary> Injection constructor</summary>
        private SqlScriptRunner(IDirectoryUtility directory)
        {
            // The directory utility is used only by LoadChangeScripts.
            _Directory = directory;
        }

        /// <summary>
        /// Creates a connection to a data base using the factory using the config name,
        /// then check the connection state. Returns TRUE if the connection is open.
        /// </summary>
        public virtual bool Connect(IDbConnectionFactory factory, string tableName = "SS_DbScript")
        {
            // Factory and TableName are set only here, so Connect must run before any other
            // member. This connection is disposed; every later call opens its own.
            Factory = factory;
            TableName = tableName;
            using (IDbConnection conn = Factory.CreateConnection())
            {
                conn.Open();
                return conn.State == ConnectionState.Open;
            }
        }

        /// <summary>Returns the last change script applied to the script database</summary>
        public int? GetCurrentScriptNumber(string scriptGroup = "Default")
            => _QueryNullableInt($"SELECT MAX(ScriptNumber) FROM {TableName} WHERE DateApplied IS NOT NULL AND ScriptGroup = @p1", scriptGroup);

        /// <summary>Returns the script number of the last script added to the database (possibly not applied yet.)</summary>
        public virtual int? GetMaxScriptNumber(string scriptGroup = "Default")
            => _QueryNullableInt($"SELECT MAX(ScriptNumber) FROM {TableName} WHERE ScriptGroup = @p1", scriptGroup);

        /// <summary>Retrieves the scripts in the given script group in an ascending order list from script numbers to script 
        /// objects. If the onlyUnapplied flag is set, then the returned list will only contain the scripts whose
        /// DateApplied field has not been set yet.</summary>
        public virtual SortedList<int, DbScript> RetrieveScripts(bool onlyUnapplied, string scriptGroup = "Default")
        {
            // A table name cannot be an SQL parameter, so TableName is formatted into the text;
            // only the group goes through @p1.
            string text = $@"SELECT ScriptId, DateApplied, ChangeScript, FileName, ScriptNumber, ScriptGroup FROM
                    {TableName} WHERE {(onlyUnapplied ? " DateApplied IS NULL AND " : string.Empty)} ScriptGroup = @p1 ORDER BY ScriptNumber ASC";

            using (Query query = new Query(Factory, text))
            {
                query.AddParameter("p1", scriptGroup, DbType.String);
                using (IDataReader rdr = query.ExecuteReader())
                {
                    SortedList < int, DbScript > ret = new SortedList<int, DbScript>();
                    // ScriptNumber is the key, so two rows with the same number in a group make
                    // Add throw. A NULL number makes the cast throw.
                    while (rdr.Read())
                        ret.Add((int)rdr.ReadInt("ScriptNumber"), ReadVersion(rdr));

                    return ret;
                }
            }
        }

        /// <summary>Creates a new script in the script database</summary>
        public virtual void Create(DbScript script)
        {
            // When @ScriptNumber equals DefaultId (-1), the next number in the group is assigned:
            // with a group maximum of 7 it becomes 8, and an empty group starts at 1.
            // SCOPE_IDENTITY then returns the new ScriptId.
            string text = string.Format(@"SET @ScriptNumber = CASE @ScriptNumber WHEN {1} THEN 
                        ISNULL((SELECT MAX(ScriptNumber) + 1 FROM {0} WHERE ScriptGroup = @ScriptGroup), 1) 
                            ELSE @ScriptNumber END; {2}INSERT INTO {0}(ScriptGroup, ScriptNumber, FileName, DateApplied, ChangeScript) VALUES
                            (@ScriptGroup, @ScriptNumber, @FileName, @DateApplied, @ChangeScript); {2}
                            SELECT SCOPE_IDENTITY();", TableName, DefaultId, Environment.NewLine);

            using (Query query = new Query(Factory, text))
            {
                query.AddParameter("@ScriptGroup", script.ScriptGroup, DbType.String);
                // InputOutput lets the number chosen by the SQL flow back into the script object.
                IDbDataParameter numberParam = query.AddParameter("@ScriptNumber", script.ScriptNumber, DbType.Int32, ParameterDirection.InputOutput);
                query.AddParameter("@FileName", script.FileName, DbType.String);
                query.AddParameter("@DateApplied", _TestDbNull(script.DateApplied), DbType.DateTime);
                // ChangeScript must not be null here, since Replace is called on it.
                var scriptParam = ScriptStringHelpers.NewNTextParameter("@ChangeScript", script.ChangeScript.Replace("INNERJOIN", "INNER JOIN"));
                query.Parameters.Add(ScriptStringHelpers.SetDbNullParameter(scriptParam));

                QueryResult result = query.ExecuteScalar();
                int outParam;

                // SCOPE_IDENTITY returns a decimal, so it is parsed through its string form. An
                // unparsable result leaves ScriptId unchanged.
                if (int.TryParse(result.Result.ToStringOrDefault(""), out outParam))
                    script.ScriptId = outParam;
                if (int.TryParse(numberParam.Value.ToStringOrDefault(""), out outParam))
                    script.ScriptNumber = outParam;
            }
        }

        /// <summary>Returns the script associated with a script number found in the script db</summary>
        /// <param name="scriptNumber"></param>
        /// <returns></returns>
        public DbScript Retrieve(int scriptNumber, string scriptGroup = "Default")
        {
            const string Query_Piece = @"SELECT ScriptId, ScriptGroup, ScriptNumber, DateApplied, ChangeScript, FileName FROM {0} WHERE ScriptNumber = @p1 AND ScriptGroup = @p2";

            string text = string.Format(Query_Piece, TableName);
            using(Query query = new Query(Factory, text))
            {
                query.AddParameter("@p1", scriptNumber, DbType.Int32);
                query.AddParameter("@p2", scriptGroup, DbType.String);

                using(var reader = query.ExecuteReader())
                {
                    // Only the first matching row is returned; with no row the method returns
                    // null.
                    while (reader.Read())
                        return ReadVersion(reader);
                }
            }
            return null;
        }

        /// <summary>Updates the DateApplied and ChangeScript fields in an existing script in the script database</summary>
        /// <param name="record"></param>
        public virtual void Update(DbScript record)
        {
            // Only DateApplied and ChangeScript change, and the row is matched by ScriptId rather
            // than by script number.
            string text = string.Format(@"UPDATE {0} SET DateApplied = @DateApplied, ChangeScript = @ChangeScript WHERE ScriptId = @ScriptId", TableName);
            using (Query query = new Query(Factory, text))
            {
                query.AddParameter("@ScriptId", record.ScriptId, DbType.Int32);
                query.AddParameter("@DateApplied", _TestDbNull(record.DateApplied), DbType.DateTime);
                query.Parameters.Add(ScriptStringHelpers.NewNTextParameter("@CHANGESCRIPT", record.ChangeScript));
                query.ExecuteVoid();
            }
        }

        /// <summary>Deletes the passed in script from its script database.</summary>
        public void Delete(DbScript script)
        {
            string text = $"DELETE FROM {TableName} WHERE ScriptId = @p1";

            using (Query query = new Query(Factory, text))
            {
                query.AddParameter("@p1", script.ScriptId, DbType.Int32);
                query.ExecuteVoid();
            }
        }

        /// <summary>Detects whether the scripts table exists or not in the configured database.</summary>
        public virtual bool TestTableExists()
        {
            // This is SQL Server catalog SQL; it only finds a user table (type 'U') in the dbo
            // schema.
            string text = $"SELECT COUNT(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{TableName}]') AND type in (N'U')";

            using (Query query = new Query(Factory, text))
                return Convert.ToInt32(query.ExecuteScalar().Result) > 0;
        }

        /// <summary>Creates the scripts table in the configured database.</summary>
        public void CreateTable(int fillToNumber = 0, string scriptGroup = "Default")
        {
            // ScriptId is the only key. ScriptNumber is not constrained unique, so numbering
            // relies on Create's MAX + 1 and the file-name check. File names over 48 characters do
            // not fit the column. The constraint name is fixed, and SQL Server requires constraint
            // names to be unique within a schema.
            string text = $@"CREATE TABLE [dbo].[{TableName}](" + Environment.NewLine +
                @"[ScriptId] [int] IDENTITY(1,1) NOT NULL," + Environment.NewLine +
                @"[ScriptNumber] [int] NOT NULL DEFAULT(0)," + Environment.NewLine +
                @"[ScriptGroup] [nvarchar](48) NOT NULL DEFAULT('')," + Environment.NewLine +
                @"[FileName] [nvarchar](48) NOT NULL," + Environment.NewLine +
                @"[DateApplied] [datetime] NULL," + Environment.NewLine +
                @"[ChangeScript] [ntext] NULL," + Environment.NewLine +
                @"CONSTRAINT [PK_DbScript] PRIMARY KEY CLUSTERED" + Environment.NewLine +
                @"([ScriptId] ASC) WITH " + Environment.NewLine +
                @"(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON [PRIMARY]";

            using (Query query = new Query(Factory, text))
                query.ExecuteVoid();

            // Fill rows have a NULL DateApplied, so RetrieveScripts(true) returns them as pending.
            FillToNumber(fillToNumber, scriptGroup);
        }

        /// <summary>Fills the given script group from its current maximum script number to the passed in number with
        /// empty scripts.</summary> 
        protected void FillToNumber(int scriptNumber = 0, string group = "Default")
        {
            const string Query_Piece = @"INSERT INTO {0}(ChangeScript, ScriptNumber, ScriptGroup, FileName) VALUES('', " +
                @"ISNULL((SELECT MAX(ScriptNumber) + 1 FROM {0} WHERE ScriptGroup = @p2), 1), @p2, 'Fill ' + @p2 + ' script number ' + STR(@p1))";

            string text = string.Format(Query_Piece, TableName);
            // One insert per step; the number stored is MAX + 1 computed in SQL, and i appears
            // only in FileName, via STR, which right-aligns it in 10 characters. On the fresh
            // table from CreateTable, 3 yields numbers 1, 2 and 3, and 0 inserts nothing.
            for(int i = 1; i <= scriptNumber; i++)
                using(Query query = new Query(Factory, text))
                {
                    query.AddParameter("@p1", i, DbType.Int32);
                    query.AddParameter("@p2", group, DbType.String);
                    query.ExecuteVoid();
                }
        }

        /// <summary>Drops the script table from the configured database.</summary>
        public virtual void DropTable()
        {
            using (Query query = new Query(Factory, $"DROP TABLE {TableName}"))
                query.ExecuteVoid();
        }

        /// <summary>Applies all the change scripts in order from the let script number we're at to the destination
        /// script number.</summary> 
        public void ApplyChangeScripts(int destinationScriptNumber, bool rollback, string scriptGroup = "Default",
            GenericHandler<ISqlScriptRunner, string> progressHandler = null)
        {
            // A destination at or below the last applied number does nothing, so this method never
            // moves a group to a lower number.
            if (_TestAlreadyAtVersion(destinationScriptNumber, scriptGroup, progressHandler))
                return;

            var all = RetrieveScripts(true, scriptGroup);
            var versions = new SortedList<int, DbScript>();
            // Only unapplied scripts numbered at or below the destination are kept, still in
            // ascending order.
            foreach (var pair in all)
                if (destinationScriptNumber >= pair.Key)
                    versions.Add(pair.Key, pair.Value);

            ApplyChangeScripts(versions, rollback, scriptGroup, progressHandler);
        }

        /// <summary>
        /// Loads all script files from the given directory which match the given script group and file
        /// extension into their respective script tables.
        /// </summary>
        public int LoadChangeScripts(string scriptDirectory, string filePrefix, string fileExtention, string scriptGroup = "Default",
            GenericHandler<ISqlScriptRunner, string> progressHandler = null)
        {
            string searchTerm = filePrefix + '*' + fileExtention.ToDotLower();

            // Count runs the loading lambda for every file in the order GetFilePaths returns them,
            // and counts only the newly created scripts.
            return _Directory.GetFilePaths(scriptDirectory, searchTerm)
                .Count(scriptFile => _LoadScript(scriptFile, filePrefix, scriptGroup, progressHandler));
        }

        /// <summary>Returns the a nullable integer query result associated with the given text and parameter value.</summary> 
        private int? _QueryNullableInt(string text, string p1Value = null)
        {
            using (IQuery query = Factory.CreateQuery(text))
            {
                // With a null value no parameter is added, so the text must then contain no @p1.
                if (p1Value != null)
                    query.AddParameter("p1", p1Value, DbType.String);

                object result = query.ExecuteScalar().Result;
                // MAX over no rows yields NULL, which maps to null; COUNT never does.
                return result != DBNull.Value ? (int?)Convert.ToInt32(result) : null;
            }
        }

        /// <summary>Returns whether the given script number has already been applied to the script table in question.</summary> 
        private bool _TestAlreadyAtVersion(int targetVersion, string scriptGroup, GenericHandler<ISqlScriptRunner, string> progressHandler)
        {
            int? currentNumber = GetCurrentScriptNumber(scriptGroup);
            // Returns false when nothing has been applied yet, or when the target is above the
            // applied number.
            if (!currentNumber.HasValue || targetVersion > currentNumber.Value)
                return false;

            string message = $"Already at ScriptNumber {currentNumber}.";
            _DelegateProgress(progressHandler, message);
            return true;
        }

        /// <summary>Loads the given script file into a DbScript object, and if that script is new, then it is associated with the
        /// script number and creates it in the script table. Returns whether the script file was previously unloaded.</summary> 
        private bool _LoadScript(string scriptFile, string filePrefix, string scriptGroup, GenericHandler<ISqlScriptRunner, string> progressHandler)
        {
            DbScript script = ParseScriptFile(scriptFile, filePrefix, scriptGroup);
            // The file name is checked across the whole table, not per group, so the same file
            // cannot be loaded into two groups.
            if(_FileNameExists(script.FileName))
                return false;

            this.Create(script);

            string loaded = $"Loaded {script.FileName}.";
            _DelegateProgress(progressHandler, loaded);

            return true;
        }

        /// <summary>Returns whether the given file name exists as a property of a script in the script table.</summary> 
        private bool _FileNameExists(string fileName)
        {
            string text = $"SELECT COUNT(*) FROM {TableName} WHERE FileName = @p1";
            var count = _QueryNullableInt(text, fileName);

            return count.HasValue && count.Value > 0;
        }

        /// <summary>Static function which converts the given file found at the given file path into a script object. Supplies
        /// the file name as well as the script's version, which can be parsed out from the file name.</summary> 
        public static DbScript ParseScriptFile(string file, string prefix, string group = "Default")
        {
            if (!File.Exists(file))
                return null;

            int? number = ParseScriptNumber(file, prefix);
            // A name without a valid number gets DefaultId, so Create assigns the next number in
            // the group.
            DbScript script = new DbScript(DefaultId, null, File.ReadAllText(file), Path.GetFileName(file), group, (int)(number.HasValue ? number : DefaultId));
            return script;
        }

        /// <summary>Parses out the script number from the portion of the file name following the prefix. Returns null
        /// if it is not a number or is smaller than the minimum valid script number.</summary> 
        public static int? ParseScriptNumber(string fileName, string prefix)
        {
            // Exactly prefix.Length characters are removed without checking what they are. For
            // example, prefix "CS" and "CS0012.sql" give 12. A name shorter than the prefix makes
            // Remove throw.
            if (!int.TryParse(Path.GetFileNameWithoutExtension(fileName).ToStringOrDefault(String.Empty).Remove(0, prefix.Length),
                out int value) || value < MinimumValidScriptNumber)
                return null;

            return value;
        }

        /// <summary>Function which returns either null or the given value, depending on the provided nullable parameter.</summary> 
        private static object _TestDbNull(DateTime? date)
            => date == null ? (object)DBNull.Value : (DateTime)date;

        /// <summary>Static function which returns a new version object filled with the information from a data table.
        /// The data table must contain the required columns for the version object.</summary> 
        public static DbScript ReadVersion(IDataReader rdr)
            => new DbScript
            {
                ScriptId = rdr.ReadInt("ScriptId").GetValueOrDefault(DefaultId),
                DateApplied = rdr.ReadDate("DateApplied"),
                ChangeScript = rdr.ReadString("ChangeScript"),
                FileName = rdr.ReadString("FileName"),
                ScriptGroup = rdr.ReadString("ScriptGroup"),
                ScriptNumber = rdr.ReadInt("ScriptNumber").GetValueOrDefault(DefaultId)
            };

        #region ApplyChangeScripts

        /// <summary>Applies the actual change scripts to the database in two stages: first, the scripts are applied and the change
        /// script text is updated. Then, associated status information is updated for the scripts which were successfully
        /// applied.
        /// Immaterial of success or failure, the state of the script table will reflect exactly which scripts
        /// were successfully applied.
        /// </summary> 
        public void ApplyChangeScripts(SortedList<int, DbScript> versions, bool rollback, string scriptGroup, 
            GenericHandler<ISqlScriptRunner, string> progressHandler)
        {
            // Read before the transaction starts; each script in the batch is validated against
            // this number.
            int? currentNumber = GetCurrentScriptNumber(scriptGroup);
            _DelegateProgress(progressHandler, _GetStartMessage(currentNumber, versions.Count, scriptGroup));
            _DelegateProgress(progressHandler, string.Empty);

            using (IDbConnection conn = Factory.CreateConnection())
            {
                // If the connection to the server automatically generates SQL info events, then subscribe to those events
                // using the given progress handler...
                _SubscribeToSqlInfo(conn, progressHandler);
                // The info handler is attached before Open so messages from the whole session are
                // forwarded.
                conn.Open();

                // All scripts and their DateApplied updates share one transaction. A failure in
                // any script also undoes every earlier script in the batch.
                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Apply the version scripts in ascending order, while applying the change scripts in the same order.
                        currentNumber = _ApplyScriptLoop(progressHandler, currentNumber, conn, versions, transaction);

                        // This message is sent before the rollback check, so it also appears when
                        // rollback is requested.
                        string stat = $@"** Successfully updated the database to ""{scriptGroup}"" ScriptNumber {currentNumber} **";
                        _DelegateProgress(progressHandler, stat);

                        // The rollback option provides a process which will leave the database unchanged,
                        // even on no exception.
                        if (_RollbackAsRequested(progressHandler, transaction, rollback))
                            return;
                    
                        // ** If the statement fails, then all scripts are supposed to fail. **
                        // Otherwise,
                        // ** If there is no exception, then commit the scripts wholesale to the database...
                        transaction.Commit();

                        _DelegateProgress(progressHandler, "Committed transaction.");
                    }
                    catch (Exception ex)
                    {
                        // The rollback happens before the rethrow, and the finally block still
                        // reports the finished state. That state is read through a new connection
                        // after the rollback.
                        _RollbackAfterException(progressHandler, transaction, ex);

                        // And re-throw the exception for the client application to deal with.
                        throw;
                    }
                    finally
                    {
                        // Write out the final vital information about state of affairs in the database...
                        _DelegateProgress(progressHandler, _GetFinishedMessage(scriptGroup));
                    }
                }
            }
        }

        /// <summary>Subscribes the given progress handler to the SQL server's info event, if the connection is
        /// to an SQL server instance connection.</summary> 
        private void _SubscribeToSqlInfo(IDbConnection conn, GenericHandler<ISqlScriptRunner, string> progressHandler)
        {
            SqlConnection sql = conn as SqlConnection;
            if (sql == null)
                return;

            sql.InfoMessage += (sender, info) => progressHandler.Invoke(this, info.Message);
        }

        /// <summary>Returns a message about the database model's final state of affairs.</summary> 
        private string _GetFinishedMessage(string scriptGroup)
        {
            const string DefaultMessage = "Finished.";
            int? currentNumber = GetCurrentScriptNumber(scriptGroup);
            return !currentNumber.HasValue ? DefaultMessage : $"Finished at ScriptNumber {currentNumber.Value}.";
        }

        /// <summary>Returns the message which informs the client how many scripts are about to be run.</summary> 
        private static string _GetStartMessage(int? currentNumber, int count, string scriptGroup)
        {
            string message = $@"Applying {count} script(s) from the ""{scriptGroup}"" script group, ";
            if (currentNumber.HasValue)
                message += "starting from ScriptNumber " + currentNumber.Value + ".";
            else
                message += "starting at the baseline.";

            return message;
        }

        /// <summary>Moves through the sorted list of script numbers, check whether it is in bounds with respect to
        /// the current script number, applies the associated change script, and advancees the script database.
        /// Returns the last current
        /// number.</summary>
        private int? _ApplyScriptLoop(GenericHandler<ISqlScriptRunner, string> progressHandler, int? currentNumber, IDbConnection conn,
            IEnumerable<KeyValuePair<int, DbScript>> scripts, IDbTransaction transaction)
        {
            try
            {
                // Apply each script in ascending order from the current script number.
                foreach (var pair in scripts)
                {
                    // Checked before executing: each script must be exactly current + 1. For
                    // example, with current 4 and scripts 5, 6, 8, scripts 5 and 6 run, then 8
                    // throws and the whole batch rolls back.
                    _TestVersionIncrement(currentNumber, pair.Value.ScriptNumber);
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        // A timeout of 0 means no limit, so long scripts are not cut off.
                        cmd.CommandTimeout = 0;
                        // The command must join the open transaction; SqlClient rejects commands
                        // on a connection with a pending local transaction otherwise.
                        cmd.Transaction = transaction;

                        currentNumber = pair.Value.ScriptNumber;
                        _DelegateProgress(progressHandler, pair.Value.ToString());

                        _ApplyChangeScript(pair, cmd);
                        // _UpdateDateApplied adds parameters to this command, which is why a new
                        // command is created for every script.
                        _UpdateDateApplied(pair, cmd);

                        _DelegateProgress(progressHandler, pair.Value.ToString());
                        _DelegateProgress(progressHandler, string.Empty);
                    }
                }
            }
            finally
            {
                // Writes the blank separator line even when a script throws.
                _DelegateProgress(progressHandler, string.Empty);
            }

            return currentNumber;
        }

        /// <summary>Tests whether the script number is a valid increment of the current number in state. Throws an exception
        /// if it its not a valid increment.</summary> 
        private static void _TestVersionIncrement(int? currentVersion, int scriptVersion)
        {
            if (_IncrementIsValid(currentVersion, scriptVersion))
                return;

            string message = _GetIncrementMessage(currentVersion, scriptVersion);
            throw new IncrementException(message);
        }

        /// <summary>Returns the message describing the error in the script number.</summary> 
        private static string _GetIncrementMessage(int? currentNumber, int targetNumber)
        {
            string curNum = currentNumber == null ? "the baseline" : "ScriptNumber " + currentNumber.Value;
            string message = String.Format("Cannot update from {0} to {1}: change scripts must increment by one version at each step.",
                curNum, targetNumber);
            return message;
        }

        /// <summary>Returns whether the change in script number is valid (under the increment by one rule.)</summary> 
        private static bool _IncrementIsValid(int? currentNumber, int targetNumber)
        {
            // From the baseline, only script number 1 is valid.
            if (currentNumber == null && targetNumber == MinimumValidScriptNumber)
                return true;

            // With a null current number, null + 1 is null, so any target other than 1 fails this
            // test.
            return currentNumber + 1 == targetNumber;
        }

        /// <summary>Applies the script in a pair to the target database, splitting the text by the SQL server go command
        /// and executing commands for each of its sub-scripts.</summary> 
        private static void _ApplyChangeScript(KeyValuePair<int, DbScript> pair, IDbCommand dbCommand)
        {
            try
            {
                // GO separates batches for client tools, not for the server, so each piece is
                // executed as its own command.
                foreach (string potential in pair.Value.ChangeScript.SplitOnGo())
                {
                    dbCommand.CommandText = potential.Trim();
                    dbCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Wrap all exceptionsin a ScriptException...
                string message = $"*** ScriptNumber {pair.Value.ScriptNumber} failed while applying its change script. ***";
                // CommandText still holds the piece that failed, which is passed along for
                // diagnosis.
                throw new ScriptException(message, dbCommand.CommandText, ex);
            }
        }

        /// <summary>Reports to the client what is going on at regular intervals throughout the script running process.</summary> 
        private void _DelegateProgress(GenericHandler<ISqlScriptRunner, string> progressHandler, string message)
        {
            if (progressHandler != null)
                progressHandler.Invoke(this, message);
        }
        
        /// <summary>Sets the DateApplied field in the version object and then updates the script table with that information.</summary> 
        private void _UpdateDateApplied(KeyValuePair<int, DbScript> pair, IDbCommand cmd)
        {
            // DateApplied is set on the in-memory object before the update. It stays set even if
            // the transaction is later rolled back.
            pair.Value.DateApplied = DateTime.Now;
            cmd.CommandText = $"UPDATE {TableName} SET DateApplied = @p1 WHERE ScriptId = @p2";

            IDbDataParameter applied = cmd.CreateParameter();
            applied.ParameterName = "@p1";
            applied.Value = pair.Value.DateApplied;
            applied.DbType = DbType.DateTime;

            cmd.Parameters.Add(applied);

            IDbDataParameter id = cmd.CreateParameter();
            id.ParameterName = "@p2";
            id.Value = pair.Value.ScriptId;
            id.DbType = DbType.Int32;
            cmd.Parameters.Add(id);

            cmd.ExecuteNonQuery();
        }

        /// <summary>After receiving an exception, reports to the client about what is happening to the script database, and rolls back the transaction.</summary> 
        private void _RollbackAfterException(GenericHandler<ISqlScriptRunner, string> progressHandler, IDbTransaction tran, Exception ex)
        {
            tran.Rollback();
            string mes = $"Rolled back after a(n) {ex.GetType().Name} produced this message:{Environment.NewLine}{ex.Message}";
            _DelegateProgress(progressHandler, mes);
        }

        /// <summary>Rolls back the transaction when the rollback option is true.</summary>
        private bool _RollbackAsRequested(GenericHandler<ISqlScriptRunner, string> progressHandler, IDbTransaction tran, bool rollback)
        {
            if (!rollback)
                return false;

            // Rolling back also undoes the DateApplied updates, while the DbScript objects keep
            // their new dates.
            tran.Rollback();
            _DelegateProgress(progressHandler, "Rolled back transaction as requested.");

            return true;
        }
        #endregion ApplyChangeScripts
    }
}
