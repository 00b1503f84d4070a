/*
 * Tests the MelneRex common library against the seeded database. It covers desktop login, company
 * lookup through the master catalog, connection-string resolution, procedure return values, row
 * helpers, retry on timeouts, change-script runs, remote messages, map links and text compression.
 * A static constructor points the registry emulation at a fresh temporary folder and writes the
 * master server there. The login and company tests find the master catalog through that registry
 * value. Tables and procedures created here get Guid-based names, and tables and company rows are
 * removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using MelneRex;
using MelneRex.Cryptography;
using MelneRex.DalroNia;
using MelneRex.Data;
using MelneRex.Data.SqlScripts;
using MelneRex.InterProcessCommunication;
using MelneRex.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The common library (MelneRex) against the SQL Server stand-in, with the desktop client's registry
    /// (Mono's registry emulation, in a temporary folder) naming the stand-in as the master server.
    /// </summary>
    public class CommonLibraryTests
    {
        static readonly string Cs = Environment.GetEnvironmentVariable("LANSALOR_DB")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=LansaLor;User ID=sa;Password=x";
        /// <summary>
        /// This is the server part of the connection string, which is written to the registry as
        /// the master server and used as the company's instance name.
        /// </summary>
        static readonly string Server = new SqlConnectionStringBuilder(Cs).DataSource;

        static CommonLibraryTests()
        {
            // The static constructor runs once, before the class is first used. A new folder name
            // each run keeps registry values from carrying over, and the path has to be set before
            // the first registry write.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N")));
            new RegistryValueReadWriter().Write(QualelixRegistryNames.LocalMachineClientKey, QualelixRegistryNames.QualelixMasterServerValue, Server);
        }

        [Fact]
        public void DesktopLoginChecksTheMasterDatabaseNamedInTheRegistry()
        {
            // VerifyLogin returns 1 for the correct password. It returns null for a password that
            // differs only in case, for TEMP, and for an unknown user.
            var login = new OP_Login(new QualelixMasterConnectionFactory(), new PasswordHasher());

            Assert.Equal(1, login.VerifyLogin("OFFICE", "Office#2024"));
            Assert.Null(login.VerifyLogin("OFFICE", "office#2024"));
            Assert.Null(login.VerifyLogin("TEMP", "Office#2024"));
            Assert.Null(login.VerifyLogin("NOBODY", "Office#2024"));
        }

        [Fact]
        public void CompanyServerIsResolvedThroughTheMasterDatabase()
        {
            // A company row is inserted into the QualelixMaster catalog on the same server, naming
            // LansaLor as its data source and this server as its instance.
            var master = new DbConn { ConnectionString = new SqlConnectionStringBuilder(Cs) { InitialCatalog = "QualelixMaster" }.ConnectionString };
            var id = Db.Insert(master, "Company", new Db.DbCol("CompanyName", "Office copy"), new Db.DbCol("ComputerName", "OFFICE-PC"),
                new Db.DbCol("DataSource", "LansaLor"), new Db.DbCol("Document_Server", "OFFICE-PC"), new Db.DbCol("ServerInstanceName", Server));
            try
            {
                // The factory gets only the company's id and names, so its query reaches LansaLor
                // through the master row to read seeded customer C1003.
                var company = new QualelixConnectionFactory(id, "Office copy", "OFFICE-PC", "LansaLor", "OFFICE-PC");

                using (var q = company.CreateQuery("SELECT Customer_Name FROM AR_Customer WHERE Customer_Number = 'C1003'"))
                    Assert.Equal("Harbour Cafe", q.ExecuteScalar().Result);
                Assert.Contains(new QualelixMasterConnectionFactory().GetCompanyFactories(), f => f.CompanyName == "Office copy");
            }
            finally
            {
                // The company row is deleted even when an assertion fails, so it doesn't appear in
                // later company lists.
                Db.Delete(master, "Company", new Db.DbCol("Company_Id", id));
            }
        }

        [Fact]
        public void ResolvedConnectionStringKeepsTheGivenOptions()
        {
            // After resolution the string must still carry the timeout of 7, pooling switched off
            // and the application name.
            var resolved = new SqlConnectionStringBuilder(new ServerNameResolver("server=" + Server +
                "; database=QualelixMaster; uid=sa; pwd=x; Application Name=Office; Connect Timeout=7; Pooling=false").ConnectionString);

            Assert.Equal((7, false, "Office"), (resolved.ConnectTimeout, resolved.Pooling, resolved.ApplicationName));
        }

        [Fact]
        public void TableAndReaderQueriesCarryTheProcedureReturnValue()
        {
            var db = DbConnectionFactory.FromConnectionString(Cs);
            // A Guid in the procedure name keeps runs from colliding, and the procedure returns 7
            // besides its rows.
            var proc = "Test_Customers_From_" + Guid.NewGuid().ToString("N");
            using (var q = db.CreateQuery("CREATE PROCEDURE " + proc + " @first int AS BEGIN SELECT Customer_Number FROM AR_Customer WHERE Customer_Id >= @first ORDER BY Customer_Id RETURN 7 END"))
                q.ExecuteVoid();

            using (var q = db.CreateQuery(proc, CommandType.StoredProcedure))
            {
                q.AddParameter("first", 3, DbType.Int32);
                // ExecuteTable gives both the rows and the return value; the rows are customers
                // from id 3 on, in id order, with C1002 then C1003 first.
                var result = q.ExecuteTable();
                Assert.Equal(new[] { "C1002", "C1003" }, result.Table.Rows.Cast<DataRow>().Select(r => (string)r["Customer_Number"]).Take(2));
                Assert.Equal(7, result.ReturnValue);
            }
            using (var q = db.CreateQuery(proc, CommandType.StoredProcedure))
            {
                q.AddParameter("first", 3, DbType.Int32);
                // The reader is read to the end before it is disposed.
                using (var reader = q.ExecuteReader())
                    while (reader.Read()) { }
                // A reader's return value is there once the reader is closed.
                Assert.Equal(7, q.Result.ReturnValue);
            }
        }

        [Fact]
        public void DbHelpersUpdateAndDeleteRows()
        {
            using (var conn = new DbConn { ConnectionString = Cs })
            {
                // The Rollback at the end undoes the insert, update and delete, so the table is
                // left as seeded.
                conn.Open(true);
                var id = Db.Insert(conn, "WS_CustomerList", new Db.DbCol("Account_Id", 2), new Db.DbCol("Customer_Id", 2), new Db.DbCol("Customer_Contact_Id", 3));
                // Update finds the row by the first column given, sets the columns after it, and
                // returns true here.
                Assert.True(Db.Update(conn, "WS_CustomerList", new Db.DbCol("CustomerList_Id", id), new Db.DbCol("Customer_Id", 4)));
                var rows = Db.GetDataTableStmt(conn, "SELECT Customer_Id FROM WS_CustomerList WHERE CustomerList_Id = @id", new Dictionary<string, object> { { "@id", id } });
                Assert.Equal(4, rows.Rows[0]["Customer_Id"]);
                Db.Delete(conn, "WS_CustomerList", new Db.DbCol("CustomerList_Id", id));
                // The id is spliced into the query text, and a count of 0 shows the row is gone
                // inside the transaction.
                Assert.Equal(0, (int)Db.GetScalarStmt(conn, "SELECT COUNT(*) FROM WS_CustomerList WHERE CustomerList_Id = " + id));
                conn.Rollback();
            }
        }

        // What SqlClient throws when a command times out (Mono's SqlClient reports a timeout on this stand-in
        // as a transport error instead, so the exception is made here).
        private static SqlException TimeoutExpired()
        {
            // Reflection reaches SqlClient's non-public SqlError constructor,
            // SqlErrorCollection.Add and SqlException.CreateException. If their signatures differ
            // in the SqlClient in use, GetConstructor or GetMethod returns null and the call
            // throws NullReferenceException.
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            var error = typeof(SqlError).GetConstructor(hidden, null, new[] { typeof(int), typeof(byte), typeof(byte), typeof(string), typeof(string), typeof(string), typeof(int), typeof(Exception) }, null)
                .Invoke(new object[] { -2, (byte)0, (byte)11, Server, "Timeout expired.", "", 0, null });
            var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", hidden).Invoke(errors, new[] { error });
            return (SqlException)typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(SqlErrorCollection), typeof(string) }, null).Invoke(null, new object[] { errors, "" });
        }

        [Fact]
        public void RetryRepeatsTimeoutsAndThrowsTheLastOne()
        {
            var attempts = 0;
            // The lambda throws while ++attempts is below 3: attempts 1 and 2 time out and attempt
            // 3 returns "done", so up to three tries are made, and waitMs 0 removes the pause
            // between them.
            Assert.Equal("done", RetryCode.ExecuteObject(() => ++attempts < 3 ? throw TimeoutExpired() : "done", waitMs: 0));

            attempts = 0;
            // When every try times out, a SqlException with Number -2 escapes after exactly three
            // attempts.
            Assert.Equal(-2, Assert.Throws<SqlException>(() => RetryCode.ExecuteObject(() => { attempts++; throw TimeoutExpired(); }, waitMs: 0)).Number);
            Assert.Equal(3, attempts);
            // ExecuteVoid follows the same rule for actions without a result.
            Assert.Throws<SqlException>(() => RetryCode.ExecuteVoid(() => throw TimeoutExpired(), waitMs: 0));
        }

        [Fact]
        public void ChangeScriptsOfAGroupAreLoadedAndAppliedInOrder()
        {
            // The scripts live in a new temporary folder and write to a uniquely named table.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "scripts-" + Guid.NewGuid().ToString("N"))).FullName;
            var table = "Test_Script_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var nl = Environment.NewLine;
            // Script 3 holds two batches split by GO lines, one creating the table and one
            // inserting row 1, while scripts 4 and 5 each insert one row.
            File.WriteAllText(Path.Combine(dir, "Portal0003.sql"), "CREATE TABLE " + table + " (Id int, Note varchar(20))" + nl + "GO" + nl + "INSERT INTO " + table + " VALUES (1, 'one')" + nl + "GO");
            File.WriteAllText(Path.Combine(dir, "Portal0004.sql"), "INSERT INTO " + table + " VALUES (2, 'two')");
            File.WriteAllText(Path.Combine(dir, "Portal0005.sql"), "INSERT INTO " + table + " VALUES (3, 'three')");
            var runner = new SqlScriptRunner();
            // The runner keeps its log in a table named after the test table plus _Log, which
            // CreateTable sets up with 2 and group Portal.
            Assert.True(runner.Connect(DbConnectionFactory.FromConnectionString(Cs), table + "_Log"));
            runner.CreateTable(2, "Portal");
            try
            {
                // The first load picks up the three Portal .SQL files, and a second load with
                // lowercase sql adds none.
                Assert.Equal(3, runner.LoadChangeScripts(dir, "Portal", "SQL", "Portal"));
                Assert.Equal(0, runner.LoadChangeScripts(dir, "Portal", "sql", "Portal"));

                var progress = new List<string>();
                // Applying up to 4 runs scripts 3 and 4 only. The test table ends with two rows,
                // the Portal group's current number is 4 while the ungrouped one is null, and
                // script 5 has no DateApplied.
                runner.ApplyChangeScripts(4, false, "Portal", (sender, message) => progress.Add(message));

                Assert.Equal(4, runner.GetCurrentScriptNumber("Portal"));
                Assert.Null(runner.GetCurrentScriptNumber());
                Assert.Contains("Finished at ScriptNumber 4.", progress);
                Assert.Equal(2, Convert.ToInt32(Db.GetScalarStmt(new DbConn { ConnectionString = Cs }, "SELECT COUNT(*) FROM " + table)));
                var scripts = runner.RetrieveScripts(false, "Portal");
                // The retrieved list also has an entry for number 2, whose file name ends in 2.
                Assert.Equal("2", scripts[2].FileName.Split(' ').Last());
                Assert.Null(scripts[5].DateApplied);
            }
            finally
            {
                // Both the log table and the test table are dropped whether or not the assertions
                // passed.
                runner.DropTable();
                Db.GetScalarStmt(new DbConn { ConnectionString = Cs }, "DROP TABLE " + table);
            }
        }

        [Fact]
        public void RemoteMessageBlanksThePasswordAndNamesTheTicketToOpen()
        {
            // A message is 22 pipe-separated fields: field 0 names the app, field 2 the command
            // and field 3 the ticket, and LoginPwdIndex holds the password.
            var fields = Enumerable.Range(0, 22).Select(i => "f" + i).ToArray();
            fields[0] = RemoteMessage.QualelixEventsAppName;
            fields[2] = RemoteMessage.QualelixEventsOpenServiceTicketCommand;
            fields[3] = "5001";
            fields[RemoteMessage.LoginPwdIndex] = "secret";
            var message = new RemoteMessage(string.Join("|", fields));

            Assert.Equal("5001", message.GetServiceTicketNumberToOpen());
            // ToString blanks the password field, and a message for another app or command yields
            // an empty ticket number.
            Assert.DoesNotContain("secret", message.ToString());
            Assert.Equal("", new RemoteMessage("QualelixSchedule|Acme|SelectCompany|5001").GetServiceTicketNumberToOpen());
        }

        [Fact]
        public void MapLinksRouteThroughEveryAddress()
        {
            // Only the first of the three addresses names a country, and the links leave that
            // country out.
            var addresses = new List<MapAddress>
            {
                new MapAddress("1 Test Rd", "", "Newtown", "NSW", "2042", "Australia"),
                new MapAddress("5 Quay Ln", "", "Sydney", "NSW", "2000"),
                new MapAddress("7 Quay Ln", "", "Sydney", "NSW", "2000")
            };

            // A Google link takes the directions path with each address escaped in turn, starting
            // with the first.
            var google = new MapWeb(MapTypes.Google, addresses).GetUrl();
            Assert.StartsWith("https://www.google.com/maps/dir/" + Uri.EscapeDataString(addresses[0].ToString()) + "/", google);
            Assert.DoesNotContain("Australia", google);
            // A Yahoo link puts the last address as destination d and the middle ones as numbered
            // waypoints, starting at w0.
            var yahoo = new MapWeb(MapTypes.Yahoo, addresses).GetUrl();
            Assert.Contains("&d=" + Uri.EscapeDataString(addresses[2].ToString()), yahoo);
            Assert.Contains("&w0=" + Uri.EscapeDataString(addresses[1].ToString()), yahoo);
            // A map with no addresses gives an empty link.
            Assert.Equal("", new MapWeb(MapTypes.Bing).GetUrl());
        }

        [Fact]
        public void DeflaterRoundTripsText()
        {
            // The text is fifty repeats of one sentence plus a non-ASCII character; compression
            // must shrink it below a quarter of its length, and decompression must restore that
            // character.
            var text = string.Concat(Enumerable.Repeat("Invoice 100002 paid in full. ", 50)) + "é";
            var packed = Deflater.CompressStr(text);

            Assert.True(packed.Length < text.Length / 4);
            Assert.Equal(text, Deflater.DecompressStr(packed));
        }
    }
}
