/*
 * Reads and writes ACH batch rows keyed by batch code. Refresh and Add run on a connection and
 * optional transaction supplied by the caller, opening the connection only when it is closed, so
 * they can take part in a posting transaction such as the deposit batch step. Update and Delete
 * open and close their own connection from the constructor's string, and do nothing when the batch
 * code is blank.
 */
using PaymentProcessing.Extensions;
using PaymentProcessing.Models.Processors;
using System;
using System.Data;
using System.Data.SqlClient;

namespace PaymentProcessing.Data.Processors
{
	public class ACHBatchHandler
	{
		string _connectionString;

		/// <summary>
		/// Refresh and Add work on the caller's connection; Update and Delete open their own on
		/// this connection string.
		/// </summary>
		public ACHBatchHandler(string connectionString = null)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// Fills item from ACH_Batch_Get by column position 1 through 12; column 0 is not read. A
		/// blank code or a missing row leaves item unchanged, which callers use to detect a new
		/// batch. The procedure's column order must match these ordinals.
		/// </summary>
		public void Refresh(ACHBatch item, SqlConnection connection, SqlTransaction transaction = null)
		{
			if (!string.IsNullOrWhiteSpace(item.BatchCode))
			{
				using (var cmd = new SqlCommand("dbo.ACH_Batch_Get", connection))
				{
					// Set only when one is given, so the command joins the caller's transaction.
					// SqlClient rejects a command without a transaction on a connection that has a
					// pending local transaction.
					if (transaction != null)
						cmd.Transaction = transaction;
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandTimeout = 0;
					cmd.Parameters.AddWithValue("@batchcode", item.BatchCode);


					if (connection.State == ConnectionState.Closed)
						connection.Open();
					using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
					{
						if (!reader.Read()) return;//there is no record to update

						item.SubmittedDate = reader.GetDateTime(1);
						item.SubmittedBy = reader.GetString(2);
						item.Returned = (reader.GetYN(3)) ? "Y" : "N";
						item.PostedDate = reader.GetDateTime(4);
						item.PostedBy = reader.GetString(5);
						item.DepositBatchId = reader.GetInt32(6);
						item.ArchiveFileName = reader.GetString(7);
						item.TypeCAB = Convert.ToString(reader.GetString(8));
						item.Closed = (reader.GetYN(9)) ? "Y" : "N";
						item.BranchCode = reader.GetString(10);
						item.HoldDate = reader.GetDateTime(11);
						item.MerchantId = reader.GetString(12);
					}
				}
			}
		}

		/// <summary>
		/// Inserts every field of item, including branch, hold date and merchant id. Unlike the
		/// other methods, it does not check the batch code.
		/// </summary>
		public void Add(ACHBatch item, SqlConnection connection, SqlTransaction transaction = null)
		{
			using (var cmd = new SqlCommand("dbo.ACH_Batch_ADD", connection))
			{
				if (transaction != null)
					cmd.Transaction = transaction;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@batchcode", item.BatchCode);
				cmd.Parameters.AddWithValue("@submit_date", item.SubmittedDate);
				cmd.Parameters.AddWithValue("@submitted_by", item.SubmittedBy);
				cmd.Parameters.AddWithValue("@returned", item.Returned);
				cmd.Parameters.AddWithValue("@post_date", item.PostedDate);
				cmd.Parameters.AddWithValue("@posted_by", item.PostedBy);
				cmd.Parameters.AddWithValue("@deposit_batch_id", item.DepositBatchId);
				cmd.Parameters.AddWithValue("@archive_file", item.ArchiveFileName);
				cmd.Parameters.AddWithValue("@type_cab", item.TypeCAB);
				cmd.Parameters.AddWithValue("@closed", item.Closed);
				cmd.Parameters.AddWithValue("@branch", item.BranchCode);
				cmd.Parameters.AddWithValue("@holdback", item.HoldDate);
				cmd.Parameters.AddWithValue("@merchantid", item.MerchantId);
				if (connection.State == ConnectionState.Closed)
					connection.Open();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Uses the connection string given to the constructor, and runs outside any caller
		/// transaction.
		/// </summary>
		public void Update(ACHBatch item)
		{
			// Only the submission, posting, deposit batch, archive, type and closed fields are
			// sent; branch, hold date and merchant id are not passed.
			if (!string.IsNullOrWhiteSpace(item.BatchCode))
			{
				using (var conn = new SqlConnection(_connectionString))
				{
					using (var cmd = new SqlCommand("dbo.ACH_Batch_Upd", conn))
					{
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.CommandTimeout = 0;

						cmd.Parameters.AddWithValue("@Batch_Code", item.BatchCode);
						cmd.Parameters.AddWithValue("@Submit_Date", item.SubmittedDate);
						cmd.Parameters.AddWithValue("@Submitted_By", item.SubmittedBy);
						cmd.Parameters.AddWithValue("@Return", item.Returned);
						cmd.Parameters.AddWithValue("@Post_Date", item.PostedDate);
						cmd.Parameters.AddWithValue("@Posted_By", item.PostedBy);
						cmd.Parameters.AddWithValue("@Deposit_Batch_Id", item.DepositBatchId);
						cmd.Parameters.AddWithValue("@ArchiveFileName", item.ArchiveFileName);
						cmd.Parameters.AddWithValue("@Type_CAB", item.TypeCAB);
						cmd.Parameters.AddWithValue("@Closed", item.Closed);
						conn.Open();

						cmd.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Removes the batch row by code with a direct DELETE on its own connection; a blank code
		/// does nothing.
		/// </summary>
		public void Delete(ACHBatch item)
		{
			if (!string.IsNullOrWhiteSpace(item.BatchCode))
			{
				using (var conn = new SqlConnection(_connectionString))
				{
					using (var cmd = new SqlCommand("DELETE dbo.AR_ACH_Batch WHERE Batch_Code = @Batch_Code", conn))
					{
						cmd.CommandType = CommandType.Text;
						cmd.CommandTimeout = 0;
						cmd.Parameters.AddWithValue("@Batch_Code", item.BatchCode);
						conn.Open();
						cmd.ExecuteNonQuery();
					}
				}
			}
		}

	}
}
