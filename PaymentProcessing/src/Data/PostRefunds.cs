/*
 * Posts EFT refunds against customer credit memos, with one database transaction per call.
 * DoPosting logs the refund and finds or creates a reversal deposit batch for the posting date. It
 * then adds a negative deposit check and check detail and posts the ACH payment under a PYMT
 * register, then records a positive credit detail and raises the credit's used amount under an
 * UNAP register. The DoRefundFailedSettlement overloads look up the credit by trace number or ACH
 * id on a separate connection, then add a negative credit detail and lower the used amount. Every
 * write helper runs on the inherited Connection and Transaction, so BeginTransaction comes before
 * any of them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Deposits;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors.Logging;

namespace PaymentProcessing.Data
{
	public sealed class PostRefunds : PostingBase
	{
		/// <summary>
		/// Branch of the customer being posted. DoPosting sets it before any deposit record is
		/// made, and both the new ACH batch and the deposit check copy it onto their rows.
		/// </summary>
		string _BranchCode;
		readonly DebugLogger _logger = new DebugLogger();

		/// <summary>
		/// Description is the same for every posting made by this instance. postingDate drives the
		/// batch name, the deposit dates and the ACH batch dates.
		/// </summary>
		public PostRefunds(string userCode, string connectionString, DateTime postingDate)
		{
			this.UserCode = userCode;
			this.ConnectionString = connectionString;
			this.Description = "REFUNDING Credit to EFT";
			this.PostingDate = postingDate;
		}

		/// <summary>
		/// Post a Refund to Misc Income
		/// </summary>
		public string DoPosting(string custNumber, int creditId, string creditNumber, decimal refundAmt, decimal prevRefundedAmt, string refundsGLAcct, AchTransaction trans)
		{
			var retVal = string.Empty;

			try
			{
				// Looked up before the transaction starts. A customer without a branch gets "N/A"
				// on the ACH batch and the deposit check.
				_BranchCode = Branches.BranchHandler.GetCustomerBranch(ConnectionString, custNumber)?.Code ?? "N/A";

				BeginTransaction();
				_AddMessageToLog("AR_Customer", "A", "Customer_Number", custNumber, string.Empty, string.Format("Refund EFT Transaction from Credit Memo: {0}", creditNumber), string.Empty, string.Empty, string.Empty);

				//	create deposit batch
				var batchName = _GetBatchName(trans, trans.MerchantId, true);

				// The deposit side uses the negated amount, so a 40.00 refund enters the batch,
				// the check and the check detail as -40.00. A blank card type marks the batch as a
				// bank (ACH) batch rather than a card batch.
				var depositBatchId = _CreateDepositBatch(batchName, refundAmt * -1, string.IsNullOrWhiteSpace(trans.CardType));
				//	create deposit check
				if (depositBatchId > 1)
				{
					// Each stage goes on only when the id from the previous stage is greater than
					// 1; otherwise the later steps are skipped and retVal stays empty.
					var depositCheckId = _CreateDepositCheck(trans.AchId, depositBatchId, PostingDate, trans.PaymentMethodCode, custNumber, refundAmt * -1, _BranchCode, batchName);
					//	create deposit batch detail
					if (depositCheckId > 1)
					{
						// The transaction's misc account and category are used first. The refunds
						// GL account and "N/A" are used only when those are null.
						var depositCheckDetailId = _CreateDepositCheckDetail(depositBatchId, depositCheckId, trans.MiscAccountCode ?? refundsGLAcct, refundAmt * -1, trans.CategoryCode ?? "N/A");
						if (depositCheckDetailId > 1)
						{
							Reference = custNumber;
							RegisterType = "PYMT";
							// Two register postings follow in order: PYMT wraps the ACH payment
							// post, then UNAP wraps the credit detail and the credit update. Each
							// Start is closed by Finish before the next Start begins.
							Start();
							// This early return rolls the transaction back first.
							if (PostingId == 0) { RollbackTransaction(); return "Posting Start returned zero!"; }

							// ACH_Post receives the new deposit check id, which ties the ACH
							// transaction to the negative deposit check.
							_PostPayment(trans.AchId, depositCheckId);
							Finish();
							RegisterType = "UNAP";
							Start();
							if (PostingId == 0) { RollbackTransaction(); return "Posting Start returned zero!"; }

							LockTest();
							// The credit detail uses the positive refund amount, type "M" and
							// invoice 0. A result of 0 or less rolls back and returns a message.
							var creditDetailId = _AddCreditDetail(creditId, "M", 0, refundsGLAcct, refundAmt, "N/A", "N", UserCode);
							if (creditDetailId <= 0)
							{
								RollbackTransaction();
								return "Failed to create Credit Detail record!";
							}

							// Used_Amount is overwritten, not incremented, so the new total is
							// computed here: 10.00 already refunded plus a 40.00 refund stores
							// 50.00.
							_UpdateCredit(creditId, prevRefundedAmt + refundAmt);
							Finish();

							// The single commit for the whole refund, reached only after every
							// stage has succeeded.
							CommitTransaction();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// An exception from any helper undoes all writes made by this call, including a
				// null output id that fails its cast. The caller receives the exception message
				// instead of an empty string.
				RollbackTransaction();
				_logger.Write(ex, "");
				return ex.Message;
			}

			return retVal;
		}

		/// <summary>
		/// Unapplies the initial payment and creates a credit memo and credit detail for the payment method (e.g. ach credit, wire credit) to be refunded.
		/// </summary>
		public string DoRefundFailedSettlement(string traceNumber)
		{
			// The reader carries its own connection, which is closed when the using block disposes
			// the reader. Only the first matching row is read.
			using (var reader = _GetCreditInfo(traceNumber))
			{
				if (reader.Read())
				{
					// Null columns fall back to 0 or null rather than throwing.
					var achId = reader.ReadInt("ACH_Id") ?? 0;
					var custNumber = reader.ReadString("Customer_Number");
					var creditId = reader.ReadInt("Credit_Id") ?? 0;
					var creditNumber = reader.ReadInt("Credit_Number") ?? 0;
					var refundAmt = reader.ReadDecimal("Amount") ?? 0M;
					// refundAmt comes from the Amount column and creditUsed from Used_Amount, so the
					// later Used_Amount update is creditUsed - refundAmt.
					var creditUsed = reader.ReadDecimal("Used_Amount") ?? 0M;
					var acctCode = reader.ReadString("Account_Code");

					return DoRefundFailedSettlement(custNumber, creditId, creditNumber, refundAmt, creditUsed, acctCode, achId);

				}
				else
				{
					// No credit matches the trace number, so nothing is written and no transaction
					// is opened.
					return "No Matching Credit found.";
				}
			}
		}

		public string DoRefundFailedSettlement(int achId)
		{
			// Same lookup keyed by ACH id. The achId given to this method is passed on, rather
			// than the one read from the row.
			using (var reader = _GetCreditInfo(achId))
			{
				if (reader.Read())
				{
					var custNumber = reader.ReadString("Customer_Number");
					var creditId = reader.ReadInt("Credit_Id") ?? 0;
					var creditNumber = reader.ReadInt("Credit_Number") ?? 0;
					var refundAmt = reader.ReadDecimal("Amount") ?? 0M;
					var creditUsed = reader.ReadDecimal("Used_Amount") ?? 0M;
					var acctCode = reader.ReadString("Account_Code");

					return DoRefundFailedSettlement(custNumber, creditId, creditNumber, refundAmt, creditUsed, acctCode, achId);

				}
				else
				{
					return "No Matching Credit found.";
				}
			}
		}

		/// <summary>
		/// Unapplies the initial payment and creates a credit memo and credit detail for the payment method (e.g. ach credit, wire credit) to be refunded.
		/// </summary>
		public string DoRefundFailedSettlement(string custNumber, int creditId, int creditNumber, decimal refundAmt, decimal creditUsed, string refundsGLAcct, int achId)
		{
			var retVal = string.Empty;

			try
			{
				// The whole reversal runs in one transaction under a single UNAP register posting.
				BeginTransaction();
				_AddMessageToLog("AR_Customer", "A", "Customer_Number", custNumber, string.Empty, string.Format("Failed to Refund EFT Transaction from Credit Memo: {0}", creditNumber), string.Empty, string.Empty, string.Empty);

				Reference = custNumber;
				RegisterType = "UNAP";
				Start();
				if (PostingId == 0) { RollbackTransaction(); return "Posting Start returned zero!"; }

				LockTest();
				// A negative credit detail offsets the refund, so a 40.00 refund adds a -40.00
				// detail.
				var creditDetailId = _AddCreditDetail(creditId, "M", 0, refundsGLAcct, (refundAmt * -1), "N/A", "N", UserCode);
				if (creditDetailId <= 0)
				{
					RollbackTransaction();
					return "Failed to create Credit Detail record!";
				}

				// Example: with Used_Amount 100.00 and a 40.00 refund, the credit is set to 60.00.
				_UpdateCredit(creditId, creditUsed - refundAmt);//subtract because credit detail is for negative  amount
				Finish();

				CommitTransaction();
			}
			catch (Exception ex)
			{
				RollbackTransaction();
				_logger.Write(ex, "");
				return ex.Message;
			}
			return retVal;
		}

		/// <summary>
		/// Writes one audit row through Edit_Log_Add on the current transaction, so a rollback also
		/// removes this log entry. A CommandTimeout of 0 means the command waits with no time
		/// limit.
		/// </summary>
		private void _AddMessageToLog(string tableName, string editTypeAud, string keyField, string keyData, string systemComm, string comments, string editColumn, string oldData, string newData)
		{
			using (var eleCmd = new SqlCommand("dbo.Edit_Log_Add", Connection, Transaction))
			{
				eleCmd.CommandType = CommandType.StoredProcedure;
				eleCmd.CommandTimeout = 0;
				eleCmd.Parameters.AddWithValue("@usercode", UserCode);
				eleCmd.Parameters.AddWithValue("@tablename", tableName);
				eleCmd.Parameters.AddWithValue("@edit_type_aud", editTypeAud);
				eleCmd.Parameters.AddWithValue("@keyfield", keyField);
				eleCmd.Parameters.AddWithValue("@keydata", keyData);
				eleCmd.Parameters.AddWithValue("@systemcomm", systemComm);
				eleCmd.Parameters.AddWithValue("@comments", comments);
				eleCmd.Parameters.AddWithValue("@edit_column", editColumn);
				eleCmd.Parameters.AddWithValue("@old_data", oldData);
				eleCmd.Parameters.AddWithValue("@new_data", newData);
				eleCmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds one credit detail dated today rather than the posting date, and returns the new id
		/// from the output parameter.
		/// </summary>
		private int _AddCreditDetail(int creditId, string typeIM, int invNumber, string incomeAcctCode, decimal amt, string categoryCode, string reveresed, string userCode)
		{
			using (var cmd = new SqlCommand("dbo.Credit_Detail_ADD", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@credit_id", creditId);
				cmd.Parameters.AddWithValue("@date", DateTime.Today.Date);
				cmd.Parameters.AddWithValue("@type_im", typeIM);
				cmd.Parameters.AddWithValue("@invoice_number", invNumber);
				cmd.Parameters.AddWithValue("@income_account_code", incomeAcctCode);
				cmd.Parameters.AddWithValue("@amount", amt);
				cmd.Parameters.AddWithValue("@category_code", categoryCode);
				cmd.Parameters.AddWithValue("@reversed", reveresed);
				cmd.Parameters.AddWithValue("@usercode", userCode);
				cmd.Parameters.Add("@credit_detail_id", SqlDbType.Int).Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				var cd_id = 0;
				// If the output is null or not numeric, TryParse leaves cd_id at 0, which callers
				// treat as a failure.
				int.TryParse(cmd.Parameters["@credit_detail_id"].Value.ToString(), out cd_id);

				return cd_id;
			}
		}

		/// <summary>
		/// Sets Used_Amount to the given absolute value; callers pass the total they have already
		/// computed.
		/// </summary>
		private void _UpdateCredit(int creditId, decimal usedAmt)
		{
			var sql = "UPDATE AR_Credit SET Used_Amount = @usedAmt WHERE Credit_Id = @creditId";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@usedAmt", usedAmt);
				cmd.Parameters.AddWithValue("@creditId", creditId);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs outside the posting transaction, on a new connection that the returned reader
		/// closes when it is disposed, so the caller must dispose the reader. The ACH row is
		/// matched to credit details by customer, amount and misc income account, so several
		/// details can match; SingleRow returns only the first.
		/// </summary>
		private IDataReader _GetCreditInfo(int achId)
		{
			var conn = new SqlConnection(ConnectionString);
			var sql = @"SELECT a.ACH_Id, v.Credit_Id, v.Credit_Number, v.Amount, v.Used_Amount, gl.Account_Code, cu.Customer_Number 
FROM (SELECT cr.Customer_Id, cd.Amount, cd.Date, cd.Misc_Inc_Account_Id, cr.Credit_Id, cr.Credit_Number, cr.Used_Amount 
FROM dbo.AR_Credit_Detail cd INNER JOIN dbo.AR_Credit cr ON cd.Credit_Id = cr.Credit_Id) v 
INNER JOIN dbo.AR_ACH a ON a.Customer_Id = v.Customer_Id AND a.Amount = v.Amount AND a.Misc_Account_Id = v.Misc_Inc_Account_Id 
INNER JOIN dbo.GL_Account gl ON v.Misc_Inc_Account_Id = gl.Account_Id 
INNER JOIN dbo.AR_Customer cu ON a.Customer_Id = cu.Customer_Id 
WHERE a.ACH_Id = @ACH_Id;";

			using (var cmd = new SqlCommand(sql, conn))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@ACH_Id", achId);
				conn.Open();
				return cmd.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.CloseConnection);
			}
		}

		/// <summary>
		/// Same query as the ACH-id version, keyed by trace number instead.
		/// </summary>
		private IDataReader _GetCreditInfo(string traceNumber)
		{
			var conn = new SqlConnection(ConnectionString);
			var sql = @"SELECT a.ACH_Id, v.Credit_Id, v.Credit_Number, v.Amount, v.Used_Amount, gl.Account_Code, cu.Customer_Number 
FROM (SELECT cr.Customer_Id, cd.Amount, cd.Date, cd.Misc_Inc_Account_Id, cr.Credit_Id, cr.Credit_Number, cr.Used_Amount 
FROM dbo.AR_Credit_Detail cd INNER JOIN dbo.AR_Credit cr ON cd.Credit_Id = cr.Credit_Id) v 
INNER JOIN dbo.AR_ACH a ON a.Customer_Id = v.Customer_Id AND a.Amount = v.Amount AND a.Misc_Account_Id = v.Misc_Inc_Account_Id 
INNER JOIN dbo.GL_Account gl ON v.Misc_Inc_Account_Id = gl.Account_Id 
INNER JOIN dbo.AR_Customer cu ON a.Customer_Id = cu.Customer_Id 
WHERE a.Trace_Number = @trace_Number;";

			using (var cmd = new SqlCommand(sql, conn))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@trace_Number", traceNumber);
				conn.Open();
				return cmd.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.CloseConnection);
			}
		}

		/// <summary>
		/// Builds the batch code from an optional "R", the merchant id, "_", a card tag and the
		/// posting date as yyyyMMdd. For example, a reversal for merchant "M1" with a blank card
		/// type gives "RM1_ACH" followed by the eight-digit date. "AMER" keeps its own tag, and any
		/// other card type gives "CC". When isReversal is false, rev is null, which concatenation
		/// treats as nothing.
		/// </summary>
		private string _GetBatchName(ITransPostingInfo transaction, string merchantId, bool isReversal)
		{
			var rev = (isReversal) ? "R" : default(string);
			var retVal = rev + merchantId + "_";
			if (string.IsNullOrWhiteSpace(transaction.CardType))
				retVal += "ACH";
			else if (transaction.CardType == "AMER")
				retVal += "AMER";
			else
				retVal += "CC";
			retVal += PostingDate.ToString("yyyyMMdd");
			return retVal;
		}

		/// <summary>
		/// Looks up the ACH batch for this code on the current transaction. If Refresh finds no
		/// row, DepositBatchId stays 0 and a new deposit batch and a matching ACH batch are
		/// created. Otherwise the amount is added to the existing deposit batch, so refunds with
		/// the same merchant, card tag and posting date share one batch.
		/// </summary>
		private int _CreateDepositBatch(string batchName, decimal amount, bool isBank)
		{
			var achBatchHandler = new ACHBatchHandler();
			var achBatch = new ACHBatch { BatchCode = batchName };

			achBatchHandler.Refresh(achBatch, Connection, Transaction);

			var depBatch = new DepositBatch();
			if (achBatch.DepositBatchId == 0)
			{
				depBatch.CreatedBy = UserCode;
				depBatch.Date = PostingDate;
				depBatch.Description = batchName;
				depBatch.EnteredAmount = amount;
				// isBank picks the memo here and TypeCAB below: "ACH Transactions" and "A" for
				// bank, "CC Transactions" and "C" for card.
				depBatch.Memo = isBank ? "ACH Transactions" : "CC Transactions";
				depBatch.ReadyToDeposit = "N";
				depBatch.TapeTotal = amount;

				depBatch.DepositBatchId = _CreateDepositBatch(depBatch);

				achBatch.BatchCode = batchName;
				achBatch.SubmittedDate = DateTime.Now;
				achBatch.SubmittedBy = UserCode;
				achBatch.Returned = "N";
				achBatch.PostedDate = PostingDate;
				achBatch.PostedBy = UserCode;
				achBatch.DepositBatchId = depBatch.DepositBatchId;
				achBatch.ArchiveFileName = string.Empty;
				achBatch.TypeCAB = isBank ? "A" : "C";
				achBatch.Closed = "N";
				achBatch.BranchCode = _BranchCode;
				achBatch.HoldDate = PostingDate;
				achBatch.MerchantId = "";


				achBatchHandler.Add(achBatch, Connection, Transaction);
			}
			else
			{
				depBatch.DepositBatchId = achBatch.DepositBatchId;
				depBatch.EnteredAmount += amount;
				depBatch.TapeTotal += amount;

				// These values are added to the stored totals by _UpdateDepositBatch rather than
				// replacing them.
				_UpdateDepositBatch(depBatch);
			}
			return depBatch.DepositBatchId;
		}

		/// <summary>
		/// Inserts the batch through Deposit_Batch_ADD and returns the new id from the output
		/// parameter.
		/// </summary>
		private int _CreateDepositBatch(DepositBatch depBatch)
		{
			using (var cmd = new SqlCommand("dbo.Deposit_Batch_ADD", this.Connection, this.Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;

				cmd.Parameters.AddWithValue("@description", depBatch.Description);
				cmd.Parameters.AddWithValue("@date", depBatch.Date);
				cmd.Parameters.AddWithValue("@tape_total", depBatch.TapeTotal);
				cmd.Parameters.AddWithValue("@entered_amount", depBatch.TapeTotal);
				cmd.Parameters.AddWithValue("@memo", depBatch.Description);
				cmd.Parameters.AddWithValue("@ready_to_deposit", depBatch.ReadyToDeposit);
				cmd.Parameters.AddWithValue("@check_21", "N");
				cmd.Parameters.AddWithValue("@created_by", depBatch.CreatedBy);
				var param = new SqlParameter("@deposit_batch_id", SqlDbType.Int);
				param.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(param);

				cmd.ExecuteNonQuery();

				return Convert.ToInt32(param.Value);
			}
		}

		private void _UpdateDepositBatch(DepositBatch depBatch)
		{
			// Increments rather than overwrites: a stored Tape_Total of 500.00 plus a -40.00
			// refund becomes 460.00.
			var sql = "UPDATE AR_Deposit_Batch SET Tape_Total = Tape_Total + @tapeTotal, Entered_Amount = Entered_Amount + @enteredAmount WHERE Deposit_Batch_Id = @depositBatchId";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@tapeTotal", depBatch.TapeTotal);
				cmd.Parameters.AddWithValue("@enteredAmount", depBatch.EnteredAmount);
				cmd.Parameters.AddWithValue("@depositBatchId", depBatch.DepositBatchId);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Inserts the deposit check, then a second statement on the same transaction stamps the
		/// ACH id onto it, so the check links back to the ACH row.
		/// </summary>
		private int _CreateDepositCheck(int achId, int depositBatchId, DateTime date,
			string paymentMethod, string customerNumber, decimal amount, string branchCode, string memo)
		{
			int depositCheckId;
			using (var cmd = new SqlCommand("dbo.Deposit_Check_ADD", this.Connection, this.Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;

				cmd.Parameters.AddWithValue("@deposit_batch_id", depositBatchId);
				cmd.Parameters.AddWithValue("@transaction_date", date);
				cmd.Parameters.AddWithValue("@payment_method_code", paymentMethod);
				cmd.Parameters.AddWithValue("@type_cveo", "C");
				cmd.Parameters.AddWithValue("@customer_number", customerNumber);
				cmd.Parameters.AddWithValue("@vendor_code", "");
				cmd.Parameters.AddWithValue("@employee_code", "");
				cmd.Parameters.AddWithValue("@other", "");
				cmd.Parameters.AddWithValue("@check_number", "ACH Processing");
				cmd.Parameters.AddWithValue("@check_date", date.Date);
				cmd.Parameters.AddWithValue("@amount", amount);
				cmd.Parameters.AddWithValue("@memo", memo);
				cmd.Parameters.AddWithValue("@branch_code", branchCode);
				cmd.Parameters.AddWithValue("@has_image", "N");
				cmd.Parameters.Add("@deposit_check_id", SqlDbType.Int).Direction = ParameterDirection.Output;

				cmd.ExecuteNonQuery();
				// Direct cast: a null output id throws, and DoPosting catches that and rolls back.
				depositCheckId = (int)cmd.Parameters["@deposit_check_id"].Value;

			}
			using (SqlCommand cmdLinkDepCheck = new SqlCommand("update AR_Deposit_Check " +
				"set Ach_Id = @achId where Deposit_Check_Id = @depositCheckId", Connection, Transaction))
			{
				cmdLinkDepCheck.CommandType = CommandType.Text;
				cmdLinkDepCheck.Parameters.AddWithValue("@achId", achId);
				cmdLinkDepCheck.Parameters.AddWithValue("@depositCheckId", depositCheckId);
				cmdLinkDepCheck.ExecuteNonQuery();
			}
			return depositCheckId;

		}

		/// <summary>
		/// Adds one miscellaneous ("M") detail line to the check with the given amount and returns
		/// its new id.
		/// </summary>
		private int _CreateDepositCheckDetail(int depositBatchId, int depositCheckId, string accountCode,
			decimal amount, string categoryCode)
		{
			using (var cmd = new SqlCommand("dbo.Deposit_Check_Detail_ADD", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;

				cmd.Parameters.AddWithValue("@deposit_batch_id", depositBatchId);
				cmd.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
				cmd.Parameters.AddWithValue("@type_uaim", "M");
				cmd.Parameters.AddWithValue("@unapplied_cash_id", 1);
				cmd.Parameters.AddWithValue("@advance_deposit_id", 1);
				cmd.Parameters.AddWithValue("@invoice_number", 1);
				cmd.Parameters.AddWithValue("@income_account_code", accountCode);
				cmd.Parameters.AddWithValue("@amount", amount);
				cmd.Parameters.AddWithValue("@category_code", categoryCode);
				cmd.Parameters.Add("@check_detail_id", SqlDbType.Int).Direction = ParameterDirection.Output;

				cmd.ExecuteNonQuery();

				return (int)cmd.Parameters["@check_detail_id"].Value;
			}
		}

		/// <summary>
		/// Posts the ACH transaction against the deposit check just created, inside the PYMT
		/// register that DoPosting started.
		/// </summary>
		private void _PostPayment(int achId, int depositCheckId)
		{
			using (var cmd = new SqlCommand("dbo.ACH_Post", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@ACH_Id", achId);
				cmd.Parameters.AddWithValue("@Deposit_Check_Id", depositCheckId);

				cmd.ExecuteNonQuery();
			}
		}
	}
}
