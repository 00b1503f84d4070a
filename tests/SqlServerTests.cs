using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Authentication;
using MelneRex;
using MelneRex.Cryptography;
using MelneRex.Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The project's data code against the SQL Server stand-in (stubs/SqlServer/run.sh start) and its demo data.
    /// </summary>
    public class SqlServerTests
    {
        static readonly string Cs = Environment.GetEnvironmentVariable("LANSALOR_DB")
            ?? "Data Source=127.0.0.1,1433;Initial Catalog=LansaLor;User ID=sa;Password=x";

        [Fact]
        public void SeededWebUserLogsInOnlyWithItsPassword()
        {
            var auth = new AuthenticationDataService(new AuthenticationDbConnectionFactory(Cs), new EmployeeCompanySettings(), new PasswordHasher());
            var user = new AppUser { Account_Name = "demo@example.com", Account_PWD = "Demo#2024" };

            Assert.True(auth.Authenticate(user));
            Assert.Equal(1, user.Account_ID);
            Assert.Equal("C1001", user.Customer_Number);
            Assert.Equal("Jane Citizen", user.Full_Name);
            Assert.False(auth.Authenticate(new AppUser { Account_Name = "demo@example.com", Account_PWD = "demo#2024" }));
        }

        [Fact]
        public void QueryAndDbHelpersReadAndWriteRows()
        {
            using (var q = DbConnectionFactory.FromConnectionString(Cs).CreateQuery("SELECT @name = Account_Name FROM WS_Account WHERE Account_Id = @id"))
            {
                q.AddParameter("id", 2, DbType.Int32);
                var name = q.AddParameter("name", null, DbType.String, ParameterDirection.Output, 256);
                q.ExecuteVoid();
                Assert.Equal("master@example.com", name.Value);
            }
            // The procedure refuses an account that does not exist.
            Assert.Equal(1, Db.ExecuteProc(new DbConn { ConnectionString = Cs }, "WS_Account_Password_Add",
                new Dictionary<string, object> { { "@Account_Id", -1 }, { "@Salt", "c2FsdA==" }, { "@Hash", "aGFzaA==" }, { "@Must_Be_Active", true } }));

            const string linked = "SELECT COUNT(*) FROM WS_CustomerList WHERE Account_Id = 1 AND Customer_Id = 4";
            using (var conn = new DbConn { ConnectionString = Cs })
            {
                conn.Open(true);
                var id = Db.Insert(conn, "WS_CustomerList", new Db.DbCol("Account_Id", 1), new Db.DbCol("Customer_Id", 4), new Db.DbCol("Customer_Contact_Id", 2));
                Assert.True(id > 3);
                Assert.Equal(4, Db.Select(conn, "WS_CustomerList", new Db.DbCol("CustomerList_Id", id), new[] { new Db.DbCol("Customer_Id") }).Rows[0]["Customer_Id"]);
                Assert.Equal(1, (int)Db.GetScalarStmt(conn, linked));
                conn.Rollback();
            }
            Assert.Equal(0, (int)Db.GetScalarStmt(new DbConn { ConnectionString = Cs }, linked));
        }

        [Fact]
        public void InvoiceViewQueryReturnsTypedRows()
        {
            LansaLor.DependencyResolution.IoC.Initialize();
            var rows = new DataTable();
            LansaLor.SWSBill.Invoices.FetchView("100002", rows.Load);

            Assert.Equal(2, rows.Rows.Count);
            var row = rows.Rows[0];
            Assert.Equal(242m, (decimal)row["Invoice_Amount"]);
            Assert.Equal(30, (int)row["Days_Net_Due"]);
            Assert.Equal("11/01/2026-11/30/2026", (string)row["Service_Date_Range"]);
            Assert.Equal("", (string)row["Mail_Company_Name"]);
            Assert.Equal(0m, (decimal)row["Pending_Payment"]);
            Assert.Equal(new DateTime(2026, 12, 1), (DateTime)row["Invoice_Due_Date"]);
        }
    }
}
