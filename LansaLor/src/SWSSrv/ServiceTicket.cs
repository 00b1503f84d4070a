/*
 * Reads service tickets and related customer, system, view and parts data from the main SQL Server
 * database and returns them as tables, readers or ServiceTicket objects. Ticket lists are built as
 * SQL text by GetTicketListSql, which hands master-account requests to a separate builder, and
 * RetrieveActiveServiceTickets runs that text into a DataTable. Ticket detail is read with a bound
 * ticket number into one ServiceTicket after an optional authorization check. FetchSystemInfo,
 * FetchView and GetServiceCompanyAndEmail instead return live readers opened with
 * CommandBehavior.CloseConnection, so each caller owns the connection and must dispose the reader.
 * HasParts is filled by a query of its own, apart from the other ticket fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MelneRex;
using MelneRex.Data;
using LansaLor.SWSCore;
using StructureMap;

namespace LansaLor.SWSSrv
{
    /// <summary>
    /// Service ticket data for the portal, plus static query helpers for ticket lists, ticket
    /// detail, system info, views and parts.
    /// </summary>
    public class ServiceTicket
    {
        /// <summary>
        /// Most fields are strings filled by calling ToString on reader columns in
        /// FetchServiceTicket, so a NULL column becomes an empty string rather than null, and dates
        /// and numbers arrive in the server culture's text form.
        /// </summary>
        public string TicketID { get; set; }
        public string TicketStatus { get; set; }
        public string TicketNumber { get; set; }
        public string ScheduledFor { get; set; }
        public string CreationDate { get; set; }
        public string RequestedBy { get; set; }
        public string RequestedByPhone { get; set; }
        public string CustomerComments { get; set; }
        public string Description { get; set; }
        public string ResolutionCode { get; set; }
        public string ProblemCode { get; set; }
        public string AlarmAccount { get; set; }
        public string SystemCode { get; set; }
        public string Address1 { get; set; }
        public string SiteCity { get; set; }
        public string ClosedDate { get; set; }
        public string BusinessName { get; set; }
        /// <summary>
        /// The private setters mean only this class can assign the customer id and number, which
        /// FetchServiceTicket takes from the Customer_Id and CustomerNumber columns.
        /// </summary>
        public string CustomerID { get; private set; }
        public string CustomerNumber { get; private set; }
        public string CustomerSiteID { get; set; }
        public string CustomerSystemID { get; set; }
        /// <summary>
        /// SVCID1 comes from the system's Service_Company_Id and SVCID2 and SVCID3 from its two
        /// secondary service company ids, while ServiceCompanyId below holds the ticket's own
        /// service company.
        /// </summary>
        public string SVCID1 { get; set; }
        public string SVCID2 { get; set; }
        public string SVCID3 { get; set; }
        public string ServiceCompanyId { get; set; }
        public string IsVendor { get; set; }
        /// <summary>
        /// FetchServiceTicket never sets this flag; only FetchHasParts does, and it does so on a
        /// separate ServiceTicket instance.
        /// </summary>
        public bool HasParts { get; set; }
        public string Technician { get; set; }
        /// <summary>
        /// Filled from the newest Dispatch_Time for the ticket, so it stays empty when the ticket
        /// has no dispatch rows.
        /// </summary>
        public string LastDispatchTime { get; set; }

        /// <summary>
        /// The status flag selects closed tickets when true and open tickets when false. The master
        /// account flag switches to listing every customer under masterAccountId, which then
        /// ignores custId and contactID.
        /// </summary>
        public static DataTable RetrieveActiveServiceTickets(bool status, int custId, int masterAccountId, bool masterAccount, int contactID)
        {
            var dt = new DataTable();
            // The SQL text is built first so that the same builder serves both this method and
            // callers that need the raw statement.
            string sql = ServiceTicket.GetTicketListSql(status, custId, masterAccountId, masterAccount, contactID);
            // The empty table created above is discarded and replaced by the table that
            // Database.GetDataTable returns.
            dt = Database.GetDataTable(sql);
            return dt;
        }

        /// <summary>
        /// Builds the SQL only so callers can run it elsewhere. The ids are ints, so concatenating
        /// them cannot inject text.
        /// </summary>
        public static string GetTicketListSql(bool status, int custId, int masterAccountId, bool masterAccount, int contactID)
        {
            // A master account request returns at once, so the custId and contactID branches below
            // never run for it.
            if (masterAccount) {
                return _GetMasterTicketListSql(status, masterAccountId);
            }

            // Each correlated subquery runs once per ticket row; LastNote and LastNoteText only
            // consider notes with Access_Level 1, and LastNoteText takes the note text with the
            // latest Entered_Date.
            string strSQLT = "SELECT st.Service_Ticket_Id AS Ticket_Id, st.Ticket_Status AS TicketStatus, st.Ticket_Number AS TicketNumber, st.Customer_Id AS Customer_Id, st.Customer_Site_Id AS Site_Id, " +
            "           st.Customer_System_Id AS System_Id, st.Creation_Date AS CreatedOn, st.Requested_By AS RequestedBy, st.Requested_By_Phone AS RequestedByPhone, " +
            "           st.CustomerComments AS CustomerComments, pr.Description AS PriorityCode, res.Resolution_Code AS ResolutionCode, pc.Problem_Code AS ProblemCode, csy.Alarm_Account AS AlarmAccount, " +
            "           sys.System_Code AS SystemCode, cst.Address_1 AS SiteAddress, st.ClosedDate, " +
            "           cst.Business_Name AS SiteName, " +
            "           LastNote = (SELECT MAX(Entered_Date) FROM SV_Service_Ticket_Notes n WHERE n.Service_Ticket_Id = st.Service_Ticket_Id AND n.Access_Level = 1), " +
            "           LastNoteText =(select top 1 Notes FROM SV_Service_Ticket_Notes n WHERE n.Service_Ticket_Id = st.Service_Ticket_Id AND n.Access_Level = 1 ORDER BY Entered_Date Desc), " +
            "           (SELECT TOP 1 Schedule_Time  FROM SV_Service_Ticket_Dispatch  WHERE Service_Ticket_ID=st.Service_Ticket_ID) AS ScheduledTime, " +
            "           (SELECT top 1 emp.First_Name + ' ' + emp.Last_Name AS Expr1  FROM SY_Employee AS emp LEFT OUTER JOIN " +
            "                         SV_Service_Tech ON emp.Employee_Id = SV_Service_Tech.Employee_Id LEFT OUTER JOIN " +
            "                         SV_Service_Ticket_Dispatch ON SV_Service_Tech.Service_Tech_Id = SV_Service_Ticket_Dispatch.Service_Tech_Id LEFT OUTER JOIN " +
            "                         SV_Service_Ticket ON SV_Service_Ticket_Dispatch.Service_Ticket_Id = SV_Service_Ticket.Service_Ticket_Id " +
            "                         WHERE SV_Service_Ticket.Service_Ticket_Id = st.Service_Ticket_Id " +
            "                         ) as EmpFullName ";
            // Every join is INNER, so a ticket lacking a matching problem, priority, resolution,
            // site, system or system type row is left out of the list entirely.
            string strSQLF = " FROM  SV_Service_Ticket st ";
            strSQLF += " INNER JOIN SV_Problem pc ON st.Problem_Id = pc.Problem_Id ";
            strSQLF += " INNER JOIN SS_Priority pr ON st.Priority_Id = pr.Priority_Id ";
            strSQLF += " INNER JOIN SV_Resolution res ON st.Resolution_Id = res.Resolution_Id ";
            strSQLF += " INNER JOIN AR_Customer_Site cst ON st.Customer_Site_Id = cst.Customer_Site_Id ";
            strSQLF += " INNER JOIN AR_Customer_System csy ON st.Customer_System_Id = csy.Customer_System_Id ";
            strSQLF += " INNER JOIN SY_System sys ON csy.System_Id = sys.System_Id ";
            // Joining site contacts gives one row per contact on the site, so the join is only
            // added when a contactID filter narrows it to one contact.
            if (contactID > 0)
                strSQLF += " INNER JOIN AR_Site_Contact ON st.Customer_Site_Id = AR_Site_Contact.Site_Id ";
            // Open is the default: any status other than 'CL'. For example, status false with
            // custId 42 gives " WHERE Ticket_Status <> 'CL' and st.Customer_id=42".
            string strSQLW = " WHERE Ticket_Status <> 'CL' and st.Customer_id=" + custId.ToString();
            if (status == true)
            {
                // With status true this replaces the whole WHERE text, so custId 42 gives " WHERE
                // Ticket_Status='CL' and st.Customer_id=42".
                strSQLW = " WHERE Ticket_Status='CL' and st.Customer_id=" + custId.ToString();
            }
            // Zero or a negative contactID means no contact filter, so all of the customer's
            // tickets are listed.
            if (contactID > 0 )
            {
            	// This filter refers to AR_Site_Contact, so it depends on the join added under the
            	// same contactID > 0 condition; with contactID 9 the WHERE text ends in " AND
            	// AR_Site_Contact.Contact_ID=9".
            	strSQLW += " AND AR_Site_Contact.Contact_ID=" + contactID.ToString();
            }
            
            // CreatedOn is the select alias for Creation_Date. ORDER BY can use it because SQL
            // Server resolves select aliases in ORDER BY.
            return strSQLT + strSQLF + strSQLW + " ORDER BY CreatedOn DESC";
        }

        // Retrieve all Service Tickets for an Account - Open or Closed - for a Master Account
        private static string _GetMasterTicketListSql(bool status, int masterAccountId)
        {
            // Unlike the single-customer list, this select adds ScheduledFor, SiteCity, the three
            // SVCID columns, Service_Company_Id and IsVendor, and leaves out the note, schedule
            // and technician subqueries.
            string strSQLT = "SELECT st.Service_Ticket_Id AS Ticket_Id, st.Ticket_Status AS TicketStatus, st.Ticket_Number AS TicketNumber, st.Scheduled_For AS ScheduledFor, " +
            "                st.Creation_Date AS CreatedOn, st.Requested_By AS RequestedBy, st.Requested_By_Phone AS RequestedByPhone, " +
            "                st.CustomerComments AS CustomerComments, pr.Description AS PriorityCode, res.Resolution_Code AS ResolutionCode, " +
            "                pc.Problem_Code AS ProblemCode, csy.Alarm_Account AS AlarmAccount, sys.System_Code AS SystemCode, cst.Address_1 AS SiteAddress, " +
            "                cst.GE1_Description AS SiteCity, st.ClosedDate, cst.Business_Name AS SiteName, st.Customer_Id AS Customer_Id, st.Customer_Site_Id AS Site_Id, " +
            "                st.Customer_System_Id AS System_Id, csy.Service_Company_Id AS SVCID1, csy.Secondary_Service_Company_Id1 AS SVCID2, " +
            "                csy.Secondary_Service_Company_Id2 AS SVCID3, st.Service_Company_Id AS Service_Company_Id, (CASE ssc.Vendor_Id WHEN 1 THEN 0 ELSE 0 END) AS IsVendor";
            // AR_Customer is joined only so the WHERE clause can reach Master_Account_Id, and the
            // INNER join to SV_Service_Company drops tickets whose service company row is missing.
            string strSQLF = " FROM SV_Service_Ticket st " +
                " INNER JOIN SV_Problem pc ON st.Problem_Id = pc.Problem_Id " +
                " INNER JOIN SS_Priority pr ON st.Priority_Id = pr.Priority_Id " +
                " INNER JOIN SV_Resolution res ON st.Resolution_Id = res.Resolution_Id " +
                " INNER JOIN AR_Customer_Site cst ON st.Customer_Site_Id = cst.Customer_Site_Id " +
                " INNER JOIN AR_Customer_System csy ON st.Customer_System_Id = csy.Customer_System_Id " +
                " INNER JOIN SY_System sys ON csy.System_Id = sys.System_Id " +
                " INNER JOIN SV_Service_Company ssc ON st.Service_Company_Id = ssc.Service_Company_Id " +
                " INNER JOIN AR_Customer cu ON st.Customer_Id = cu.Customer_Id";

            // Tickets are matched through the customer's Master_Account_Id, not through the ticket
            // itself. Open means any status other than 'CL'.
            string strSQLW = " WHERE (cu.Master_Account_Id = " + masterAccountId.ToString() + ") AND " + (status ? "(st.Ticket_Status = 'CL')" : "(st.Ticket_Status <> 'CL')");
            // Example: masterAccountId 7 and status false end in " WHERE (cu.Master_Account_Id =
            // 7) AND (st.Ticket_Status <> 'CL') ORDER BY CreatedOn DESC".
            return strSQLT + strSQLF + strSQLW + " ORDER BY CreatedOn DESC";
        }


        /// <summary>
        /// The ticket number must parse as an int, or the method throws before any lookup. When
        /// viewAnyTicket is false, the authorizer check runs first and throws on denial after
        /// queueing a user-facing message. No matching row returns an empty ServiceTicket, not
        /// null.
        /// </summary>
        public static ServiceTicket FetchServiceTicket(string ticketNumber, int accountId, bool viewAnyTicket)
        {
            int intTicketNumber;
            // TryParse rejects null, empty, non-numeric and out-of-range text, so a value such as
            // "12A" never reaches the authorizer or the database.
            if (!int.TryParse(ticketNumber, out intTicketNumber)) {
                // AddData attaches the raw input to the exception, so the rejected text is kept
                // with the error.
                throw new LansaLorException("Invalid service ticket number.").AddData("ticketNumber", ticketNumber);
            }

            // ObjectFactory resolves the authorizer from the StructureMap container on each call.
            if (!viewAnyTicket && !ObjectFactory.GetInstance<ICustomerDataAuthorizer>().CanViewTicket(accountId, intTicketNumber)) {
                // The user-facing message is written before the throw, so it is already in place
                // whatever the caller does with the exception.
                AppErrors.TryWriteErrorMessageForUser("You are not authorized to view Ticket #" + ticketNumber + ".");
                throw new LansaLorException("The customer is not authorized to view the requested ticket.")
                                                    .AddData("accountId", accountId)
                                                    .AddData("ticketNumber", ticketNumber);
            }

            // Created before the query so that, when no row matches, the method still returns this
            // object with every field left at its default.
            ServiceTicket objST = new ServiceTicket();
            // The Technician subquery is tied to the joined SV_Service_Tech row and only counts
            // employees with Employee_Id > 1, and CONVERT turns Scheduled_For into text that the
            // reader loop parses back into a date.
            string strSQLT = "SELECT st.Service_Ticket_Id AS Ticket_Id, st.Ticket_Status AS TicketStatus, st.Ticket_Number AS TicketNumber, CONVERT(VARCHAR(50), st.Scheduled_For) AS ScheduledFor, " +
            "                st.Creation_Date AS CreatedOn, st.Requested_By AS RequestedBy, st.Requested_By_Phone AS RequestedByPhone, " +
            "                st.CustomerComments AS CustomerComments, pr.Description AS PriorityCode, res.Resolution_Code AS ResolutionCode, " +
            "                pc.Problem_Code AS ProblemCode, csy.Alarm_Account AS AlarmAccount, sys.System_Code AS SystemCode, cst.Address_1 AS SiteAddress, " +
            "                cst.GE1_Description AS SiteCity, st.ClosedDate, cst.Business_Name AS SiteName, st.Customer_Id AS Customer_Id, st.Customer_Site_Id AS Site_Id, " +
            "                st.Customer_System_Id AS System_Id, csy.Service_Company_Id AS SVCID1, csy.Secondary_Service_Company_Id1 AS SVCID2, cu.Customer_Number As CustomerNumber, " +
            "                csy.Secondary_Service_Company_Id2 AS SVCID3, st.Service_Company_Id AS Service_Company_Id, (CASE ssc.Vendor_Id WHEN 1 THEN 0 ELSE 0 END) AS IsVendor, st.FieldComments as FieldComments, " +
            "                (select First_Name+' '+ Last_Name FROM SY_Employee WHERE SV_Service_Tech.Employee_Id =Employee_Id AND Employee_Id > 1) as Technician, " +
            "                 (SELECT TOP 1 [Dispatch_Time]  FROM SV_Service_Ticket_Dispatch WHERE SV_Service_Ticket_Dispatch.Service_Ticket_Id = st.Service_Ticket_Id " +
            "                 order by Dispatch_Time desc) AS LastDispatchTime";

            // The INNER joins to SV_Service_Tech and SY_Employee through Last_Service_Tech_Id mean
            // a ticket without a matching last technician and employee returns no row, and so
            // comes back as an empty ServiceTicket.
            string strSQLF = " FROM SV_Service_Ticket st " +
                             " INNER JOIN SV_Problem pc ON st.Problem_Id = pc.Problem_Id " +
                             " INNER JOIN SS_Priority pr ON st.Priority_Id = pr.Priority_Id " +
                             " INNER JOIN SV_Resolution res ON st.Resolution_Id = res.Resolution_Id " +
                             " INNER JOIN AR_Customer_Site cst ON st.Customer_Site_Id = cst.Customer_Site_Id " +
                             " INNER JOIN AR_Customer_System csy ON st.Customer_System_Id = csy.Customer_System_Id " +
                             " INNER JOIN SY_System sys ON csy.System_Id = sys.System_Id " +
                             " INNER JOIN SV_Service_Company ssc ON st.Service_Company_Id = ssc.Service_Company_Id" +
                             " INNER JOIN AR_Customer cu ON st.Customer_Id = cu.Customer_Id " +
                             " INNER JOIN SV_Service_Tech ON st.Last_Service_Tech_Id = SV_Service_Tech.Service_Tech_Id "+
                             " INNER JOIN SY_Employee ON SV_Service_Tech.Employee_Id = SY_Employee.Employee_Id ";
            // The ticket number is bound as a parameter, unlike the list queries, which
            // concatenate ints.
            string strSQLW = " WHERE st.Ticket_Number= @Ticket_Number";

            // The int parsed above is bound, not the raw string, so the value sent is the one that
            // passed validation and authorization.
            var cmdParams = new []
                            {
                                Database.SetParam("@Ticket_Number", intTicketNumber)
                            };

            // The lambda writes into objST, which is captured from the outer scope, so its results
            // come out through that object rather than through a return value.
            ExtentionMethods.ExecuteCommandWhileOpen(Database.GetConnMain(), CommandType.Text, cmdParams, cmd =>
            {
                // The command text is set inside the callback because the command object only
                // exists there.
                cmd.CommandText = strSQLT + strSQLF + strSQLW;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // No row means an early return from the lambda, leaving objST with all its
                    // fields at their defaults.
                    if (!reader.Read())
                        return;

                    // With more than one matching row, each read overwrites the fields, so the
                    // last row wins.
                    do
                    {
                        objST.TicketID = reader["Ticket_Id"].ToString();
                        objST.TicketStatus = reader["TicketStatus"].ToString();
                        objST.TicketNumber = reader["TicketNumber"].ToString();
                        // ScheduledFor is converted to text in SQL and parsed again here. A NULL
                        // column leaves ScheduledFor as an empty string. Example: 2024-03-05 14:30
                        // becomes "03/05/2024 2:30 PM"
                        // under en-US culture.
                        objST.ScheduledFor = reader["ScheduledFor"] == DBNull.Value ? "" : DateTime.Parse(reader["ScheduledFor"].ToString()).ToString("MM/dd/yyyy") + " " + DateTime.Parse(reader["ScheduledFor"].ToString()).ToString("t");
                        objST.SiteCity = reader["SiteCity"].ToString();
                        // Customer_Id and CustomerNumber come from different tables: the ticket
                        // and the AR_Customer row joined to it.
                        objST.CustomerID = reader["Customer_Id"].ToString();
                        objST.CustomerNumber = reader["CustomerNumber"].ToString();
                        objST.CustomerSiteID = reader["Site_Id"].ToString();
                        objST.CustomerSystemID = reader["System_Id"].ToString();
                        objST.CreationDate = reader["CreatedOn"].ToString();
                        objST.RequestedBy = reader["RequestedBy"].ToString();
                        objST.RequestedByPhone = reader["RequestedByPhone"].ToString();
                        objST.CustomerComments = reader["CustomerComments"].ToString();
                        // Description takes the PriorityCode column, which is the priority's
                        // description from SS_Priority.
                        objST.Description = reader["PriorityCode"].ToString();
                        objST.ResolutionCode = reader["ResolutionCode"].ToString();
                        objST.ProblemCode = reader["ProblemCode"].ToString();
                        objST.AlarmAccount = reader["AlarmAccount"].ToString();
                        objST.SystemCode = reader["SystemCode"].ToString();
                        objST.Address1 = reader["SiteAddress"].ToString();
                        // A NULL ClosedDate becomes an empty string, because DBNull.ToString
                        // returns an empty string.
                        objST.ClosedDate = reader["ClosedDate"].ToString();
                        objST.BusinessName = reader["SiteName"].ToString();
                        objST.SVCID1 = reader["SVCID1"].ToString();
                        objST.SVCID2 = reader["SVCID2"].ToString();
                        objST.SVCID3 = reader["SVCID3"].ToString();
                        objST.ServiceCompanyId = reader["Service_Company_Id"].ToString();
                        // IsVendor is kept as the text of the integer the SQL CASE returns.
                        objST.IsVendor = reader["IsVendor"].ToString();
                        objST.Technician = reader["Technician"].ToString();
                        objST.LastDispatchTime = reader["LastDispatchTime"].ToString();
                    } while (reader.Read());
                }
            });

            return objST;
        }

        /// <summary>
        /// Returns an open reader that owns the connection. CommandBehavior.CloseConnection closes
        /// the connection only when the caller disposes or closes the reader.
        /// </summary>
        public static SqlDataReader FetchSystemInfo(int custSystemId)
        {
            // Only the customer system id filters this query, and the INNER joins to warranty,
            // service level, system and panel type mean a system missing any of those links yields
            // no rows.
            string strSQL = "SELECT csy.Customer_System_Id, svsl.Service_Level_Code, svsl.Description AS Service_Level_Description, " +
            " svw.Warranty_Code, csy.Warranty_Date, svw.Description AS Warranty_Description, svw.Warranty_Length, " +
            " sysy.System_Code, csy.Panel_Location, sypn.Panel_Type_Code, sypn.Description AS Panel_Description, " +
            " csy.Next_Inspection_Date, csy.Last_Inspection_Date " +
            " FROM AR_Customer_System csy INNER JOIN " +
            " SV_Warranty svw ON csy.Warranty_Id = svw.Warranty_Id INNER JOIN " +
            " SV_Service_Level svsl ON csy.Service_Level_Id = svsl.Service_Level_Id INNER JOIN " +
            " SY_System sysy ON csy.System_Id = sysy.System_Id INNER JOIN " +
            " SY_Panel_Type sypn ON csy.Panel_Type_Id = sypn.Panel_Type_Id" +
            " WHERE (csy.Customer_System_Id = " + custSystemId.ToString() + ")";
            // The connection is opened here and handed to the reader, so it stays open after this
            // method returns until the caller closes or disposes the reader.
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = Database.GetConnMain();
            cmd.Connection.Open();
            cmd.CommandText = strSQL;
            // CloseConnection ties the connection's life to the reader; each call opens a new
            // connection that only the caller's dispose will release.
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }

        public static SqlDataReader FetchView(string viewType, string id)
        {
            string sqlString = "";
            // The match is exact and case-sensitive, so a viewType must be written just as in one
            // of the case labels below.
            switch (viewType)
            {
                case "ImageSite":
                    sqlString = "SELECT * FROM ImageSite WHERE (customer_site_id = @Id)";
                    break;
                case "ImageSystem":
                    sqlString = "SELECT * FROM ImageSystem WHERE (customer_system_id = @Id)";
                    break;
                // This case matches on Customer_Number and only reads the primary bill record,
                // Is_Primary 'Y'; a customer without one returns no row.
                case "ImageCustomer":
                    // Master_Account_Id 1 is treated as no master account and yields an empty
                    // name. Total_Due falls back to 0 when the customer has no invoices.
                    sqlString = "SELECT cu.Customer_Id, cu.Customer_Number, Bill_Name = cb.Business_Name, Bill_Address1 = cb.Address_1, Bill_Address2 = cb.Address_2, Bill_City = ge1_Description, Bill_State = ge2_Short, " +
                        " Bill_ZipCode = ge3_Description, Bill_ZIP4 = cb.Zip_Code_Plus4,  Bill_Phone1 = cb.Phone_1, Bill_Phone2 = cb.Phone_2, " +
                        " Total_Due = ISNULL((SELECT SUM(Net_Due) FROM AR_Invoice inv  WHERE inv.Customer_Id  = cu.Customer_Id), 0), cs.Collection_status_code AS Collection_Status, " +
                        " scs.Customer_Status_Code AS Customer_Status, (CASE cu.Master_Account_Id WHEN 1 THEN '' ELSE  " +
                           " (SELECT TOP 1 mcb.Business_Name " +
                            " FROM AR_Master_Account ma INNER JOIN AR_Customer_Bill mcb ON ma.customer_Id = mcb.customer_id " +
                            " WHERE ma.Master_Account_Id = cu.Master_Account_Id) END) AS Master_Account, " +
                            " scs.Description as CustomerStatus, b.Description as CustomerBranch " +
                            " FROM  AR_Customer cu INNER JOIN AR_Collection_Status cs ON cu.collection_status_id = cs.collection_status_id"+
                            " INNER JOIN SS_Customer_Status scs ON cu.Customer_Status_id = scs.Customer_Status_id " +
                            " INNER JOIN AR_Customer_Bill cb ON cb.Customer_id = cu.Customer_id "+
                            " INNER JOIN AR_Branch b ON cu.Branch_Id = b.Branch_Id WHERE (Customer_Number = @Id) AND cb.Is_Primary='Y'";
                    break;
                // These cases run the same SQL as ImageSite and ImageSystem.
                case "Customer_Site":
                    sqlString = "SELECT * FROM ImageSite WHERE (customer_site_id = @Id)";
                    break;
                case "Customer_System":
                    sqlString = "SELECT * FROM ImageSystem WHERE (customer_system_id = @Id)";
                    break;
                case "Customer":
                    // This case also matches on Customer_Number, but reads the Customer table or
                    // view with all of its columns.
                    sqlString = "SELECT * FROM Customer WHERE (Customer_Number = @Id)";
                    break;
                case "PartsList":
                    // Parts rows are joined to part, product line, unit of measure, technician and
                    // employee, so a part row missing any of these links is left out.
                    sqlString = "SELECT svpt.Service_Ticket_Id, pt.Part_Code, pt.Description AS Part_Description, svpt.Quantity, svpt.Location, um.Unit_Of_Measure_Code AS Unit_Code, um.Description AS Unit_Description, " +
                                " pd.Product_Line_Code AS Product_Code, pd.Description AS Product_Description, emp.First_Name AS Tech_FN, emp.Last_Name AS Tech_LN FROM " +
                                " SV_Service_Ticket_Parts svpt INNER JOIN IN_Part pt ON svpt.Part_Id = pt.Part_Id INNER JOIN "+
                                " IN_Product_Line pd ON pt.Product_Line_Id = pd.Product_Line_Id INNER JOIN IN_Unit_Of_Measure um ON pt.Unit_Of_Measure_Id = um.Unit_Of_Measure_Id INNER JOIN  "+
                                " SV_Service_Tech svt ON svpt.Service_Tech_Id = svt.Service_Tech_Id INNER JOIN SY_Employee emp ON svt.Employee_Id = emp.Employee_Id "+
                                " WHERE (svpt.Service_Ticket_Id = @Id)";
                    break;
            }
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = Database.GetConnMain();
            cmd.Connection.Open();
            cmd.CommandText = sqlString;
            // A null id is sent as DBNull.Value, and AddWithValue infers the parameter type from
            // the value, here a string, which SQL Server converts when comparing with numeric id
            // columns.
            cmd.Parameters.AddWithValue("@Id", (object)id ?? DBNull.Value);
            // As with FetchSystemInfo, the reader closes the connection only when the caller
            // closes or disposes it.
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Returns a new ServiceTicket with only HasParts set. HasParts is false when the count is
        /// zero or no row is read.
        /// </summary>
        public static ServiceTicket FetchHasParts(int ticketId)
        {
            // A new, otherwise empty ServiceTicket carries the result, so callers read only
            // HasParts from it.
            ServiceTicket stp = new ServiceTicket();
            ExtentionMethods.ExecuteCommandWhileOpen(Database.GetConnMain(), CommandType.Text, null, cmd =>
            {
                // COUNT without GROUP BY always returns one row, so a ticket with no parts gives a
                // count of 0 rather than no row.
                cmd.CommandText = "SELECT COUNT(service_ticket_part_id) AS Part_Count FROM SV_Service_Ticket_Parts WHERE (Service_Ticket_Id = " + ticketId.ToString() + ")";
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // The count goes through ToString and Convert.ToInt32; a count of 3 gives true
                    // and a count of 0 gives false, and if Read returns false the count is never
                    // read.
                    stp.HasParts = (reader.Read() && Convert.ToInt32(reader["Part_Count"].ToString()) > 0);
                }
            });
            return stp;
        }

        /// <summary>
        /// Returns 0 when no ticket has this id.
        /// </summary>
        public static int GetServiceTicketNumber(int serviceTicketId)
        {
            // Starts at 0, so that value is returned whenever the query finds no row.
            int ticketNumber = 0;
            ExtentionMethods.ExecuteCommandWhileOpen(Database.GetConnMain(), CommandType.Text, null, cmd =>
            {
                cmd.CommandText = "SELECT Ticket_Number FROM SV_Service_Ticket WHERE Service_Ticket_Id = " + serviceTicketId.ToString();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // GetInt32 reads the first column by position, so Ticket_Number must stay
                        // the first selected column and must be an int.
                        ticketNumber = reader.GetInt32(0);
                    }
                }
            });

            return ticketNumber;
        }

        /// <summary>
        /// Returns null for ids of zero or less and for any exception, including connection
        /// failures. Callers must check for null. A non-null reader closes its connection when it
        /// is disposed.
        /// </summary>
        public static SqlDataReader GetServiceCompanyAndEmail(int serviceTicketId)
        {
            try
            {
                // Ids of zero or less return null at once, without touching the database.
                if (serviceTicketId <= 0)
                    return null;
                // The ticket id is an int, so concatenating it into the SQL text can only add
                // digits and an optional minus sign.
                string strSQL = "SELECT SV_Service_Company.Description, SV_Service_Company.Email " +
                                " FROM SV_Service_Ticket " +
                                " INNER JOIN SV_Service_Company ON SV_Service_Ticket.Service_Company_Id = SV_Service_Company.Service_Company_Id " + 
                                " WHERE SV_Service_Ticket.Service_Ticket_ID = " + serviceTicketId.ToString();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = Database.GetConnMain();
                // The connection is opened inside the try, so a failure while opening also ends in
                // the catch below.
                cmd.Connection.Open();
                cmd.CommandText = strSQL;
                // Once this returns, the reader owns the open connection; the catch only covers
                // failures that happen before this point.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // Every exception, including a failed connection or a bad query, is turned into
                // null, so callers cannot tell an error from an id of zero or less.
                return null;
            }
        }
    }
}
