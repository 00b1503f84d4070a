/*
 * Stores and reads notes attached to service tickets. Append adds one note through a stored
 * procedure, either on the main connection or inside a caller's connection and transaction.
 * GetNotes reads a ticket's notes back as FieldNotes objects, filtered by access level, with one
 * property per table column.
 */
using MelneRex;
using MelneRex.Data;
using LansaLor.SWSCore;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace LansaLor.SWSSrv
{
	public class FieldNotes
	{
		public int Service_Ticket_Notes_Id { get; set; }
		public int Service_Ticket_Id { get; set; }
		public String Notes { get; set; }
		public int Access_Level { get; set; }
		public String UserCode { get; set; }
		public DateTime Entered_Date { get; set; }
		public String Edit_UserCode { get; set; }
		public DateTime Edit_Date { get; set; }
		public String Is_Resolution { get; set; }

		public static int Append(DbConn dbConn, int iTicketNumber, string sComments, String sUserName)
		{
			int iReturnValue = 1;

			((dbConn != null) ? dbConn.Connection : Database.GetConnMain()).ExecuteCommandWhileOpen(CommandType.StoredProcedure,
					null,
					cmd =>
					{
						// When a DbConn is given, the command joins its transaction, so the note
						// commits or rolls back together with the caller's other work.
						if (dbConn != null)
						{
							cmd.Transaction = dbConn.Transaction;
						}

						cmd.CommandText = "Service_Ticket_Note_Add";

						cmd.Parameters.Add(Database.SetParam("svc_tkt_number", iTicketNumber, ParameterDirection.Input));
						cmd.Parameters.Add(Database.SetParam("note", sComments, ParameterDirection.Input));
						// Notes are always added at access level 1, the lowest level, so GetNotes
						// shows them to non-employees as well.
						cmd.Parameters.Add(Database.SetParam("access_lvl", 1, ParameterDirection.Input));
						// Both user codes get a "Web: " prefix. Both dates take the local time at
						// the moment each parameter is built.
						cmd.Parameters.Add(Database.SetParam("usercode", "Web: " + sUserName, ParameterDirection.Input));
						cmd.Parameters.Add(Database.SetParam("entered_date", DateTime.Now, ParameterDirection.Input));
						cmd.Parameters.Add(Database.SetParam("edit_usercode", "Web: " + sUserName, ParameterDirection.Input));
						cmd.Parameters.Add(Database.SetParam("edit_date", DateTime.Now, ParameterDirection.Input));
						cmd.Parameters.Add(Database.SetParam("is_resolution", "N", ParameterDirection.Input));
						cmd.Parameters.Add(Database.SetParam("noteid", iReturnValue, ParameterDirection.Output));
						cmd.ExecuteNonQuery();
					}
				);

			return iReturnValue;
		}

		public static ArrayList GetNotes(int serviceTicketId, bool isEmployee = false)
		{
			ArrayList ret = new ArrayList();

			// Employees see notes at levels 1 and 2; everyone else sees only level 1 and below.
			int accessLvl = (isEmployee == true) ? 2 : 1;

			Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text,
					new SqlParameter[] { new SqlParameter("p1", serviceTicketId), new SqlParameter("p2", accessLvl) },
					cmd =>
					{
						// Sorting by note id returns a ticket's notes in the order their ids were
						// assigned.
						cmd.CommandText = @"SELECT *  FROM SV_Service_Ticket_Notes  WHERE ((Service_Ticket_Id = @p1) AND (Access_Level <= @p2))  ORDER BY Service_Ticket_Notes_Id;";

						using (var rdr = cmd.ExecuteReader())
						{
							while (rdr.Read())
							{
								// Each row becomes a FieldNotes object, with numbers and dates
								// parsed from their string form.
								FieldNotes fieldNotes = new FieldNotes()
								{
									Access_Level = int.Parse(rdr["Access_Level"].ToString()),
									Edit_Date = DateTime.Parse(rdr["Edit_Date"].ToString()),
									Edit_UserCode = rdr["Edit_UserCode"].ToString(),
									Entered_Date = DateTime.Parse(rdr["Entered_Date"].ToString()),
									Is_Resolution = rdr["Is_Resolution"].ToString(),
									Notes = rdr["Notes"].ToString(),
									Service_Ticket_Id = int.Parse(rdr["Service_Ticket_Id"].ToString()),
									Service_Ticket_Notes_Id = int.Parse(rdr["Service_Ticket_Notes_Id"].ToString()),
									UserCode = rdr["UserCode"].ToString()
								};
								ret.Add(fieldNotes);
							}
						}
					}
				);

			return ret;
		}
	}
}
