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
            var rows = new DataTable();
            using (var cmd = new SqlCommand(InvoiceView, new SqlConnection(Cs)))
            {
                cmd.Parameters.AddWithValue("Invoice_Number", "100002");
                new SqlDataAdapter(cmd).Fill(rows);
            }

            Assert.Equal(2, rows.Rows.Count);
            var row = rows.Rows[0];
            Assert.Equal(242m, (decimal)row["Invoice_Amount"]);
            Assert.Equal(30, (int)row["Days_Net_Due"]);
            Assert.Equal("11/01/2026-11/30/2026", (string)row["Service_Date_Range"]);
            Assert.Equal("", (string)row["Mail_Company_Name"]);
            Assert.Equal(0m, (decimal)row["Pending_Payment"]);
            Assert.Equal(new DateTime(2026, 12, 1), (DateTime)row["Invoice_Due_Date"]);
        }

        /// <summary>The portal's invoice view query (009 SWSBill/Invoices.FetchView).</summary>
        const string InvoiceView = @"SELECT cu.Customer_Number AS Customer_Number, Print_Customer_Number, i.Type_JSCO, i.Invoice_Number, i.Invoice_Date,
Invoice_Amount = i.Amount, Invoice_Credit = i.Credit, Invoice_Payment = i.Payment, Invoice_Net_Due = i.Net_Due,
Invoice_Tax_Amount = i.Tax_Amount + i.GST_Tax_Amount, i.PO_Number, i.Memo, Invoice_Description = id.Description,
job.Job_Code, tr.Days_Net_Due AS Days_Net_Due, i.Aging_Date, Date_Type = tr.DateType,
Company_Name = aa.CompanyName, Company_Address_1 = aa.Address1, Company_Address_2 = aa.Address2, Company_Address_3 = aa.Address3, Company_Phone = aa.Phone1,
Company_Phone2 = aa.Phone2, Mail_Company_Name = ISNULL(aa.MailCompanyName,''), Mail_Company_Address_1 = ISNULL(aa.MailAddress1,''), 
Mail_Company_Address_2 = ISNULL(aa.MailAddress2,''), Mail_Company_Address_3 = ISNULL(aa.MailAddress3,''),
Mail_Company_Phone1 = ISNULL(aa.MailPhone1,''), Mail_Company_Phone2 = ISNULL(aa.MailPhone2,''),OverViewMessage = ISNULL(aa.OverViewMessage,''),
OverViewLabel1 = ISNULL(aa.Label1, ''), OverViewLabel2 = ISNULL(aa.Label2, ''),OverViewLabel3 = ISNULL(aa.Label3, ''),
OverViewPhone1 = ISNULL(aa.InvoicePhone1, ''), OverViewPhone2 = ISNULL(aa.InvoicePhone2, ''), OverViewPhone3 = ISNULL(aa.InvoicePhone3, ''),
Def_Country = arsd.Country_Id, Contact_Name = i.Contact,
Bill_Name = cb.Business_Name, Bill_Address_1 = cb.Address_1, Bill_Address_2 = cb.Address_2, Bill_Address_3 = cb.Address_3,
Bill_City = cb.GE1_Description, Bill_State = cb.GE2_Short, Bill_Zip_Code = cb.GE3_Description, Bill_Zip_Code_Plus4 = cb.Zip_Code_Plus4,
Bill_Commercial = cb.Commercial, Bill_Country = cb.Country_Id, Bill_County = cb.GE4_Description, Bill_Town = cb.GE5_Description,
Bill_State_Long = cb.GE2_Description,
Print_Sites_On_Bills = cu.Print_Sites_On_Bills, Site_Name = st.Business_Name, Site_Address_1 = st.Address_1,
Site_Commercial = st.Commercial, Site_GE1 = st.GE1_Description, Site_GE2Short = st.GE2_Short,
cs.Alarm_Account, System_Description = s.Description, ii.Customer_Site_Id, Invoice_Item_Description = ii.Item_Description,
Invoice_Item_Qty = ii.Item_Quantity, Invoice_Item_Rate = ii.Item_Rate, Invoice_Item_Amount = ii.Item_Amount,
ii.Service_Start_Date, ii.Service_End_Date,
Service_Date_Range = CONVERT(char(10), ii.Service_Start_Date,101) + '-' + CONVERT(char(10), ii.Service_End_Date,101),
Item_Memo, Item_Custom1, Item_Custom2, Item_PO = ii.PO_Number, Site_Number = st.Site_Number,
Item_Type_Code = (CASE WHEN ii.Service_Start_Date > {d '1899-12-30'} THEN 'RS' ELSE '' END),
Pending_Payment = ISNULL((SELECT SUM(achinv.Amount) FROM AR_ACH_Invoice achinv INNER JOIN AR_ACH ach ON achinv.ACH_Id = ach.ACH_Id 
WHERE (ach.Voided <> 'Y') AND (ach.Response_Type <> 'D') AND (ach.Response_Type <> 'E') AND (ach.Posted <> 'Y') AND (ach.Response_Type <> 'X') 
AND (ach.Response_Type <> 'R') AND (ach.Response_Type <> 'Z') AND (achinv.Invoice_Id = i.Invoice_id)),0),
Invoice_Due_Date = (CASE tr.DateType WHEN 0 THEN i.Aging_Date ELSE DATEADD(d,tr.Days_Net_Due,i.Invoice_Date) END)
FROM (SELECT ii.Invoice_Id, ii.Customer_Site_Id, ii.Customer_System_Id, ii.Invoice_Item_Id,
ii.Service_Start_Date, ii.Service_End_Date, Item_Description = ISNULL(ISNULL(ii.Description,''), it.Description),
Item_Memo = ii.Memo, Item_Quantity = ii.Quantity, Item_Rate = ii.Rate, Item_Amount = ii.Amount,
Item_Custom1 = ii.Custom_Text1, Item_Custom2 = ii.Custom_Text2, PO_Number = ii.PO_Number,
Is_Part = (CASE Part_Id WHEN 1 THEN 0 ELSE 1 END)
FROM AR_Invoice_Item ii INNER JOIN AR_Item it ON ii.Item_Id = it.Item_Id
WHERE (ii.Master_Item_Id = 1)
UNION ALL SELECT ii.Invoice_Id, ii.Customer_Site_Id, Customer_System_Id = 1, Invoice_Item_Id = MIN(ii.Invoice_Item_Id),
ii.Service_Start_Date, ii.Service_End_Date, Item_Description = mi.Description,
Item_Memo = CAST(mi.Memo AS nvarchar(2000)), Item_Quantity = ii.Quantity, Item_Rate = SUM(ii.Rate),
Item_Amount = SUM(ii.Amount), Item_Custom1 = MAX(ii.Custom_Text1), Item_Custom2 = MAX(ii.Custom_Text2), PO_Number = mi.PO_Number,
Is_Part = 0
FROM AR_Invoice_Item ii
INNER JOIN AR_Customer_Master_Item mi ON (ii.Customer_Site_id = mi.Customer_Site_Id)
AND (ii.Customer_System_Id = mi.Customer_System_Id) AND (ii.Master_Item_Id = mi.Item_Id)
WHERE (ii.Part_Id = 1)
GROUP BY ii.Invoice_Id, ii.Customer_Site_Id, ii.Service_Start_Date,
ii.Service_End_Date, mi.Description, mi.Memo, ii.Quantity, mi.PO_Number) ii
INNER JOIN AR_Customer_Site st ON ii.Customer_Site_Id = st.Customer_Site_Id
LEFT OUTER JOIN AR_Customer_System cs ON ii.Customer_System_Id = cs.Customer_System_Id
LEFT OUTER JOIN SY_System s ON cs.System_Id = s.System_Id
INNER JOIN AR_Invoice i ON ii.Invoice_Id = i.Invoice_Id
INNER JOIN AR_Customer_Bill cb ON i.Customer_Bill_Id = cb.Customer_Bill_Id
INNER JOIN AR_Customer cu ON cu.Customer_Id = i.Customer_Id
INNER JOIN AR_Invoice_Description id ON i.Invoice_Description_Id = id.Inv_Desc_ID
INNER JOIN AR_Term tr ON i.Term_Id = tr.Term_Id
LEFT OUTER JOIN OE_Job job ON i.Job_Id = job.Job_Id
INNER JOIN AR_Branch br ON i.Branch_Id = br.Branch_Id
INNER JOIN SY_AlternateAddress aa ON br.AlternateAddress_Id = aa.AlternateAddress_ID
INNER JOIN AR_Setup_Defaults arsd ON arsd.Setup_Defaults_Id = 1
INNER JOIN AR_Setup_Processing ON AR_Setup_Processing.Setup_Processing_Id = 1
WHERE I.Invoice_Number = @Invoice_Number
ORDER BY cu.Customer_Number, ii.Customer_Site_Id, ii.Is_Part, ii.Item_Description";
    }
}
