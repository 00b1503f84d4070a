/*
 * Creates service tickets and supplies the lookup lists a ticket form needs. CreateTicket first
 * reserves a ticket number. It then reads the setup category, the chosen system's service company,
 * level and trip charge, and the problem's estimated time and expertise. It adds the ticket, its
 * notes and its attachments on one DbConn, commits, and returns the new Service_Ticket_Id.
 * CreateUserDefRowForNewTicket adds a default user-defined row for a given ticket id on its own
 * connection. The Populate methods build a query from their arguments and return an open
 * SqlDataReader whose connection closes when the caller closes the reader.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MelneRex;
using LansaLor.SWSCore;
using System.Linq;
using System.Data.SqlClient;

namespace LansaLor.SWSSrv
{
    public class ServiceModule
    {
        //VARIABLES
        private int _Ticket_Number;

        //METHODS
        public int TicketNumber { get => _Ticket_Number; set => _Ticket_Number = value; }
        /// <summary>
        /// Returns the Service_Ticket_Id written back by Service_Ticket_ADD, which is not the
        /// ticket number reserved by Service_Ticket_NEXT. Notes are keyed by the ticket number,
        /// while attachments carry both values. Any exception rolls the connection back and is
        /// rethrown, and that includes a null notes or attachments list, which fails in its
        /// foreach.
        /// </summary>
        public static int CreateTicket(string sAccountName, string sCustomerNumber, int iSiteId, string sSystemId, string sRequestedBy, string sPhoneNumber, string sProblemCode, string sPriority, string sCustomerComments, string sServiceTechId, List<string> notes, List<Document> attachments, string sSubProblemCode)
        {
            // These empty codes and the zero trip charge stay in place when the category or system
            // lookups find no row, and they are sent to Service_Ticket_ADD as they are.
            string sSvcLevel = "";
            string sSvcCompany = "";
            string sSvcCategory = "";
            double dTripCharge = 0.00;
            int iTicket = 1;

            using (DbConn cn = new DbConn())
            {
                try
                {
                    // Each command below sets Transaction to cn.Transaction, so the ticket number,
                    // the lookups and the insert run on the transaction that is committed or
                    // rolled back at the end of the method.
                    cn.Open(true, LansaLor.SWSCore.Database.GetConnStrMain());

                    //Get Ticket Number
                    int iTicketNumber = 0;
                    using (SqlCommand cmdTicket = new SqlCommand())
                    {
                        cmdTicket.Connection = cn.Connection;
                        cmdTicket.Transaction = cn.Transaction;
                        cmdTicket.CommandType = System.Data.CommandType.StoredProcedure;
                        cmdTicket.CommandText = "Service_Ticket_NEXT";
                        // The parameter is seeded with 0 and marked InputOutput. The procedure
                        // writes the next ticket number back into it, and that value is read after
                        // ExecuteNonQuery.
                        cmdTicket.Parameters.AddWithValue("@ticket", 0);
                        cmdTicket.Parameters["@ticket"].Direction = ParameterDirection.InputOutput;
                        cmdTicket.ExecuteNonQuery();
                        iTicketNumber = Convert.ToInt32(cmdTicket.Parameters["@ticket"].Value.ToString());
                    }

                    //Get Ticket Category
                    using (var cmdCat = new SqlCommand())
                    {
                        cmdCat.Connection = cn.Connection;
                        cmdCat.Transaction = cn.Transaction;
                        // The query has no WHERE clause, so only the first row returned is used.
                        // If there are no rows, the category code stays empty.
                        cmdCat.CommandText = "SELECT stp.Category_Id, cat.Category_Code FROM SV_Setup stp INNER JOIN AR_Category cat ON cat.Category_Id = stp.Category_Id ";
                        cmdCat.CommandType = System.Data.CommandType.Text;

                        //Execute Query
                        using (SqlDataReader oCat = cmdCat.ExecuteReader())
                        {
                            if (oCat.Read())
                            {
                                // A NULL Category_Code would make this cast throw, and that rolls
                                // the whole ticket back.
                                sSvcCategory = (string)oCat["Category_Code"];
                            }
                        }
                    }

                    //Get System Data
                    using (SqlCommand cmdSys = new SqlCommand())
                    {
                        cmdSys.Connection = cn.Connection;
                        cmdSys.Transaction = cn.Transaction;
                        // The lookup is by Customer_System_Id. If no system matches, the company
                        // and level stay empty and the trip charge stays 0.
                        cmdSys.CommandText = "SELECT com.Service_Company_Code, lvl.Trip_Charge, lvl.Service_Level_Code FROM AR_Customer_System syst INNER JOIN SV_Service_Company com ON syst.Service_Company_Id = com.Service_Company_Id INNER JOIN SV_Service_Level lvl ON syst.Service_Level_Id = lvl.Service_Level_Id WHERE syst.Customer_System_Id = @SystemId ";
                        cmdSys.CommandType = System.Data.CommandType.Text;
                        cmdSys.Parameters.AddWithValue("@SystemId", sSystemId);

                        //Execute Query
                        using (SqlDataReader oSys = cmdSys.ExecuteReader())
                        {
                            if (oSys.Read())
                            {
                                // A NULL level or company code makes these casts throw and roll
                                // back. A NULL trip charge is checked separately below.
                                sSvcLevel = (string)oSys["Service_Level_Code"];
                                sSvcCompany = (string)oSys["Service_Company_Code"];
                                if (oSys["Trip_Charge"] != DBNull.Value)
                                {
                                    // Currency signs and thousands separators are stripped before
                                    // parsing. For example, "$1,250.00" becomes "1250.00" and
                                    // parses to 1250.0. A NULL Trip_Charge leaves the value at
                                    // 0.00.
                                    dTripCharge = double.Parse(oSys["Trip_Charge"].ToString().Replace("$", "").Replace(",", ""));
                                }
                            }
                        }
                    }

                    //SET DEFAULTS FOR SQL
                    DateTime zcreation_date = DateTime.Now;
                    // A new ticket opens with status "OP", and every yes/no flag below starts as
                    // "N".
                    string zticket_status = "OP";
                    string zisinspection = "N";
                    // The string is parsed with the invariant culture, so the month-first text
                    // gives the same DateTime under any server culture. The same value is later
                    // sent as both the scheduled date and the closed date.
                    DateTime zscheduled_for = DateTime.Parse("12/30/1899 12:00:00 AM", System.Globalization.CultureInfo.InvariantCulture);
                    string zbillable = "N";
                    string zmultiple_systems = "N";
                    string zbypass_warranty = "N";
                    string zbypass_svclevel = "N";
                    string zmanual_labor = "N";
                    // The account name is sent with a "Web: " prefix as entered_by and usercode.
                    // It goes without the prefix to auto_notify and to each appended note.
                    string zentered_by = sAccountName;

                    //Get Estimated Length
                    int zestimated_length = 30;
                    int zexpertise = 1;
                    DataTable dt = Db.GetDataTableStmt(cn, "SELECT Estimated_Time, Expertise_Level FROM SV_Problem WHERE Problem_Code = @ProblemCode", new Dictionary<string, object> { { "@ProblemCode", sProblemCode } });
                    if (dt.Rows.Count > 0)
                    {
                        zestimated_length = dt.Rows[0].Field<int>("Estimated_Time");
                        zexpertise = dt.Rows[0].Field<int>("Expertise_Level");
                    }

                    //Query Insert
                    using (SqlCommand addTicketCommand = new SqlCommand())
                    {
                        addTicketCommand.Connection = cn.Connection;
                        addTicketCommand.Transaction = cn.Transaction;
                        addTicketCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        addTicketCommand.CommandText = "Service_Ticket_ADD";
                        // The reserved ticket number is passed here. The row's own id comes back
                        // through @service_ticket_id.
                        addTicketCommand.Parameters.AddWithValue("@ticket_number", iTicketNumber);
                        addTicketCommand.Parameters.AddWithValue("@customer_number", sCustomerNumber);
                        addTicketCommand.Parameters.AddWithValue("@customer_site_id", iSiteId);
                        addTicketCommand.Parameters.AddWithValue("@customer_system_id", sSystemId);
                        addTicketCommand.Parameters.AddWithValue("@multiple_systems", zmultiple_systems);
                        addTicketCommand.Parameters.AddWithValue("@creation_date", zcreation_date);
                        addTicketCommand.Parameters.AddWithValue("@requested_by", sRequestedBy);
                        addTicketCommand.Parameters.AddWithValue("@phone_number", sPhoneNumber);
                        addTicketCommand.Parameters.AddWithValue("@problem_code", sProblemCode);
                        addTicketCommand.Parameters.AddWithValue("@sub_problem_code", sSubProblemCode);
                        addTicketCommand.Parameters.AddWithValue("@scheduled_for", zscheduled_for);
                        addTicketCommand.Parameters.AddWithValue("@service_tech_id", sServiceTechId);
                        addTicketCommand.Parameters.AddWithValue("@estimated_length", zestimated_length);
                        // Fields that are not known when the ticket is created go in as empty
                        // strings, "0.00" amounts, or fixed ids of 1.
                        addTicketCommand.Parameters.AddWithValue("@resolution_code", "");
                        addTicketCommand.Parameters.AddWithValue("@billable", zbillable);
                        addTicketCommand.Parameters.AddWithValue("@billed", "N");
                        addTicketCommand.Parameters.AddWithValue("@equipment_charge", "0.00");
                        addTicketCommand.Parameters.AddWithValue("@labor_charge", "0.00");
                        addTicketCommand.Parameters.AddWithValue("@other_charge", "0.00");
                        addTicketCommand.Parameters.AddWithValue("@totaltax", "0.00");
                        addTicketCommand.Parameters.AddWithValue("@customercomments", sCustomerComments);
                        addTicketCommand.Parameters.AddWithValue("@regular_hours", "0.00");
                        addTicketCommand.Parameters.AddWithValue("@overtime_hours", "0.00");
                        addTicketCommand.Parameters.AddWithValue("@holiday_hours", "0.00");
                        // This is the trip charge parsed from the system's service level, or 0.00
                        // when none was found.
                        addTicketCommand.Parameters.AddWithValue("@trip_charge", dTripCharge);
                        addTicketCommand.Parameters.AddWithValue("@invoice_number", "0");
                        addTicketCommand.Parameters.AddWithValue("@ticket_status", zticket_status);
                        addTicketCommand.Parameters.AddWithValue("@regular_rate", "");
                        addTicketCommand.Parameters.AddWithValue("@overtime_rate", "");
                        addTicketCommand.Parameters.AddWithValue("@holiday_rate", "");
                        addTicketCommand.Parameters.AddWithValue("@bypass_warranty", zbypass_warranty);
                        addTicketCommand.Parameters.AddWithValue("@bypass_svclevel", zbypass_svclevel);
                        addTicketCommand.Parameters.AddWithValue("@isinspection", zisinspection);
                        addTicketCommand.Parameters.AddWithValue("@closed_date", zscheduled_for);
                        addTicketCommand.Parameters.AddWithValue("@manual_labor", zmanual_labor);
                        addTicketCommand.Parameters.AddWithValue("@service_company", sSvcCompany);
                        addTicketCommand.Parameters.AddWithValue("@priority", sPriority);
                        addTicketCommand.Parameters.AddWithValue("@category_code", sSvcCategory);
                        addTicketCommand.Parameters.AddWithValue("@expertise", zexpertise);
                        addTicketCommand.Parameters.AddWithValue("@entered_by", "Web: " + zentered_by);
                        addTicketCommand.Parameters.AddWithValue("@invoice_contact", "");
                        addTicketCommand.Parameters.AddWithValue("@service_level", sSvcLevel);
                        addTicketCommand.Parameters.AddWithValue("@usercode", "Web: " + zentered_by);
                        addTicketCommand.Parameters.AddWithValue("@ponumber", "");
                        addTicketCommand.Parameters.AddWithValue("@routecode", "");
                        addTicketCommand.Parameters.AddWithValue("@subcustsiteid", "1");
                        addTicketCommand.Parameters.AddWithValue("@customer_cc_id", "0");
                        addTicketCommand.Parameters.AddWithValue("@customer_bank_id", "");
                        addTicketCommand.Parameters.AddWithValue("@auto_notify", sAccountName);
                        addTicketCommand.Parameters.AddWithValue("@cust_bill_id", 1);
                        addTicketCommand.Parameters.AddWithValue("@cust_contact_id", 1);
                        addTicketCommand.Parameters.AddWithValue("@phone_number_ext", "");
                        addTicketCommand.Parameters.AddWithValue("@inspection_id", 1);
                        addTicketCommand.Parameters.AddWithValue("@service_coordinator_employee_id", 1);
                        addTicketCommand.Parameters.AddWithValue("@bypass_ticketservicecompany", "N");
                        // The parameter is declared as an int InputOutput and seeded with 0. The
                        // procedure returns the new ticket row's id in it.
                        addTicketCommand.Parameters.Add("@service_ticket_id", SqlDbType.Int);
                        addTicketCommand.Parameters["@service_ticket_id"].Direction = System.Data.ParameterDirection.InputOutput;
                        addTicketCommand.Parameters["@service_ticket_id"].Value = 0;
                        addTicketCommand.ExecuteNonQuery();
                        iTicket = Convert.ToInt32(addTicketCommand.Parameters["@service_ticket_id"].Value.ToString());
                    }
                    // Each note string is appended separately, in list order, against the ticket
                    // number and on the same connection cn. An empty list adds no notes.
                    foreach (string s in notes)
                    {
                        FieldNotes.Append(cn, iTicketNumber, s, zentered_by);
                    }
                    // Each attachment is stamped with the ticket number as Reference_1 and the new
                    // row id as Service_Ticket_Id before it is inserted. The Document objects
                    // passed in are changed in place.
                    foreach (Document d in attachments)
                    {
                        d.Reference_1 = iTicketNumber.ToString();
                        d.Service_Ticket_Id = iTicket.ToString();
                        DocumentDAL.Insert(d);
                    }

                    // The commit is reached only after the ticket, every note and every attachment
                    // have gone through without an exception.
                    cn.Commit();
                }
                catch (Exception)
                {
                    // The rollback runs first, and then the bare throw rethrows the original
                    // exception with its stack trace.
                    cn.Rollback();
                    throw;
                }

            }

            return iTicket;
        }

        /// <summary>
        /// Takes a Service_Ticket_Id, such as the one CreateTicket returns. It returns true only
        /// after the commit. On any exception it passes the exception to AppErrors.HandleError and
        /// returns false instead of throwing.
        /// </summary>
        public static bool CreateUserDefRowForNewTicket(int serviceTicketId)
        {
            // This connection is not wrapped in a using block. The finally block disposes it on
            // both the success path and the failure path.
            DbConn dbConn = new DbConn();
            try
            {
                dbConn.Open(true, Database.GetConnMain().ConnectionString);
                // The row is written with three table ids of 1, five empty texts, two zero money
                // values, five 'N' checks and two fixed date strings, all keyed by
                // serviceTicketId.
                Db.Insert(dbConn, "SV_Ticket_Userdef", new Db.DbCol("Service_Ticket_Id", serviceTicketId), new Db.DbCol("Table1_Id", 1), new Db.DbCol("Table2_Id", 1), new Db.DbCol("Table3_Id", 1), new Db.DbCol("Text1", ""), new Db.DbCol("Text2", ""), new Db.DbCol("Text3", ""), new Db.DbCol("Text4", ""),
                    new Db.DbCol("Text5", ""), new Db.DbCol("Money1", 0d), new Db.DbCol("Money2", 0d), new Db.DbCol("Check1", 'N'), new Db.DbCol("Check2", 'N'), new Db.DbCol("Check3", 'N'), new Db.DbCol("Check4", 'N'), new Db.DbCol("Check5", 'N'), new Db.DbCol("Date1", "12/30/1899 00:00:00"), new Db.DbCol("Date2", "12/30/1899 00:00:00"));
                dbConn.Commit();
            }
            catch (Exception ex)
            {
                AppErrors.HandleError(ex);
                return false;
            }
            finally
            {
                dbConn.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Returns a reader over sites for one customer, and the caller must close it. When
        /// serviceId is above 1, the query filters by service company. Otherwise a master account
        /// gets every site that has an active system, and any other account gets only the sites
        /// linked to contactId.
        /// </summary>
        public static SqlDataReader PopulateSiteList(int serviceId, bool masterAccount, int customerId, int contactId, string customerNum)
        {
            string SQLString = "DECLARE @CustID as Int " + Environment.NewLine;
            // The customer id is resolved inside the SQL batch. For example, customerId 0 with
            // customerNum "C100" sets @CustID from AR_Customer by number. customerId 42 gives "SET
            // @CustID = 42", and customerNum is then ignored.
            SQLString += customerId < 1 && !String.IsNullOrEmpty(customerNum) ? "SET @CustID = (SELECT Customer_ID FROM AR_Customer WHERE Customer_Number = @CustNum) " : "SET @CustID = " + customerId.ToString() + " ";
            SqlDataReader rs;

            // A system matches if it names serviceId as its primary service company or as either
            // secondary company. A serviceId of 1 or less falls through to the other branches.
            // This branch returns system-level columns, not just site columns.
            if (serviceId > 1)
            {
                int tempServiceId = serviceId;
                SQLString += Environment.NewLine + "SELECT st.Business_Name, cs.Alarm_Account, cs.Customer_Site_Id,  sys.System_Code, cs.Customer_System_Id, cs.Customer_Id, st.Address_1 " +
                    "FROM AR_Customer_Site st " +
                    " INNER JOIN AR_Customer_System cs ON st.Customer_Site_Id = cs.Customer_Site_Id " +
                    " INNER JOIN SY_System sys ON cs.System_Id = sys.System_Id WHERE (cs.Inactive <> 'Y') " +
                    " AND ((cs.Service_Company_Id = " + tempServiceId.ToString() + ") " +
                    " OR (cs.Secondary_Service_Company_Id1 = " + tempServiceId.ToString() + ") " +
                    " OR (cs.Secondary_Service_Company_Id2 = " + tempServiceId.ToString() + ")) " +
                    " AND cs.customer_id = @CustID ORDER BY st.Business_Name, st.Address_1, sys.System_Code, cs.Alarm_Account";
            }
            else if (masterAccount)
            {
                // Returns site columns only, for sites that have at least one system with Inactive
                // <> 'Y' for the customer. Under SQL comparison rules, systems whose Inactive is
                // NULL do not count.
                SQLString += Environment.NewLine + "SELECT st.Business_Name, st.Customer_Site_Id, st.Address_1 " +
                    " FROM AR_Customer_Site st " +
                    " WHERE st.customer_Site_ID IN " +
                    " (SELECT customer_site_ID FROM AR_Customer_System cs " +
                    "  WHERE (cs.Inactive <> 'Y') " +
                    "  AND cs.customer_id = @CustID)" +
                    " ORDER BY st.Business_Name, st.Address_1";
            }
            else
            {
                // Uses the same site filter as the master branch, but the join to AR_Site_Contact
                // keeps only the sites linked to contactId.
                SQLString += Environment.NewLine + "SELECT st.Business_Name, st.Customer_Site_Id, st.Address_1 " +
                    " FROM AR_Customer_Site st " +
                    " INNER JOIN AR_Site_Contact csc ON st.Customer_Site_Id = csc.Site_Id " +
                    " WHERE st.customer_site_ID IN " +
                    " (SELECT customer_site_ID FROM AR_Customer_System cs " +
                    " WHERE (cs.Inactive <> 'Y') " +
                    " AND cs.customer_id = @CustID) " +
                    " AND csc.Contact_id =" + contactId.ToString() +" ORDER BY st.Business_Name, st.Address_1";
            }
            SqlCommand command = new SqlCommand
            {
                Connection = Database.GetConnMain(),
                CommandText = SQLString
            };
            // @CustNum is added on every call, and a null customerNum is sent as DBNull. The
            // parameter therefore exists even when the batch sets @CustID from customerId.
            command.Parameters.AddWithValue("@CustNum", (object)customerNum ?? DBNull.Value);
            command.Connection.Open();
            // CloseConnection ties the connection to the reader, so the connection opened above
            // closes only when the caller closes the returned reader.
            rs = command.ExecuteReader(CommandBehavior.CloseConnection);
            command.Dispose();
            return rs;
        }

        /// <summary>
        /// Every branch returns the same seven system columns, ordered by business name, address,
        /// system code and alarm account. The branches are checked in order: service company above
        /// 1, then master account, then a positive site id, then the whole customer.
        /// </summary>
        public static SqlDataReader PopulateSystemList(int Service_Id, bool MasterAccount, int Customer_Id, int Contact_Id, int iSiteId)
        {
            string SQLString = "";
            SqlDataReader rs;

            if (Service_Id > 1)
            {
                int tempServiceId = Service_Id;
                // A system matches on its primary service company or either secondary company,
                // limited to Customer_Id. In this branch iSiteId is not applied.
                SQLString = "SELECT st.Business_Name, cs.Alarm_Account, cs.Customer_Site_Id,  sys.System_Code, cs.Customer_System_Id, cs.Customer_Id, st.Address_1 " +
                    "FROM AR_Customer_Site st " +
                    " INNER JOIN AR_Customer_System cs ON st.Customer_Site_Id = cs.Customer_Site_Id " +
                    " INNER JOIN SY_System sys ON cs.System_Id = sys.System_Id WHERE (cs.Inactive <> 'Y') " +
                    " AND ((cs.Service_Company_Id = " + tempServiceId.ToString() + ") " +
                    " OR (cs.Secondary_Service_Company_Id1 = " + tempServiceId.ToString() + ") " +
                    " OR (cs.Secondary_Service_Company_Id2 = " + tempServiceId.ToString() + ")) " +
                    " AND  cs.customer_id = " + Customer_Id.ToString() + " ORDER BY st.Business_Name, st.Address_1, sys.System_Code, cs.Alarm_Account";
            }
            else if (MasterAccount)
            {
                // For master accounts, only iSiteId filters the rows. Customer_Id is not applied,
                // and systems whose Inactive is NULL are counted as active.
                SQLString = "SELECT st.Business_Name, cs.Alarm_Account, cs.Customer_Site_Id, " +
                    "sys.System_Code, cs.Customer_System_Id, cs.Customer_Id, st.Address_1 " +
                    "FROM AR_Customer_Site st " +
                    " INNER JOIN AR_Customer_System cs ON st.Customer_Site_Id = cs.Customer_Site_Id " +
                    " INNER JOIN SY_System sys ON cs.System_Id = sys.System_Id" +
                    " WHERE (cs.Inactive <> 'Y' or cs.Inactive IS NULL) " +
                    " AND st.Customer_Site_Id = " + iSiteId.ToString() + "ORDER BY st.Business_Name, " +
                    "st.Address_1, sys.System_Code, cs.Alarm_Account";
            }
            else if (iSiteId > 0)
            {
                // A positive iSiteId narrows the list to that site's active systems within the
                // customer. Systems with a NULL Inactive are excluded by the <> comparison.
                SQLString = "SELECT st.Business_Name, cs.Alarm_Account, cs.Customer_Site_Id,  sys.System_Code, cs.Customer_System_Id, cs.Customer_Id, st.Address_1 "+
                    " FROM AR_Customer_Site st "+
                    " INNER JOIN AR_Customer_System cs ON st.Customer_Site_Id = cs.Customer_Site_Id "+
                    " INNER JOIN SY_System sys ON cs.System_Id = sys.System_Id WHERE (cs.Inactive <> 'Y') "+
                    "AND cs.customer_id = " + Customer_Id.ToString() + 
                    " AND st.Customer_Site_Id = " + iSiteId.ToString() +
                    " ORDER BY st.Business_Name, st.Address_1, sys.System_Code, cs.Alarm_Account";
            }
            else
            {
                // With no site chosen, the query lists every active system of the customer across
                // all of its sites.
                SQLString = "SELECT st.Business_Name, cs.Alarm_Account, cs.Customer_Site_Id, sys.System_Code, cs.Customer_System_Id, cs.Customer_Id, st.Address_1 "+
                    "FROM AR_Customer_Site st "+
                    " INNER JOIN AR_Customer_System cs ON st.Customer_Site_Id = cs.Customer_Site_Id "+
                    " INNER JOIN SY_System sys ON cs.System_Id = sys.System_Id WHERE (cs.Inactive <> 'Y') "+
                    "AND cs.customer_id = " + Customer_Id.ToString() + " ORDER BY st.Business_Name, st.Address_1, sys.System_Code, cs.Alarm_Account";
            }
            SqlCommand command = new SqlCommand
            {
                Connection = Database.GetConnMain(),
                CommandText = SQLString
            };
            command.Connection.Open();
            // As in PopulateSiteList, the connection stays open until the caller closes the
            // returned reader.
            rs = command.ExecuteReader(CommandBehavior.CloseConnection);
            command.Dispose();
            return rs;
        }

        /// <summary>
        /// Lists only active problems flagged Use_LansaLor = 'Y', skipping Problem_Id 1, ordered by
        /// description. The caller must close the reader to release the connection.
        /// </summary>
        public static SqlDataReader PopulateProblemList()
        {
            SqlDataReader rs;
            //Problems
            string SQLString = "SELECT Problem_Code, Description FROM SV_Problem WHERE Inactive = 'N' AND Problem_Id > 1 AND Use_LansaLor = 'Y' ORDER BY Description";
            //Populate Queries
            SqlCommand command = new SqlCommand
            {
                Connection = Database.GetConnMain(),
                CommandText = SQLString
            };
            // This opens the connection returned by Database.GetConnMain. The ExecuteReader call
            // below makes closing the reader close that connection.
            command.Connection.Open();
            //Execute Query
            rs = command.ExecuteReader(CommandBehavior.CloseConnection);
            command.Dispose();
            return rs;
        }

    }
}
