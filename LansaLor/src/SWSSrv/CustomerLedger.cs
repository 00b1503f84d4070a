/*
 * Fetches a customer's ledger into a DataTable and then fills its running balance in memory.
 * GetData runs the ledger procedure for the customer found by number and returns rows with
 * RunningTotal set to zero. CalculateRunningTotal must run afterwards on that same table, walking
 * its rows in order, to replace those zeros.
 */
using MelneRex;
using MelneRex.Data;
using LansaLor.SWSCore;
using System.Data;
using System.Data.SqlClient;

namespace LansaLor.SWSSrv
{
	public class CustomerLedger
	{
		public DataTable GetData(string customerNumber)
		{
			DataTable dt = new DataTable();

			Database.GetConnMain().ExecuteCommandWhileOpen(CommandType.Text,
					new SqlParameter[]
					{
						Database.SetParam("CustomerNumber",customerNumber, ParameterDirection.Input,0)
					},
					cmd =>
					{
						// The first character of Trans_Type becomes sort_code, the first two
						// characters are cut from Trans_Type, and '->' in descriptions is
						// HTML-escaped. If no customer matches the number, @CustID is null.
						cmd.CommandText = @"DECLARE @CustID AS INT;
SET @CustID = (SELECT Customer_Id FROM AR_Customer WHERE Customer_Number = @CustomerNumber);
        
DECLARE @temp TABLE
(
sort_code varchar(1),
Trans_Type varchar(255),
Trans_Date datetime,
Trans_Description varchar(255),
Total money,
Amount money,
RunningTotal money
);

INSERT @TEMP(Trans_Type, Trans_Date, Trans_Description, Total, Amount, RunningTotal) exec Customer_Ledger @CustID

UPDATE @temp SET sort_code = Substring(Trans_Type,1,1), Trans_Type = SUBSTRING(Trans_Type, 3, LEN(Trans_Type) - 2), Trans_Description = REPLACE(Trans_Description, '->', '-&gt;'), RunningTotal = 0

SELECT * FROM @temp";

						using (var rdr = cmd.ExecuteReader())
						{
							dt.Load(rdr);
						}
					}
				);

			return dt;
		}

		public void CalculateRunningTotal(DataTable table)
		{
			var sortCode = "";
			var amount = (decimal)0.00;
			var runningTotal = (decimal)0.00;
			var isDebit = false;

			foreach (DataRow row in table.Rows)
			{
				sortCode = row["sort_code"].ToStringOrDefault("");
				amount = (decimal)row["Amount"];
				isDebit = false;

				// Codes 0, 6, 8 and A add the amount, and codes 2, B and 4 subtract it. Any other
				// code leaves the balance as it was but still writes it to the row. For example,
				// amounts 100 (code 0) then 30 (code 2) give 100, then 70.
				switch (sortCode)
				{
					case "0":
					case "6":
					case "8":
					case "A":
						runningTotal += amount;
						break;
					case "2":
					case "B":
					case "4":
						isDebit = true;
						break;
				}

				if (isDebit == true)
				{
					runningTotal -= amount;
				}

				row["RunningTotal"] = runningTotal;
			}
		}

	}
}
