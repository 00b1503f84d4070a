/*
 * Posts card and ACH payments into receivables tables inside one database transaction, and
 * reverses a posted ACH payment the same way. DoPosting names a daily batch from the merchant,
 * transaction group and posting date, then creates or tops up the matching deposit batch. It then
 * writes a deposit check with its details, any unapplied cash or advance deposit record, the
 * register confirmation and a collection event. ReversePosting reloads the original deposit check
 * and its details and writes negated copies into a reversal batch; it reopens invoices, creates
 * replacement invoices for closed periods, and recursively unwinds unapplied cash and advance
 * deposit records that were already applied. Instance fields carry the current batch, batch name,
 * new check and detail ids and customer number between steps, so the private helpers only work
 * after a public method has set them and opened the transaction.
 */
using MelneRex.Data;
using PaymentProcessing.Data.Collections;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models;
using PaymentProcessing.Models.Collections;
using PaymentProcessing.Models.Deposits;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Properties;
using PaymentProcessing.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PaymentProcessing.Data
{
	/// <summary>
	/// Posts EFT and CC payments to the database
	/// </summary>
	public sealed class PostPayments : PostingBase
	{
		/// <summary>
		/// Deposit batch found or created by _CreateOrUpdateBatch. Every check and detail written
		/// later in the same call reads its DepositBatchId, so that method must run first.
		/// </summary>
		private DepositBatch _depositBatch;
		/// <summary>
		/// Set by _GetBatchName before _CreateOrUpdateBatch looks the batch up by it. Also used as
		/// the deposit check memo and in the invoice item memo.
		/// </summary>
		private string _batchName;
		/// <summary>
		/// When true, card transactions whose CardType is AMER get their own batch name instead of
		/// sharing the CC one.
		/// </summary>
		private readonly bool _splitAmex;
		/// <summary>
		/// Chooses the ACH or card part of the batch name, the memo of a new deposit batch and the
		/// C or A type of a new ACH batch row.
		/// </summary>
		private readonly TransactionGroup _batchType;
		private readonly string _branchCode;
		/// <summary>
		/// Stored on a newly created ACH batch row. Reversals build their batch name from the
		/// original ACH record's merchant id instead of this value.
		/// </summary>
		private readonly string _merchantId;
		/// <summary>
		/// Id of the reversing deposit check, set in ReversePosting. The unwind helpers use it as
		/// the parent check of the offset unapplied cash and advance deposit records they add.
		/// </summary>
		private int _newDepositCheckId;
		/// <summary>
		/// Deposit check detail that the next unwind should repoint at its offset record;
		/// _UnwindPaymentApplication skips that update when this is zero.
		/// </summary>
		private int _newDepositCheckDetailId;
		/// <summary>
		/// Customer of the ACH being reversed. Only ReversePosting sets it, and it is read by the
		/// invoice helpers and by the offset-record adds it calls.
		/// </summary>
		private string _customerNumber = "";

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="userCode">The users code.</param>
		/// <param name="connectionString">The database connection string.</param>
		/// <param name="branchCode">The branch code for the invoice.</param>
		/// <param name="merchantId">The merchant ID.</param>
		/// <param name="batchType">ACH or Credit Cards</param>
		/// <param name="splitAmex">split the AMEX amounts to their own batch</param>
		/// <param name="postingDate">The date the batches will be created with.</param>
		/// <param name="description">The batch description.</param>
		public PostPayments(string userCode, string connectionString, string branchCode, string merchantId
			, TransactionGroup batchType, bool splitAmex, DateTime postingDate, string description = "Posting EFT Payment")
		{
			// Only stores settings; no connection or transaction is opened until a posting method
			// runs.
			UserCode = userCode;
			ConnectionString = connectionString;
			Description = description;
			// The time part is dropped so that batch names, batch dates and check dates built from
			// PostingDate all refer to the same day.
			PostingDate = postingDate.Date;
			_batchType = batchType;
			_splitAmex = splitAmex;
			_branchCode = branchCode;
			_merchantId = merchantId;
			_logger = new PaymentProcessing.Processors.Logging.DebugLogger();
		}

		#endregion

		#region Public - methods

		/// <summary>
		/// Executes the main posting.
		/// </summary>
		public ProcessResult DoPosting(ITransPostingInfo transaction)
		{
			// Every failing step rolls back the single transaction, so a posting lands completely
			// or not at all. Problems are reported through the returned result rather than thrown.
			var result = new ProcessResult();
			try
			{
				// The name must exist before _CreateOrUpdateBatch runs, because that method finds
				// or creates the batch by this name.
				_batchName = _GetBatchName(transaction, _merchantId, false);
				Description = _batchName;
				BeginTransaction();
				// Credits are posted as negative amounts, so 50.00 with IsCredit set changes the
				// batch totals by -50.00. A zero amount comes back as BatchDepositIsZero and the
				// posting stops here.
				var r = _CreateOrUpdateBatch(transaction.IsCredit
					? transaction.InvoiceAmount * -1 : transaction.InvoiceAmount);
				if (r.IsNone == false)
				{
					RollbackTransaction();
					r.SqlRollbackOccurred = true;
					result.AddProblem(r, false);
					return result;
				}

				// Written back only after the batch exists, so the caller learns which batch the
				// payment went to.
				transaction.BatchCode = _batchName;

				r = _PostTransaction(transaction);
				if (r.IsNone == false)
				{
					RollbackTransaction();
					r.SqlRollbackOccurred = true;
					result.AddProblem(r, false);
					return result;
				}
				// The commit covers the batch change and every record _PostTransaction wrote.
				CommitTransaction();
			}
			catch (Exception ex)
			{
				// Any thrown error, including those that helpers email and rethrow, undoes the
				// whole posting.
				RollbackTransaction();
				result.AddProblem(new ProcessProblemItem { Problem = ProcessProblem.ExceptionThrownNonProcessEnding
					, Message = Resources.ProcessProblemDoPostException, Exception = ex, SqlRollbackOccurred = true}, false);
			}
			return result;
		}

		/// <summary>
		/// Runs dbo.Get_Register_For_Deposit_Check within the current transaction, so it can see
		/// the deposit check written earlier in the same transaction. If the output value does not
		/// parse as an integer, the method returns 0.
		/// </summary>
		public int GetRegisterNumber(int depositCheckId)
		{
			using (var cmd = new SqlCommand("dbo.Get_Register_For_Deposit_Check", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
				cmd.Parameters.Add("@register_number", SqlDbType.Int).Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				var value = 0;
				int.TryParse(cmd.Parameters["@Register_Number"].Value.ToString(), out value);
				return value;
			}
		}

		/// <summary>
		/// Rebuilds a posted ACH payment as a negated deposit check in an R-prefixed batch, then
		/// backs out every place its money went: invoices, miscellaneous income, advance deposits
		/// and unapplied cash.
		/// </summary>
		public ProcessResult ReversePosting(int achId)
		{
			var result = new ProcessResult { CodeSection = CodeSection.PostPaymentsReversePosting };
			try
			{
				// The ACH record is read through a separate handler before the transaction begins.
				// A missing record ends the call before any database write.
				var h = new ACHTransactionHandler(ConnectionString);
				var ach = h.GetTransaction(achId);
				if (ach == null)
				{
					result.AddProblem(ProcessProblem.QualelixTransactionNotFound
									, string.Format(Resources.ProcessProblemQualelixTransactionNotFound, achId), false, null, false);
					return result;
				}
				// Kept in a field because _CreateInvoice and the unwind helpers need the customer
				// but take no customer argument.
				_customerNumber = ach.CustomerNumber;
				BeginTransaction();
				// Reads the original check by ACH id. Because of the inner joins in that query, a
				// check whose payment method, customer or branch row is missing also comes back
				// null.
				var depCheck = _GetDepositCheck(achId);
				if (depCheck == null)
				{
					result.AddProblem(ProcessProblem.NullDepositCheck
									, string.Format(Resources.ProcessProblemNullDepositCheck, achId), false, null, false);
					RollbackTransaction();
					return result;
				}
				// The original check's details are loaded up front; the loop below writes a
				// negated detail for each one onto the new check.
				var depCheckDetails = _GetDepositCheckDetailRecords(depCheck.Id);
				var reverseDepCheckAmt = depCheck.Amount * -1;
				_batchName = _GetBatchName(ach, ach.MerchantId, true);
				// The reversal batch is named with the original merchant id and an R prefix, and
				// its totals move by the negated check amount. For example, a 250.00 check changes
				// the batch by -250.00.
				var createOrUpdateBatch = _CreateOrUpdateBatch(reverseDepCheckAmt);
				if (createOrUpdateBatch.Problem != ProcessProblem.None)
				{
					RollbackTransaction();
					createOrUpdateBatch.Message = string.Format(Resources.ProcessProblemReversePostGetOrCreateBatchFailed, achId);
					result.AddProblem(createOrUpdateBatch, false);
					return result;
				}
				// The same object is reset and negated, then inserted. _CreateDepositCheck writes
				// the new id back into depCheck.Id, which is why the next line can read it even
				// though the return value is ignored.
				depCheck = _AdjustDepositCheckForReversal(depCheck);
				_CreateDepositCheck(depCheck, achId);
				_newDepositCheckId = depCheck.Id;
				// Process each detail
				foreach (var item in depCheckDetails)
				{
					if (item.Amount == 0) 
						continue;	// Skip when the amount is zero they should not come through in the first place
					PaymentApplication pa;
					var miscellaneousAccountId = 0;		// Used for Advanced Deposit and Unapplied Cash as the Adjustment Detail goes back into Unapplied Cash
					switch (item.DetailType)
					{
						case DetailType.Invoice:
							// The accounting period is judged by the ACH submission date, or by
							// today when none is recorded.
							var d = ach.SubmittedDate ?? DateTime.Today;
							bool isOpen = _IsAccountingPeriodOpen(d);
							// Open period: post a negated invoice detail on the new check and
							// clear the invoice's pending EFT flag. A flag failure is recorded in
							// the result but does not stop or roll back the reversal.
							if (isOpen)
							{
								_logger.Write(string.Format(Resources.PostPaymentsCreateDepositCheckDetail, "I", item.Amount * -1, 
															  @"Invoice: " + item.InvoiceNumber), false);
								_CreateDepositCheckDetail(_depositBatch.DepositBatchId, depCheck.Id, "I", 1, 1, item.InvoiceNumber, item.AccountCode, (item.Amount * -1), item.CategoryCode);
								createOrUpdateBatch = _UpdateHasPendingEft(item.InvoiceNumber, false);
								if (createOrUpdateBatch.Problem != ProcessProblem.None)
								{
									var procMsg = string.Format(Resources.ProcessProblemUpdatePendingEft, item.InvoiceNumber, false);
									result.AddProblem(new ProcessProblemItem(ProcessProblem.UpdatePendingEft, procMsg), false);
								}
							}
							else
							{
								// Closed period: the original invoice is left untouched, and a new
								// open invoice for the reversed amount is created in the original
								// invoice's branch.
								_logger.Write(string.Format(Resources.PostPaymentsInvoiceClosedPeriodNew, item.InvoiceNumber, item.Amount), false);
								var pa1 = new PaymentApplication { DetailType = DetailType.Invoice, Id = item.InvoiceId, BranchId = _GetBranchId(item.InvoiceId) };
								_CreateInvoice(pa1, item.Amount, item.InvoiceNumber);
							}
							break;

						case DetailType.Miscellaneous:
							// Miscellaneous details only get a negated copy, because there is no
							// linked record to undo.
							_logger.Write(string.Format(Resources.PostPaymentsCreateDepositCheckDetail, "M", item.Amount * -1, "Account: " + item.AccountCode + " Category: " + item.CategoryCode), false);
							_CreateDepositCheckDetail(_depositBatch.DepositBatchId, depCheck.Id, "M", 1, 1, 1, item.AccountCode, (item.Amount * -1), item.CategoryCode);
							break;

						case DetailType.AdvancedDeposit:
							// A missing advance deposit is only logged; the detail is skipped and
							// no problem is added to the result.
							pa = _GetPaymentApplication(DetailType.AdvancedDeposit, item.AdvancedDepositId);
							if (pa == null)
							{
								var procMsg = string.Format(Resources.ProcessProblemReversePostGetPaymentApplicationFailed, achId, DetailType.AdvancedDeposit, item.AdvancedDepositId);
								_logger.Write(procMsg, false);
							}
							else
							{
								_logger.Write(string.Format(Resources.PostPaymentsCreateDepositCheckDetail, "A", item.Amount * -1, @"Advance Deposit ID:" + item.AdvancedDepositId), false);
								pa.CustomerNumber = ach.CustomerNumber;
								// The detail id is kept so that the offset record created below,
								// or inside _UnwindPaymentApplication, can be linked back to this
								// detail.
								_newDepositCheckDetailId = _CreateDepositCheckDetail(_depositBatch.DepositBatchId, depCheck.Id, "A", 1, item.AdvancedDepositId, 1, item.AccountCode, (item.Amount * -1), item.CategoryCode);
								// Nothing of this deposit was used yet, so there are no downstream
								// rows to undo. The original is marked fully used and reversed,
								// and a negative, fully used, reversed offset deposit is added.
								if (pa.UsedAmount == 0)
								{
									_ZeroPaymentApplicationBalance(pa);
									_SetReversedOnPaymentApplication(DetailType.AdvancedDeposit, pa.Id);
									// After zeroing, pa.UsedAmount equals pa.Amount, so this log
									// shows the negated full amount.
									_logger.Write(string.Format(Resources.PostPaymentsCreateAdvanceDeposit, _newDepositCheckId, pa.UsedAmount * -1), false);
									// miscellaneousAccountId receives the id of the new offset
									// advance deposit. The next two lines mark it reversed and
									// store it on the reversing detail.
									miscellaneousAccountId = _AdvanceDepositAdd(_newDepositCheckId, _customerNumber, DateTime.Today, pa.JobNumber, pa.Amount * -1, true);
									_SetReversedOnPaymentApplication(DetailType.AdvancedDeposit, miscellaneousAccountId);
									_UpdateDepositCheckDetail(_newDepositCheckDetailId, miscellaneousAccountId, pa.DetailType);
								}
								else
								{
									// Part of the deposit was already applied, so the unwind also
									// reverses what it paid.
									_UnwindPaymentApplication(pa);
									_SetReversedOnPaymentApplication(DetailType.AdvancedDeposit, pa.Id);
								}
							}
							break;

						case DetailType.UnappliedCash:
							// Same flow as the advance deposit case, but for unapplied cash, which
							// carries no job number.
							pa = _GetPaymentApplication(DetailType.UnappliedCash, item.UnappliedCashId);
							if (pa == null)
							{
								var procMsg = string.Format(Resources.ProcessProblemReversePostGetPaymentApplicationFailed, achId, DetailType.UnappliedCash, item.UnappliedCashId);
								_logger.Write(procMsg, false);
							}
							else
							{
								_logger.Write(string.Format(Resources.PostPaymentsCreateDepositCheckDetail, "U", item.Amount * -1, @"Unapplied Cash ID:" + item.UnappliedCashId), false);
								pa.CustomerNumber = ach.CustomerNumber;
								// Here the record id goes into the unappliedCashId argument,
								// whereas the advance deposit case puts its id in the following
								// advanceDepositId slot.
								_newDepositCheckDetailId = _CreateDepositCheckDetail(_depositBatch.DepositBatchId, depCheck.Id, "U", item.UnappliedCashId, 1, 1, item.AccountCode, (item.Amount * -1), item.CategoryCode);
								if (pa.UsedAmount == 0)
								{
									_ZeroPaymentApplicationBalance(pa);
									_SetReversedOnPaymentApplication(DetailType.UnappliedCash, pa.Id);
									_logger.Write(string.Format(Resources.PostPaymentsCreateUnappliedCash, _newDepositCheckId, pa.UsedAmount * -1), false);
									miscellaneousAccountId = _UnappliedCashAdd(_newDepositCheckId, _customerNumber, DateTime.Today, pa.Amount * -1, true);
									_SetReversedOnPaymentApplication(DetailType.UnappliedCash, miscellaneousAccountId);
									_UpdateDepositCheckDetail(_newDepositCheckDetailId, miscellaneousAccountId, pa.DetailType);
								}
								else
								{
									_UnwindPaymentApplication(pa);
									_SetReversedOnPaymentApplication(DetailType.UnappliedCash, pa.Id);
								}
							}
							break;
					}
				}
				// Customer aging runs after the commit. Its returned problem is not checked, so an
				// aging failure leaves the committed reversal in place.
				CommitTransaction();
				_CustomerAge(ach.CustomerNumber);
			}
			catch (Exception ex)
			{
				// Any exception undoes every write made since BeginTransaction, including the
				// batch change and the new check.
				RollbackTransaction();
				result.AddProblem(new ProcessProblemItem
				{
					Problem = ProcessProblem.ExceptionThrownNonProcessEnding
					,
					Exception = ex
					,
					Message = Resources.ProcessProblemReversePostException
				}, false);
			}
			return result;
		}
		/// <summary>
		/// Reverses an applied unapplied cash or advance deposit record. It marks the record fully
		/// used, adds a negative offset record of the same kind, then walks the record's detail
		/// rows to undo each application. Child unapplied cash or advance deposits that were
		/// themselves applied are unwound by recursion. Other detail types return straight after
		/// the balance step, which does nothing for them.
		/// </summary>
		private void _UnwindPaymentApplication(PaymentApplication paymentApplication)
		{
			// When a payemnt is received that is too much for a given invoice it gets applied as both a payment on the invoice, that will update 
			// the invoice with the max amount (so net due = 0) and also creates a record with details of the types (unapplied or advanced deposit) 
			// that also is 100% used. Those details are recorded and all the child invoice records. 
			List<PaymentApplicationDetail> detailRecords;
			// Despite its name, this holds the id of the new offset record, which becomes the
			// parent of every offset detail written below.
			var invoiceId = 0;
			var miscellaneousId = 0;
			_logger.Write(string.Format(Resources.PostPaymentsEnterUnwind, paymentApplication.DetailType, paymentApplication.Id), false);
			// Runs before the offset is added, so the original record shows no remaining balance.
			_ZeroPaymentApplicationBalance(paymentApplication);
			switch (paymentApplication.DetailType)
			{
				case DetailType.UnappliedCash:
					_logger.Write(string.Format(Resources.PostPaymentsCreateUnappliedCash,
					_newDepositCheckId, paymentApplication.UsedAmount * -1), false);
					// The offset amount is the negated record amount, and isReversal makes it
					// fully used. For example, a record of 120.00 yields an offset of -120.00 with
					// -120.00 used.
					invoiceId = _UnappliedCashAdd(_newDepositCheckId, _customerNumber,
					DateTime.Today, paymentApplication.Amount*-1, true);
					_SetReversedOnPaymentApplication(DetailType.UnappliedCash, invoiceId);
					// The reversing deposit check detail is pointed at the new offset record.
					// _newDepositCheckDetailId must belong to the detail created just before this
					// call. Nested unwinds clear the id first and skip this step.
					if (_newDepositCheckDetailId != 0)
						_UpdateDepositCheckDetail(_newDepositCheckDetailId, invoiceId, paymentApplication.DetailType);
					// Details are loaded for the original record, not for the new offset.
					detailRecords = _GetPaymentApplicationDetails(DetailType.UnappliedCash, paymentApplication.Id);
					break;

				case DetailType.AdvancedDeposit:
					_logger.Write(string.Format(Resources.PostPaymentsCreateAdvanceDeposit,
					_newDepositCheckId, paymentApplication.UsedAmount * -1), false);
					invoiceId = _AdvanceDepositAdd(_newDepositCheckId, _customerNumber, DateTime.Today, paymentApplication.JobNumber, paymentApplication.Amount * -1, true);
					_SetReversedOnPaymentApplication(DetailType.AdvancedDeposit, invoiceId);
					if (_newDepositCheckDetailId != 0)
						_UpdateDepositCheckDetail(_newDepositCheckDetailId, invoiceId, paymentApplication.DetailType);
					detailRecords = _GetPaymentApplicationDetails(DetailType.AdvancedDeposit, paymentApplication.Id);
					break;

				default:
					return;
			}
			// Content of each detail will either be an Invoice, another Advance Deposit or another Unapplied Cash
			// if an invoice we need to check if the accounting period is open for the posting period
			// if so just correct the invoice balance, otherwise create a new invoice
			// if an Advance Deposit or Unapplied Cash we need to unwind them too
			foreach (PaymentApplicationDetail row in detailRecords)
			{
				switch (row.TypeUaim)
				{
					case "I":
						// Invoice rows are judged by the invoice's own posting date, whereas
						// ReversePosting uses the ACH submission date for direct invoice details.
						var isOpen = _IsAccountingPeriodOpen(row.InvoicePostingDate);
						if (isOpen)
						{
							_logger.Write(string.Format(Resources.PostPaymentsInvoiceOpenPeriodAdjust,
							row.InvoiceId, (row.Amount * -1)), false);
							// Passing the negated row amount reopens the invoice. For a 40.00 row,
							// Payment falls by 40.00 and Net_Due rises by 40.00.
							_AdjustInvoicePaymentAndNetDue(row.InvoiceId, row.Amount * -1);
						}
						else
						{
							_logger.Write(string.Format(Resources.PostPaymentsInvoiceClosedPeriodNew
							, row.InvoiceNumber, row.Amount), false);
							// In a closed period a new invoice for the row amount is created
							// instead. It is built from the payment application's type, branch and
							// the current customer.
							miscellaneousId = _CreateInvoice(paymentApplication, row.Amount, row.InvoiceNumber);
						}
						// The offset detail points at whichever invoice now carries the balance:
						// the original in an open period, or the new one otherwise.
						var offsetInvoiceId = isOpen ? row.InvoiceId : miscellaneousId;
						_logger.Write(string.Format(Resources.PostPaymentsOffsetDetail, "I", (row.Amount * -1)), false);
						// The offset detail hangs under the new offset record with the negated
						// amount and today's date, mirroring the original row.
						_AddPaymentApplicationDetail(new PaymentApplicationDetail
						{
							DetailType = paymentApplication.DetailType
						,
							Amount = (row.Amount * -1)
						,
							InvoiceId = offsetInvoiceId
						,
							InvoiceNumber = _GetInvoiceNumber(offsetInvoiceId)
						,
							ParentTableId = invoiceId
						,
							Date = DateTime.Today
						,
							TypeUaim = "I"
						});
						break;

					case "M":
						_logger.Write(string.Format(Resources.PostPaymentsOffsetDetail, "M", (row.Amount * -1)), false);
						// Miscellaneous rows only need an offset detail with the same account and
						// category.
						_AddPaymentApplicationDetail(new PaymentApplicationDetail
						{
							DetailType = paymentApplication.DetailType
						,
							Amount = (row.Amount * -1)
						,
							MiscellaneousAccount = row.MiscellaneousAccount
						,
							CategoryCode = row.CategoryCode
							,
							ParentTableId = invoiceId
						,
							Date = DateTime.Today
						,
							TypeUaim = "M"
						});
						break;

					case "U":
						var pa = _GetPaymentApplication(DetailType.UnappliedCash, row.UnappliedCashId);
						// A child with a used amount has its own applications undone by recursion.
						// A child with nothing used is only marked fully used and reversed, and
						// gets no offset record.
						if (pa.UsedAmount > 0)
						{
							_newDepositCheckDetailId = 0;
							_UnwindPaymentApplication(pa);
						}
						else
						{
							_ZeroPaymentApplicationBalance(pa);
							_SetReversedOnPaymentApplication(DetailType.UnappliedCash, pa.Id);
						}
						break;

					case "A":
						var pa2 = _GetPaymentApplication(DetailType.AdvancedDeposit, row.AdvanceDepositId);
						// Same rule as the unapplied cash branch, applied to a child advance
						// deposit.
						if (pa2.UsedAmount > 0)
						{
							_newDepositCheckDetailId = 0;
							_UnwindPaymentApplication(pa2);
						}
						else
						{
							_ZeroPaymentApplicationBalance(pa2);
							_SetReversedOnPaymentApplication(DetailType.AdvancedDeposit, pa2.Id);
						}
						break;

					default:
						// An unrecognised type code ends the whole method, so any later detail
						// rows are not processed.
						return;
				}
			}
		}

		/// <summary>
		/// Points a deposit check detail at a new unapplied cash or advance deposit record; other
		/// types are ignored. The column name comes only from this switch, so the concatenated SQL
		/// can only name one of those two columns.
		/// </summary>
		private void _UpdateDepositCheckDetail(int depositCheckDetailId, int paymentApplicationId, DetailType detailType)
		{
			var field = "";
			switch (detailType)
			{
				case DetailType.AdvancedDeposit:
					field = "Advance_Deposit_Id";
					break;
				case DetailType.UnappliedCash:
					field = "Unapplied_Cash_Id";
					break;
				case DetailType.Invoice:
				case DetailType.Miscellaneous:
				default:
					return;
			}
			var cmdText = "update AR_Deposit_Check_Detail set " + field + " = @paymentApplicationId" +
			              " where Deposit_Check_Detail_Id = @depositCheckDetailId";
			using (var cmd = new SqlCommand(cmdText, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@paymentApplicationId", paymentApplicationId);
				cmd.Parameters.AddWithValue("@depositCheckDetailId", depositCheckDetailId);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reads the invoices attached to an ACH id through dbo.SEFT_Get_ACH_Invoices, within the
		/// current transaction.
		/// </summary>
		public IList<AchInvoice> GetAchInvoices(int achId)
		{
			using (var cmd = new SqlCommand("dbo.SEFT_Get_ACH_Invoices", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@ach_id", achId);
				using (var dr = cmd.ExecuteReader())
				{
					return AchInvoice.ReadAchInvoices(dr);
				}
			}
		}

		/// <summary>
		/// Links an ACH invoice row to the deposit check detail that paid it. Returns the rows
		/// affected, and _PostTransaction treats 0 as failure.
		/// </summary>
		private int _UpdateAchInvoice(int achInvoiceId, int depositCheckDetailId)
		{
			using (var cmd = new SqlCommand("dbo.SEFT_Update_ACH_Invoice", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@ach_invoice_id", achInvoiceId);
				cmd.Parameters.AddWithValue("@deposit_check_detail_id", depositCheckDetailId);
				var rowsAffected = cmd.ExecuteNonQuery();
				return rowsAffected;
			}
		}

		/// <summary>
		/// Writes one payment inside the open transaction. It starts a register posting and adds
		/// the deposit check, then branches on TypeUAIM to create unapplied cash, an advance
		/// deposit, invoice details or nothing. Finally it adds the check details, confirms the
		/// register and marks the ACH posted. Each failure returns a problem item without rolling
		/// back; DoPosting does the rollback.
		/// </summary>
		private ProcessProblemItem _PostTransaction(ITransPostingInfo transaction)
		{
			// A PostingId that is still 0 after Start() is taken as a failed start.
			Reference = transaction.CustomerNumber;
			RegisterType = "PYMT";
			Start();
			if (PostingId == 0)
				return new ProcessProblemItem
				{
					Problem = ProcessProblem.PostPaymentsPostingStart,
					Message = string.Format(Resources.ProcessProblemPostTransactionPostingStart, transaction.AchId)
				};

			// Uses the same sign rule as DoPosting, so the check amount equals the batch change.
			var invAmtForceSignAndType = transaction.IsCredit ? transaction.InvoiceAmount * -1 : transaction.InvoiceAmount;
			var depositCheck = new DepositCheck
			{
				DepositBatchId = _depositBatch.DepositBatchId
				,
				TransactionDate = PostingDate
				,
				PaymentMethod = transaction.PaymentMethodCode
				,
				PayeeType = PayeeType.Customer
				,
				CustomerNumber = transaction.CustomerNumber
				,
				VendorCode = ""
				,
				EmployeeCode = ""
				,
				Other = string.Empty
				,
				CheckNumber = "ACH Processing"
				,
				CheckDate = PostingDate
				,
				Amount = invAmtForceSignAndType
				,
				Memo = _batchName
				,
				BranchCode = _branchCode
				,
				HasImage = "N"
			};
			// _CreateDepositCheck also stores the ACH id on the new check, which is how
			// ReversePosting finds this check later.
			depositCheck.Id = _CreateDepositCheck(depositCheck, transaction.AchId);
			if (depositCheck.Id == 0)
				return new ProcessProblemItem
				{
					Problem = ProcessProblem.PostPaymentsCreateDepositCheck
					,
					Message = string.Format(Resources.ProcessProblemPostTransactionDepositCheck, transaction.AchId)
				};
			// Both start at 1; the U and A branches overwrite them with the new unapplied cash or
			// advance deposit id. The final detail call passes them as its unappliedCashId and
			// advanceDepositId arguments.
			var detailInvoiceNumber = 1;
			var detailMiscellaneousId = 1;
			var invoiceAmountToUse = invAmtForceSignAndType;
			var detailId = 0;
			switch (transaction.TypeUAIM)
			{
				//Unapplied Cash
				case "U":
					detailInvoiceNumber = _UnappliedCashAdd(depositCheck.Id, transaction.CustomerNumber, PostingDate,
						invAmtForceSignAndType);
					if (detailInvoiceNumber == 0)
						return new ProcessProblemItem
						{
							Problem = ProcessProblem.PostPaymentsCreateUnappliedCash
							,
							Message = string.Format(Resources.ProcessProblemPostTransactionUnappliedCash, transaction.AchId)
						};
					break;
				//Advance Deposit
				case "A":
					detailMiscellaneousId = _AdvanceDepositAdd(depositCheck.Id, transaction.CustomerNumber, PostingDate,
						transaction.JobNumber, invAmtForceSignAndType);
					if (detailMiscellaneousId == 0)
						return new ProcessProblemItem
						{
							Problem = ProcessProblem.PostPaymentsCreateAdvanceDeposit
							,
							Message = string.Format(Resources.ProcessProblemPostTransactionAdvanceDeposit, transaction.AchId)
						};
					break;
				//Invoice Payment
				case "I":
					IList<AchInvoice> achInvs = GetAchInvoices(transaction.AchId);
					foreach (var achInv in achInvs)
					{
						// Each invoice takes the smaller of its net due and its amount, capped by
						// what is left of a positive payment.
						var amtToUse = achInv.InvoiceNetDue > achInv.InvoiceAmount ? achInv.InvoiceAmount : achInv.InvoiceNetDue;
						if (invoiceAmountToUse > 0 && amtToUse > invoiceAmountToUse) amtToUse = invoiceAmountToUse;
						detailId = _CreateDepositCheckDetail(_depositBatch.DepositBatchId, depositCheck.Id, transaction.TypeUAIM
							, 1										 // used when unapplied cash created as unapplied detail
							, detailMiscellaneousId					 // Misc Account ID when adv dep and unapplied cash are created
							, achInv.InvoiceNumber, transaction.AccountCode, amtToUse, transaction.CategoryCode);
						if (detailId == 0)
							return new ProcessProblemItem
							{
								Problem = ProcessProblem.PostPaymentsCreateDepositCheckDetail
								,
								Message = string.Format(Resources.ProcessProblemPostTransactionDepositCheckDetail
									, transaction.AchId)
							};
						if (_UpdateAchInvoice(achInv.AchInvoiceId, detailId) == 0) return new ProcessProblemItem
						{
							Problem = ProcessProblem.PostPaymentsAchInvoiceUpdate
							,
							Message = string.Format(Resources.ProcessProblemPostTransactionAchInvoice
						   , achInv.AchInvoiceId, detailId, transaction.AchId)
						};

						// Aging runs after each invoice detail, and a failure there ends the
						// posting with that problem.
						var r = _CustomerAge(transaction.CustomerNumber);
						if (r.Problem != ProcessProblem.None) return r;
						// The remainder drops by the invoice share before the cap. For example,
						// 100.00 against invoices needing 60.00 and 70.00 posts 60.00, then 40.00,
						// leaves -30.00 and stops. Against one invoice needing 30.00, it leaves
						// 70.00 for unapplied cash.
						invoiceAmountToUse = achInv.InvoiceNetDue > achInv.InvoiceAmount ? (invoiceAmountToUse - achInv.InvoiceAmount) : (invoiceAmountToUse - achInv.InvoiceNetDue);
						if (invoiceAmountToUse <= 0) break; //Entire amounts have been used
					}
					break;

				//Miscellaneous
				case "M":
					//Nothing to do all the information is already in the passed information.
					break;

				default:
					return new ProcessProblemItem
					{
						Problem = ProcessProblem.PostPaymentsBadTransactionType
						,
						Message = Resources.ProcessProblemPostTransactionBadTransactionType
					};
			}

			// Invoice payments add unapplied cash only for a positive leftover. The other types
			// get one detail for the whole amount.
			if (transaction.TypeUAIM == "I")

			// Any unused amount goes to unapplied cash
			{
				if (invoiceAmountToUse > 0)
				{
					// The leftover becomes unapplied cash dated PostingDate and not marked used.
					// Its id is passed as the detail's unappliedCashId, with invoice number 0.
					detailInvoiceNumber = _UnappliedCashAdd(depositCheck.Id, transaction.CustomerNumber, PostingDate,
						invoiceAmountToUse);
					if (detailInvoiceNumber == 0)
						return new ProcessProblemItem
						{
							Problem = ProcessProblem.PostPaymentsCreateUnappliedCash,
							Message = string.Format(Resources.ProcessProblemPostTransactionUnappliedCash, transaction.AchId)
						};
					detailId = _CreateDepositCheckDetail(_depositBatch.DepositBatchId, depositCheck.Id, "U"
						, detailInvoiceNumber					// used when unapplied cash created as unapplied detail
						, detailMiscellaneousId					// Miscellaneous Account ID when adv dep and unapplied cash are created
						, 0, transaction.AccountCode, invoiceAmountToUse, transaction.CategoryCode);
					if (detailId == 0)
						return new ProcessProblemItem
						{
							Problem = ProcessProblem.PostPaymentsCreateDepositCheckDetail,
							Message = string.Format(Resources.ProcessProblemPostTransactionDepositCheckDetail, transaction.AchId)
						};
				}
			}
			// This is for unapplied cash, advance deposit and miscellaneous
			else
			{
				// For U and A the detail carries the id created above. For M both ids stay 1 and
				// the account and category come from the transaction.
				detailId = _CreateDepositCheckDetail(_depositBatch.DepositBatchId, depositCheck.Id, transaction.TypeUAIM
					, detailInvoiceNumber						// used when unapplied cash created as unapplied detail
					, detailMiscellaneousId						// Misc Account ID when adv dep and unapplied cash are created
					, 0, transaction.AccountCode, invAmtForceSignAndType, transaction.CategoryCode);
				if (detailId == 0)
					return new ProcessProblemItem
					{
						Problem = ProcessProblem.PostPaymentsCreateDepositCheckDetail
						,
						Message = string.Format(Resources.ProcessProblemPostTransactionDepositCheckDetail, transaction.AchId)
					};
			}
			// The register number is looked up from the new check and confirmed before the ACH row
			// is marked posted.
			var registerNumber = GetRegisterNumber(depositCheck.Id);
			RegisterPostConfirm(registerNumber);
			// Set before _PostPayment runs; if that call throws, DoPosting rolls back but this
			// flag stays set on the caller's object.
			transaction.Posted = true;
			_PostPayment(transaction.AchId, depositCheck.Id);
			// Create collection entry for non-credit.
			if (!transaction.IsCredit)
			{
				// Collection events are logged only for payments, not credits. The count returned
				// by Add is not checked.
				var ac = new CollectionEvent
				{
					CustomerNumber = transaction.CustomerNumber
				, CollectionStatusCode = "N/A"
				, CollectionActivityCode = "Posted Payment"
				, CollectionActivityId = 7
				, PostingDate = PostingDate
				, Description = "EFT Payment Posted"
				, UserCode = UserCode
				, Payment = depositCheck.Amount
				, Balance = 0
				};
				var ch = new CollectionsHandler();
				var rows = ch.Add(ac, Connection, Transaction);
			}
			// Finish() is reached only when every step above succeeded.
			Finish();
			return new ProcessProblemItem { Problem = ProcessProblem.None };
		}

		/// <summary>
		/// Runs dbo.ACH_Post with the ACH id and the new deposit check id.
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

		/// <summary>
		/// Builds an open replacement invoice, dated today, for a reversed amount and inserts it;
		/// this is the path taken when the original sits in a closed accounting period. The invoice
		/// number comes from Invoice_Next, and the bill and site come from the customer's primary
		/// active bill. Dates that do not apply are set to PaymentProcessingConstants.NullDate.
		/// </summary>
		private int _CreateInvoice(PaymentApplication paymentApplication, decimal amount, int reversedInvoiceNumber)
		{
			var sqlMinimumDate = PaymentProcessingConstants.NullDate;
			var invoiceNumber = _GetNextInvoiceNumber();
			// For the Invoice type, Id is an invoice id and the account follows that invoice. For
			// unapplied cash and advance deposit, the account comes from the setup GL row instead.
			var accountCode = paymentApplication.DetailType == DetailType.Invoice
				? _GetAccountCode(paymentApplication.Id)
				: _GetAccountCode(paymentApplication.DetailType);
			var termCode = _GetTermCode();
			var branchCode = _GetBranchCode(paymentApplication.BranchId);
			var customerBillId = _GetCustomerBillId(_customerNumber);
			// The site is looked up under the primary bill found just before. Either lookup falls
			// back to 0 when nothing matches.
			var customerSiteId = _GetCustomerSiteId(_customerNumber, customerBillId);
			var invoice = new Invoice
			{
				TypeJsco = "O"
					,
				InvoiceNumber = invoiceNumber
					,
				CustomerNumber = _customerNumber
					,
				CustomerBillId = customerBillId
					,
				CustomerSiteId = customerSiteId
					,
				InvoiceDate = DateTime.Today
					,
				PostingDate = DateTime.Today
					,
				AgingDate = DateTime.Today
					,
				IssueDate = DateTime.Now
					,
				CategoryCode = "N/A"
					,
				AccountCode = accountCode
					,
				Amount = amount
					,
				Credit = 0
					,
				Payment = 0
					,
				NetDue = amount
					,
				TaxAmount = 0
					,
				TermCode = termCode
					,
				AdvanceDeposit = 0
					,
				PoNumber = ""
					,
				SalespersonCode = ""
					,
				DepartmentCode = ""
					,
				JobCode = ""
					,
				InvoiceDescriptionCode = ""
					,
				ServiceStartDate = sqlMinimumDate
					,
				ServiceEndDate = sqlMinimumDate
					,
				PaymentDate = sqlMinimumDate
					,
				Memo = string.Format(Resources.ReversalInvoiceMemo, reversedInvoiceNumber)                               
					,
				LastAgingBucket = 1
					,
				IsFinanceCharge = false
					,
				IsTaxable = false
					,
				AlternateTaxGroupCode = ""
					,
				InPrintQueue = false
					,
				InEmailQueue = false
					,
				WarehouseCode = ""
					,
				ServiceTicketNumber = 0
					,
				GstTaxAmount = 0
					,
				SubCustomerSiteId = 1
					,
				AlarmAccount = ""
					,
				Contact = ""
					,
				PrintedDate = sqlMinimumDate
					,
				Complete = true
					,
				BranchCode = branchCode
					,
				TaxExemptNumber = ""
					,
				GstTaxExemptNumber = ""
					,
				LateFeeAmount = 0
					,
				UserCode = "QualelixEFT"
			};
			// Returns the new invoice id. ReversePosting ignores it, while the unwind stores it as
			// the offset detail's invoice.
			var invoiceId = _CreateInvoice(invoice);
			return invoiceId;
		}

		private int _CreateInvoice(Invoice i)
		{
			try
			{
				using (var cmd = new SqlCommand("Invoice_Add", Connection, Transaction))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@type_JSCO", i.TypeJsco);
					cmd.Parameters.AddWithValue("@invoice_number", i.InvoiceNumber);
					cmd.Parameters.AddWithValue("@customer_number", i.CustomerNumber);
					cmd.Parameters.AddWithValue("@customer_bill_id", i.CustomerBillId);
					cmd.Parameters.AddWithValue("@customer_site_id", i.CustomerSiteId);
					cmd.Parameters.AddWithValue("@invoice_date", i.InvoiceDate);
					cmd.Parameters.AddWithValue("@posting_date", i.PostingDate);
					cmd.Parameters.AddWithValue("@aging_date", i.AgingDate);
					cmd.Parameters.AddWithValue("@issue_date", i.IssueDate);
					cmd.Parameters.AddWithValue("@category_code", i.CategoryCode);
					cmd.Parameters.AddWithValue("@ar_acct_code", i.AccountCode);
					cmd.Parameters.AddWithValue("@amount", i.Amount);
					cmd.Parameters.AddWithValue("@credit", i.Credit);
					cmd.Parameters.AddWithValue("@payment", i.Payment);
					cmd.Parameters.AddWithValue("@net_due", i.NetDue);
					cmd.Parameters.AddWithValue("@tax_amount", i.TaxAmount);
					cmd.Parameters.AddWithValue("@term_code", i.TermCode);
					cmd.Parameters.AddWithValue("@adv_dep", i.AdvanceDeposit);
					cmd.Parameters.AddWithValue("@po_number", i.PoNumber);
					cmd.Parameters.AddWithValue("@salesperson", i.SalespersonCode);
					cmd.Parameters.AddWithValue("@department", "");
					// SP requires department code of valid department, but it do nothing so ignore its checks.
					cmd.Parameters.AddWithValue("@job_code", i.JobCode);
					cmd.Parameters.AddWithValue("@inv_desc_code", i.InvoiceDescriptionCode);
					cmd.Parameters.AddWithValue("@svc_start_date", i.ServiceStartDate);
					cmd.Parameters.AddWithValue("@svc_end_date", i.ServiceEndDate);
					cmd.Parameters.AddWithValue("@payment_date", i.PaymentDate);
					cmd.Parameters.AddWithValue("@memo", i.Memo);
					cmd.Parameters.AddWithValue("@last_aging_bucket", i.LastAgingBucket);
					cmd.Parameters.AddWithValue("@isfinancecharge", i.IsFinanceCharge.ToYN());
					cmd.Parameters.AddWithValue("@istaxable", i.IsTaxable.ToYN());
					cmd.Parameters.AddWithValue("@alt_taxgroup_code", i.AlternateTaxGroupCode);
					cmd.Parameters.AddWithValue("@in_print_queue", i.InPrintQueue.ToYN());
					cmd.Parameters.AddWithValue("@in_email_queue", i.InEmailQueue.ToYN());
					cmd.Parameters.AddWithValue("@warehouse_code", i.WarehouseCode);
					cmd.Parameters.AddWithValue("@service_ticket", i.ServiceTicketNumber);
					cmd.Parameters.AddWithValue("@gst_tax_amount", i.GstTaxAmount);
					cmd.Parameters.AddWithValue("@sub_customer_site_id", i.SubCustomerSiteId);
					cmd.Parameters.AddWithValue("@alarm_account", i.AlarmAccount);
					cmd.Parameters.AddWithValue("@contact", i.Contact);
					cmd.Parameters.AddWithValue("@printed_date", i.PrintedDate);
					cmd.Parameters.AddWithValue("@complete", i.Complete);
					cmd.Parameters.AddWithValue("@branch_code", i.BranchCode);
					cmd.Parameters.AddWithValue("@tax_exempt_number", i.TaxExemptNumber);
					cmd.Parameters.AddWithValue("@gsttax_exempt_number", i.GstTaxExemptNumber);
					cmd.Parameters.AddWithValue("@late_fee_amt", i.LateFeeAmount);
					cmd.Parameters.AddWithValue("@usercode", i.UserCode);
					cmd.Parameters.Add("@invoice_id", SqlDbType.Int).Direction = ParameterDirection.Output;
					// Out ID
					cmd.ExecuteNonQuery();
					return (int)(cmd.Parameters["@invoice_id"].Value ?? 0);
				}
			}
			catch (Exception ex)
			{
				// Failures are emailed and rethrown, so the reversal rolls back.
				QualelixEftExceptions.TryEmailError(ex);
				throw;
			}
		}

		/// <summary>
		/// Adds one line for a reversed payment to an invoice, using the item code and description
		/// configured in AR_Setup_Processing. Errors are emailed and reported as 0 instead of
		/// thrown.
		/// </summary>
		private int _CreateInvoiceItem(int invoiceNumber, int customerSiteId, decimal amount)
		{
			var sqlMinimumDate = PaymentProcessingConstants.NullDate;
			try
			{
				// These two are affected by language and therefore NOT hard coded values
				string reversedInvoiceItemCode;
				string reversedInvoiceItemCodeDescription;
				_GetReversedPaymentInvoiceItemCodeAndDescription(out reversedInvoiceItemCode
					, out reversedInvoiceItemCodeDescription);
				using (var cmd = new SqlCommand("Invoice_Item_Add", Connection, Transaction))
				{
					cmd.Parameters.AddWithValue("@invoice_number", invoiceNumber);
					cmd.Parameters.AddWithValue("@customer_site_id", customerSiteId);
					cmd.Parameters.AddWithValue("@item_code", reversedInvoiceItemCode);
					cmd.Parameters.AddWithValue("@part_code", "");
					cmd.Parameters.AddWithValue("@description", reversedInvoiceItemCodeDescription);
					cmd.Parameters.AddWithValue("@quantity", 1);
					cmd.Parameters.AddWithValue("@uom_code", "EA");
					cmd.Parameters.AddWithValue("@rate", amount);
					cmd.Parameters.AddWithValue("@amount", amount);
					cmd.Parameters.AddWithValue("@po_number", "");
					cmd.Parameters.AddWithValue("@svc_start", sqlMinimumDate);
					cmd.Parameters.AddWithValue("@svc_end", sqlMinimumDate);
					cmd.Parameters.AddWithValue("@job_install_id", 1);
					cmd.Parameters.AddWithValue("@job_equipment_id", 1);
					cmd.Parameters.AddWithValue("@job_recurring_id", 1);
					cmd.Parameters.AddWithValue("@warehouse_code", "");
					cmd.Parameters.AddWithValue("@master_item_code", "");
					cmd.Parameters.AddWithValue("@customer_system_id", 1);
					cmd.Parameters.AddWithValue("@monthly_royalty", 0);
					cmd.Parameters.AddWithValue("@royalty_amount", 0);
					cmd.Parameters.AddWithValue("@salesperson_code", "");
					cmd.Parameters.AddWithValue("@vendor_code", "");
					cmd.Parameters.AddWithValue("@royalty_start_date", sqlMinimumDate);
					cmd.Parameters.AddWithValue("@royalty_end_date", sqlMinimumDate);
					cmd.Parameters.AddWithValue("@royalty_debit_acct", "");
					cmd.Parameters.AddWithValue("@royalty_credit_acct", "");
					cmd.Parameters.AddWithValue("@deferred_royalty", "N");
					cmd.Parameters.AddWithValue("@post_to_gl", "Y");
					cmd.Parameters.AddWithValue("@memo", string.Format(Resources.ReversalInvoiceMemo, _batchName));
					cmd.Parameters.AddWithValue("@custom_text1", "");
					cmd.Parameters.AddWithValue("@custom_text2", "");
					cmd.Parameters.AddWithValue("@invoice_complete", "Y");
					cmd.Parameters.AddWithValue("@bill_cycle", "M");
					cmd.Parameters.AddWithValue("@cycle_amount", amount);
					cmd.Parameters.AddWithValue("@service_ticket_id", 1);
					cmd.Parameters.AddWithValue("@tax_exempt", "Y");
					cmd.Parameters.Add("@invoice_item_id", SqlDbType.Int).Direction = ParameterDirection.Output;
					// Out ID
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.ExecuteNonQuery();
					return (int)(cmd.Parameters["@invoice_item_id"].Value ?? 0);
				}
			}
			catch (Exception ex)
			{
				QualelixEftExceptions.TryEmailError(ex);
				return 0;
			}
		}

		/// <summary>
		/// GetNextInvoiceNumber
		/// </summary>
		/// <returns></returns>
		private int _GetNextInvoiceNumber()
		{
			// Reserves the next invoice number from Invoice_Next within the current transaction.
			using (var cmd = new SqlCommand("Invoice_Next", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@invoice", SqlDbType.Int).Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				return (int)(cmd.Parameters["@invoice"].Value ?? 0);
			}
		}

		/// <summary>
		/// Returns 0 when no invoice has the id.
		/// </summary>
		private int _GetInvoiceNumber(int invoiceId)
		{
			var q = "select Invoice_Number from AR_Invoice where Invoice_Id = @invoiceId";
			using (var cmd = new SqlCommand(q, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@invoiceId", invoiceId);
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read()) return r.ReadInt("Invoice_Number") ?? 0;
				}
				return 0;
			}
		}

		/// <summary>
		/// Assigns the bill id to an output parameter inside the SELECT. When no primary active
		/// bill matches, the output stays null and the method returns 0.
		/// </summary>
		private int _GetCustomerBillId(string customerNumber)
		{
			var s = "select @billId = Customer_Bill_Id from AR_Customer_Bill b join AR_Customer c on c.Customer_Id = b.Customer_Id where c.Customer_Number = @customerNumber and b.Is_Primary = 'Y' and b.Inactive = 'N'";
			using (var cmd = new SqlCommand(s, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@customerNumber", customerNumber);
				cmd.Parameters.Add("@billId", SqlDbType.Int).Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				return cmd.Parameters["@billId"].Value as int? ?? 0;
			}
		}

		/// <summary>
		/// Takes the first active site on that bill, or 0 if there is none.
		/// </summary>
		private int _GetCustomerSiteId(string customerNumber, int billId)
		{
			var s = "select s.Customer_Site_Id from AR_Customer_Site s join AR_Customer c on c.Customer_Id = s.Customer_Id where c.Customer_Number = @customerNumber and s.Customer_Bill_Id = @billId and s.Inactive = 'N'";
			using (var cmd = new SqlCommand(s, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@customerNumber", customerNumber);
				cmd.Parameters.AddWithValue("@billId", billId);
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read()) return r.ReadInt("Customer_Site_Id") ?? 0;
				}
				return 0;
			}
		}

		/// <summary>
		/// Follows the invoice's AR account id to its GL account code, and returns N/A when no row
		/// matches.
		/// </summary>
		private string _GetAccountCode(int invoiceId)
		{
			var q = "select Account_Code from GL_Account where Account_Id = (select ar_account_id from AR_Invoice where Invoice_Id = @invoiceId)";
			using (var cmd = new SqlCommand(q, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@invoiceId", invoiceId);
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read()) return r.ReadString("Account_Code", null);
				}
				return "N/A";
			}
		}

		/// <summary>
		/// Gets the account code.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		private string _GetAccountCode(DetailType type)
		{
			// If its invoice you want its account_id, otherwise use the advance_deposit_id when its an Advance deposit and the Unapplied_cash_id
			// when its an unapplied cash.
			if (!(type == DetailType.UnappliedCash || type == DetailType.AdvancedDeposit)) return null;
			// Reads the first AR_Setup_GL row, picking either the advance deposit or the unapplied
			// cash column. The column name comes only from these two literals.
			var whichOne = "Adv_Dep_Id";
			if (type == DetailType.UnappliedCash) whichOne = "Unap_Cash_Id";

			var sql = "select Account_Code from GL_Account where Account_Id = (select top 1 isnull(" + whichOne + ", 1) from AR_Setup_GL)";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read()) return r.ReadString("Account_Code", null);
				}
				return "N/A";
			}
		}

		/// <summary>
		/// Gets the term code.
		/// </summary>
		/// <returns></returns>
		private string _GetTermCode()
		{
			// Reads the term linked from AR_Setup_Defaults; if several rows match, the first one
			// read wins.
			var sql = "select Term_Code from AR_Term t join AR_Setup_Defaults d on d.Term_Id = t.Term_Id";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read()) return r.ReadString("Term_Code", null);
				}
				return "N/A";
			}
		}

		private string _GetBranchCode(int branchId)
		{
			// Returns N/A when the branch id matches no branch.
			var q = "select Branch_Code from AR_Branch where Branch_Id = @branchId";
			using (var cmd = new SqlCommand(q, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@branchId", branchId);
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read()) return r.ReadString("Branch_Code", "N/A");
				}
				return "N/A";
			}
		}

		private void _GetReversedPaymentInvoiceItemCodeAndDescription(out string itemCode, out string itemDescription)
		{
			// Both out values are assigned on every path, falling back to N/A when no setup row or
			// matching item exists.
			var sql = "select top 1 s.Returned_Payment_Invoice_Item_Code, i.Description " +
					  "from AR_Setup_Processing s " +
					  "join AR_Item i on i.Item_Code = s.Returned_Payment_Invoice_Item_Code";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read())
					{
						itemCode = r.ReadString("Returned_Payment_Invoice_Item_Code", "N/A");
						itemDescription = r.ReadString("Description", "N/A");
					}
					else
					{
						itemCode = "N/A";
						itemDescription = "N/A";
					}
				}
			}
		}

		/// <summary>
		/// Adjusts the deposit check so it can be posted as a reversal.
		/// </summary>
		/// <param name="check">The deposit check to reverse.</param>
		/// <returns>The adjusted deposit check.</returns>
		private DepositCheck _AdjustDepositCheckForReversal(DepositCheck check)
		{
			// Mutates and returns the same object. Id is cleared because the insert assigns a new
			// one.
			check.Id = 0;
			check.TransactionDate = PostingDate;
			check.CheckDate = PostingDate;
			check.DepositBatchId = _depositBatch.DepositBatchId;
			// Negating here gives the check the same sign as the batch change in ReversePosting,
			// so 250.00 becomes -250.00.
			check.Amount = check.Amount * -1;
			check.Memo = _batchName;
			return check;
		}

		/// <summary>
		/// Builds the prefix, merchant id, an underscore, ACH, CC or AMER, and then the posting
		/// date as yyyyMMdd. Reversals get an R prefix, so a reversal never shares a batch with a
		/// posting. For example, merchant 123 with ACH as a reversal gives R123_ACH followed by the
		/// eight date digits.
		/// </summary>
		private string _GetBatchName(ITransPostingInfo transaction, string merchantId, bool isReversal)
		{
			var preFix = isReversal ? "R" : "";
			var batchName = preFix + merchantId + "_";
			switch (_batchType)
			{
				case TransactionGroup.ACH:
					batchName += "ACH";
					break;

				case TransactionGroup.CreditCards:
					if (transaction.CardType == "AMER" && _splitAmex) batchName += "AMER";
					else batchName += "CC";
					break;

				default:
					return "Invalid batchType selected!";
			}
			batchName += PostingDate.ToString("yyyyMMdd");
			return batchName;
		}

		/// <summary>
		/// Finds the ACH batch row by _batchName. If it has no deposit batch yet, this creates a
		/// deposit batch with the amount as its totals plus a matching ACH batch row. Otherwise it
		/// adds the amount to the existing deposit batch's totals. So one batch exists per batch
		/// name, which combines the reversal flag, merchant, group and day.
		/// </summary>
		private ProcessProblemItem _CreateOrUpdateBatch(decimal invoiceAmount)
		{
			// A zero amount is rejected before any database call, so nothing is created for it.
			if (invoiceAmount == 0.00m)
			{
				return new ProcessProblemItem
				{
					Problem = ProcessProblem.BatchDepositIsZero,
					Message = Resources.ProcessProblemBatchDepositIsZero
				};
			}
			// get/create batches
			// One batch per merchant id
			const ProcessProblem type = ProcessProblem.None;
			var achBatchHandler = new ACHBatchHandler();
			var ach = new ACHBatch { BatchCode = _batchName };
			// Refresh fills DepositBatchId when a batch with this code exists; 0 means it does
			// not.
			achBatchHandler.Refresh(ach, Connection, Transaction);
			_depositBatch = new DepositBatch();
			//Batch doesn't exist.
			if (ach.DepositBatchId == 0)
			{
				_depositBatch.CreatedBy = UserCode;
				_depositBatch.Date = PostingDate;
				_depositBatch.Description = _batchName;
				_depositBatch.EnteredAmount = invoiceAmount;
				_depositBatch.Memo = _batchType == TransactionGroup.ACH ? "ACH Transactions" : "CC Transactions";
				_depositBatch.ReadyToDeposit = "N";
				_depositBatch.TapeTotal = invoiceAmount;
				_depositBatch.DepositBatchId = _CreateDepositBatch(_depositBatch);
				if (_depositBatch.DepositBatchId == 0)
				{
					return new ProcessProblemItem
					{
						Problem = ProcessProblem.BatchDepositCreateFailed,
						Message = Resources.ProcessProblemBatchDepositCreateFailed
					};
				}

				//Create and add batch
				ach.BatchCode = _batchName;
				ach.SubmittedDate = DateTime.Now;
				ach.SubmittedBy = UserCode;
				ach.Returned = "N";
				ach.PostedDate = PostingDate;
				ach.PostedBy = UserCode;
				ach.DepositBatchId = _depositBatch.DepositBatchId;
				ach.ArchiveFileName = string.Empty;
				ach.TypeCAB = _batchType == TransactionGroup.CreditCards ? "C" : "A";
				ach.Closed = "N";
				ach.BranchCode = _branchCode;
				ach.HoldDate = PostingDate;
				ach.MerchantId = _merchantId;
				achBatchHandler.Add(ach, Connection, Transaction);
			}
			else   //Update the existing batch
			{
				_depositBatch.DepositBatchId = ach.DepositBatchId;
				// _depositBatch was just created, so these values are its defaults plus the
				// amount. _UpdateDepositBatch then adds them to the stored totals.
				_depositBatch.EnteredAmount = _depositBatch.EnteredAmount + invoiceAmount;
				_depositBatch.TapeTotal = _depositBatch.TapeTotal + invoiceAmount;
				_UpdateDepositBatch(_depositBatch);
			}
			return new ProcessProblemItem { Problem = type };
		}

		private int GetCustomerId(string customerNumber)
		{
			// Returns the customer id output by dbo.Get_Customer_Id for the given number.
			using (var cmd = new SqlCommand("dbo.Get_Customer_Id", Connection))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@Customer_Number", customerNumber);
				cmd.Parameters.Add("@Customer_Id", SqlDbType.Int).Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				return (int)(cmd.Parameters["@Customer_Id"].Value ?? 0);
			}
		}

		// Reversed Transaction Handling
		private DepositCheck _GetDepositCheck(int achId)
		{
			var sql = "select c.Deposit_Check_Id, pm.Payment_Method_Code" +
					  ", cust.Customer_Number, c.Amount" +
					  ", b.Branch_Code, c.Type_CVEO" +
					  ", c.Deposit_Batch_Id, c.Transaction_Date" +
					  ", c.Check_Date, c.Memo, c.Other, c.Has_Image" +
					  " from AR_Deposit_Check c" +
					  " join AR_Payment_Method pm on pm.Payment_Method_Id = c.Payment_Method_Id" +
					  " join AR_Customer cust on cust.Customer_Id = c.Customer_Id" +
					  " join AR_Branch b on b.Branch_Id = c.Branch_Id" +
					  " where c.ACH_Id = @achId";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@achId", achId);
				using (var r = cmd.ExecuteReader())
				{
					// Only the first matching row is read. Null ids, dates and amounts become 0 or
					// DateTime.MinValue, and the check number is always set to ACH Processing.
					if (r.Read()) return new DepositCheck
					{
						Id = r.ReadInt("Deposit_Check_Id") ?? 0,
						TransactionDate = r.ReadDate("Transaction_Date") ?? DateTime.MinValue,
						DepositBatchId = r.ReadInt("Deposit_Batch_Id") ?? 0,
						PaymentMethod = r.ReadString("Payment_Method_Code", ""),
						CustomerNumber = r.ReadString("Customer_Number", null),
						VendorCode = "",
						EmployeeCode = "",
						Other = r.ReadString("Other", ""),
						CheckNumber = "ACH Processing",
						CheckDate = r.ReadDate("Check_Date") ?? DateTime.MinValue,
						Amount = r.ReadDecimal("Amount") ?? 0,
						BranchCode = r.ReadString("Branch_Code", ""),
						PayeeType = r.ReadString("Type_CVEO", "O").ToPayeeType(),
						Memo = r.ReadString("Memo", ""),
						HasImage = r.ReadString("Has_Image", "N"),
					};
				}
			}
			return null;
		}

		/// <summary>
		/// Inserts through dbo.Deposit_Check_ADD, then sets Ach_Id on the new row in a second
		/// statement. It returns the new id and also writes it into depositCheck.Id.
		/// </summary>
		private int _CreateDepositCheck(DepositCheck depositCheck, int achId)
		{
			var newDepCheckId = 0;
			_logger.Write(string.Format(Resources.PostPaymentsCreateDepositCheck, depositCheck.CustomerNumber, achId
				, depositCheck.DepositBatchId), false);
			using (var cmd = new SqlCommand("dbo.Deposit_Check_ADD", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@deposit_batch_id", depositCheck.DepositBatchId);
				cmd.Parameters.AddWithValue("@transaction_date", depositCheck.TransactionDate);
				cmd.Parameters.AddWithValue("@payment_method_code", depositCheck.PaymentMethod);
				// PayeeType is sent as one letter. A value outside these four sends no @type_cveo
				// parameter.
				switch (depositCheck.PayeeType)
				{
					case PayeeType.Customer:
						cmd.Parameters.AddWithValue("@type_cveo", "C");
						break;
					case PayeeType.Vendor:
						cmd.Parameters.AddWithValue("@type_cveo", "V");
						break;
					case PayeeType.Employee:
						cmd.Parameters.AddWithValue("@type_cveo", "E");
						break;
					case PayeeType.Other:
						cmd.Parameters.AddWithValue("@type_cveo", "O");
						break;
				}
				cmd.Parameters.AddWithValue("@customer_number", depositCheck.CustomerNumber);
				cmd.Parameters.AddWithValue("@vendor_code", depositCheck.VendorCode);
				cmd.Parameters.AddWithValue("@employee_code", depositCheck.EmployeeCode);
				cmd.Parameters.AddWithValue("@other", depositCheck.Other);
				cmd.Parameters.AddWithValue("@check_number", depositCheck.CheckNumber);
				cmd.Parameters.AddWithValue("@check_date", depositCheck.CheckDate.Date);
				cmd.Parameters.AddWithValue("@amount", depositCheck.Amount);
				cmd.Parameters.AddWithValue("@memo", depositCheck.Memo);
				cmd.Parameters.AddWithValue("@branch_code", depositCheck.BranchCode);
				cmd.Parameters.AddWithValue("@has_image", depositCheck.HasImage);
				var outParam = new SqlParameter("@deposit_check_id", System.Data.SqlDbType.Int)
				{
					Direction = System.Data.ParameterDirection.Output
				};
				cmd.Parameters.Add(outParam);
				cmd.ExecuteNonQuery();
				depositCheck.Id = Convert.ToInt32(outParam.Value);
				newDepCheckId = Convert.ToInt32(outParam.Value);
			}
			using (var cmd = new SqlCommand("update AR_Deposit_Check set Ach_Id = @achId where Deposit_Check_Id = @depositCheckId", Connection, Transaction))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.AddWithValue("@achId", achId);
				cmd.Parameters.AddWithValue("@depositCheckId", newDepCheckId);
				cmd.ExecuteNonQuery();
			}
			return newDepCheckId;
		}

		/// <summary>
		/// Inserts one detail row through dbo.Deposit_Check_Detail_ADD and returns its output id;
		/// callers treat 0 as failure.
		/// </summary>
		private int _CreateDepositCheckDetail(int depositBatchId, int depositCheckId, string typeUAIM
			, int unappliedCashId, int advanceDepositId, int invoiceNumber, string incomeAccountCode, decimal amount, string categoryCode)
		{
			using (var cmd = new SqlCommand("dbo.Deposit_Check_Detail_ADD", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@deposit_batch_id", depositBatchId);
				cmd.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
				cmd.Parameters.AddWithValue("@type_uaim", typeUAIM);
				cmd.Parameters.AddWithValue("@unapplied_cash_id", unappliedCashId);
				cmd.Parameters.AddWithValue("@advance_deposit_id", advanceDepositId);
				cmd.Parameters.AddWithValue("@invoice_number", invoiceNumber);
				cmd.Parameters.AddWithValue("@income_account_code", incomeAccountCode);
				cmd.Parameters.AddWithValue("@amount", amount);
				cmd.Parameters.AddWithValue("@category_code", categoryCode);
				var outParam = new SqlParameter("@check_detail_id", System.Data.SqlDbType.Int)
				{
					Direction = System.Data.ParameterDirection.Output
				};
				cmd.Parameters.Add(outParam);
				cmd.ExecuteNonQuery();
				return Convert.ToInt32(outParam.Value);
			}
		}

		private int _CreateDepositCheckDetail(DepositCheckDetail detail)
		{
			// Unpacks a DepositCheckDetail, turning its DetailType into the one-letter code with
			// ToDetailChar.
			return _CreateDepositCheckDetail(detail.DepositBatchId, detail.DepositCheckId, detail.DetailType.ToDetailChar()
				, detail.UnappliedCashId, detail.AdvancedDepositId, detail.InvoiceNumber, detail.AccountCode, detail.Amount
				, detail.CategoryCode);
		}

		/// <summary>
		/// Reads all details of one deposit check. The inner joins drop any detail lacking an
		/// invoice, GL account, category or ACH link, and null ids fall back to 1.
		/// </summary>
		private List<DepositCheckDetail> _GetDepositCheckDetailRecords(int depositCheckId)
		{
			var result = new List<DepositCheckDetail>();
			var sql = new[]	{"select " 
				,"cd.Deposit_Check_Detail_Id, cd.Deposit_Check_Id, cd.Deposit_Batch_Id, cd.Amount, cd.Type_UAIM, cd.Unapplied_Cash_Id, "
				,"cd.Advance_Deposit_Id, cd.Invoice_Id, i.Invoice_Number, gla.Account_Code, cat.Category_Code "
				,"from AR_Deposit_Check_Detail cd "
				,"join AR_Deposit_Check c on c.Deposit_Check_Id = cd.Deposit_Check_Id "
				,"join AR_Invoice i on i.Invoice_Id = cd.Invoice_Id "
				,"join AR_ACH ach on ach.ACH_Id = c.ACH_Id "
				,"join GL_Account gla on gla.Account_Id = cd.Misc_Inc_Account_Id "
				,"join AR_Category cat on cat.Category_Id = cd.Category_Id " 
				,"where cd.Deposit_Check_Id = @depositCheckId"};
			using (var cmd = new SqlCommand(string.Join("", sql), Connection, Transaction))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.AddWithValue("@depositCheckId", depositCheckId);
				using (var r = cmd.ExecuteReader())
				{
					while (r.Read())
					{
						var detail = new DepositCheckDetail
						{
							Id = r.ReadInt("Deposit_Check_Detail_Id") ?? 0,
							DepositCheckId = r.ReadInt("Deposit_Check_Id") ?? 0,
							DepositBatchId = r.ReadInt("Deposit_Batch_Id") ?? 0,
							Amount = r.ReadDecimal("Amount") ?? 0,
							DetailType = r.ReadString("Type_UAIM", null).ToDetailType(),
							UnappliedCashId = r.ReadInt("Unapplied_Cash_Id") ?? 1,
							AdvancedDepositId = r.ReadInt("Advance_Deposit_Id") ?? 1,
							InvoiceId = r.ReadInt("Invoice_Id") ?? 1,
							InvoiceNumber = r.ReadInt("Invoice_Number") ?? 0,
							AccountCode = r.ReadString("Account_Code", "N/A"),
							CategoryCode = r.ReadString("Category_Code", "N/A")
						};
						result.Add(detail);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Adds unapplied cash. With isReversal set, the used amount equals the amount, so the
		/// record is fully used from creation. For example, -75.00 gives -75.00 used, while a
		/// normal posting of 75.00 gives 0 used.
		/// </summary>
		private int _UnappliedCashAdd(int depositCheckId, string customerNumber, DateTime depositDate, decimal amount, bool isReversal = false)
		{
			using (var cmd = new SqlCommand("dbo.Unapplied_Cash_ADD", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
				cmd.Parameters.AddWithValue("@customer_number", customerNumber);
				cmd.Parameters.AddWithValue("@deposit_date", depositDate);
				cmd.Parameters.AddWithValue("@amount", amount);
				var used = isReversal ? amount : 0;
				cmd.Parameters.AddWithValue("@used_amount", used);
				var outParam = new SqlParameter("@unapplied_cash_id", System.Data.SqlDbType.Int)
				{
					Direction = System.Data.ParameterDirection.Output
				};
				cmd.Parameters.Add(outParam);
				cmd.ExecuteNonQuery();
				return Convert.ToInt32(outParam.Value);
			}
		}

		private int _AdvanceDepositAdd(int depositCheckId, string customerNumber, DateTime depositDate, string jobNumber, decimal amount, bool isReversal = false)
		{
			// Same rule as _UnappliedCashAdd, plus a job number for the advance deposit.
			using (var cmd = new SqlCommand("dbo.Advance_Deposit_ADD", Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@deposit_check_id", depositCheckId);
				cmd.Parameters.AddWithValue("@customer_number", customerNumber);
				cmd.Parameters.AddWithValue("@deposit_date", depositDate);
				cmd.Parameters.AddWithValue("@job_number", jobNumber);
				cmd.Parameters.AddWithValue("@amount", amount);
				var used = isReversal ? amount : 0;
				cmd.Parameters.AddWithValue("@used_amount", used);
				var outParam = new SqlParameter("@advance_deposit_id", System.Data.SqlDbType.Int)
				{
					Direction = System.Data.ParameterDirection.Output
				};
				cmd.Parameters.Add(outParam);
				cmd.ExecuteNonQuery();
				return Convert.ToInt32(outParam.Value);
			}
		}

		/// <summary>
		/// Loads one unapplied cash or advance deposit row by id. Invoice and Miscellaneous throw,
		/// and the method returns null when no row matches.
		/// </summary>
		private PaymentApplication _GetPaymentApplication(DetailType type, int id)
		{
			var sql = "";
			var idField = "";
			var useJob = false;
			switch (type)
			{
				case DetailType.AdvancedDeposit:
					sql = "AR_Advance_Deposit";
					idField = "Advance_Deposit_Id";
					useJob = true;
					break;
				case DetailType.UnappliedCash:
					sql = "AR_Unapplied_Cash";
					idField = "Unapplied_Cash_Id";
					useJob = false;
					break;
				case DetailType.Invoice:
				case DetailType.Miscellaneous:
				default:
					throw new QualelixEftException(string.Format("Usage: Don't call method for {0}"
						, type));
			}
			if (sql.IsNullOrEmpty()) return null;
			var query = "select " + idField + ", Deposit_Check_Id, Customer_Id, Deposit_Date, Amount, Used_Amount" +
						", Branch_Id, Used_Date";
			// Job_Number exists only on advance deposits, so other reads set JobNumber to 0.
			query += useJob ? ", Job_Number " : " ";
			query += "from " + sql + " where " + idField + " = @id";
			using (var cmd = new SqlCommand(query, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@id", id);
				using (var r = cmd.ExecuteReader())
				{
					if (r.Read()) return new PaymentApplication
					{
						DetailType = type,
						Id = r.ReadInt(idField) ?? 0,
						CustomerId = r.ReadInt("Customer_Id") ?? 0,
						DepositDate = r.ReadDate("Deposit_Date") ?? DateTime.MinValue,
						JobNumber = useJob ? r.ReadString("Job_Number", "0") : "0",
						Amount = r.ReadDecimal("Amount") ?? 0,
						UsedAmount = r.ReadDecimal("Used_Amount") ?? 0,
						BranchId = r.ReadInt("Branch_Id") ?? 0,
						UsedDate = r.ReadDate("Used_Date") ?? DateTime.MinValue
					};
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the detail rows of one unapplied cash or advance deposit record, joined to
		/// category, GL account and invoice. Each kind stores its type code under a different
		/// column, aliased to Type_Uaim. Neither query selects the record's own id column, so that
		/// id is set to 1. Errors are emailed and null is returned.
		/// </summary>
		private List<PaymentApplicationDetail> _GetPaymentApplicationDetails(DetailType type, int parentTableId)
		{
			var result = new List<PaymentApplicationDetail>();
			var tableName = "";
			var tableId = "";
			var idField = "";
			var tableIdField = "";
			var tableConstants = "";
			var tableConstantFields = "";
			switch (type)
			{
				case DetailType.AdvancedDeposit:
					tableName = "AR_Advance_Deposit_Detail x";
					tableId = "x.Advance_Deposit_Detail_Id";
					idField = "Advance_Deposit_Detail_Id";
					tableIdField = "x.Advance_Deposit_Id";
					tableConstants = "x.Type_UIM as Type_Uaim";
					tableConstantFields = "x.Unapplied_Cash_Id, x.Invoice_Id, x.Misc_Inc_Account_Id";
					break;
				case DetailType.UnappliedCash:
					tableName = "AR_Unapplied_Cash_Detail x";
					tableId = "x.Unapplied_Cash_Detail_Id";
					idField = "Unapplied_Cash_Detail_Id";
					tableIdField = "x.Unapplied_Cash_Id";
					tableConstants = "x.Type_AIM as Type_Uaim";
					tableConstantFields = "x.Advance_Deposit_Id, x.Invoice_Id, x.Misc_Inc_Account_Id";
					break;
				case DetailType.Invoice:
				case DetailType.Miscellaneous:
				default:
					throw new QualelixEftException(string.Format("Usage: Write code for method for {0}"
						, type));
			}
			if (tableName.IsNullOrEmpty()) return null;
			var sql = "select " + tableId + ", Date, " + tableConstants + ", " + tableConstantFields + ", x.Amount, "
					  + "cat.Category_Code, gla.Account_Code, i.Invoice_Number, i.Posting_Date, x.Reversed ";
			sql += "from " + tableName;
			sql += " join AR_Category cat on cat.Category_Id = x.Category_Id";
			sql += " join GL_Account gla on gla.Account_Id = x.Misc_Inc_Account_Id";
			sql += " join AR_Invoice i on i.Invoice_Id = x.Invoice_Id";
			sql += " where " + tableIdField + " = @parentTableId";

			try
			{
				using (var cmd = new SqlCommand(sql, Connection, Transaction))
				{
					cmd.Parameters.AddWithValue("@parentTableId", parentTableId);
					using (var r = cmd.ExecuteReader())
					{
						while (r.Read())
						{
							result.Add(new PaymentApplicationDetail
							{
								DetailType = type,
								Id = r.ReadInt(idField) ?? 0,
								ParentTableId = parentTableId,
								Date = r.ReadDate("Date") ?? DateTime.Today,
								TypeUaim = r.ReadString("Type_Uaim", ""),
								AdvanceDepositId = type != DetailType.AdvancedDeposit ? (r.ReadInt("Advance_Deposit_Id") ?? 1) : 1,
								UnappliedCashId = type != DetailType.UnappliedCash ? (r.ReadInt("Unapplied_Cash_Id") ?? 1) : 1,
								InvoiceId = r.ReadInt("Invoice_Id") ?? 1,
								InvoiceNumber = r.ReadInt("Invoice_Number") ?? 0,
								InvoicePostingDate = r.ReadDate("Posting_Date") ?? new DateTime(1900, 1, 1),
								MiscellaneousId = r.ReadInt("Misc_Inc_Account_Id") ?? 1,
								Amount = r.ReadDecimal("Amount") ?? 0,
								CategoryCode = r.ReadString("Category_Code", "N/A"),
								MiscellaneousAccount = r.ReadString("Account_Code", "N/A"),
								Reversed = r.ReadString("Reversed", "N").ToCharArray()[0]
							});
						}
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				QualelixEftExceptions.TryEmailError(ex);
				return null;
			}
		}

		/// <summary>
		/// Adds a detail row under an unapplied cash or advance deposit parent through the matching
		/// stored procedure. The parameter names for the parent, the type code and the
		/// cross-reference id switch with the kind. The output id is not read back.
		/// </summary>
		private void _AddPaymentApplicationDetail(PaymentApplicationDetail detail)
		{
			if (!(detail.DetailType == DetailType.AdvancedDeposit || detail.DetailType == DetailType.UnappliedCash))
				throw new QualelixEftException("Usage: this method only applies to Advance Deposit and Unapplied Cash.");
			var sql = detail.DetailType == DetailType.AdvancedDeposit
				? "Advance_Deposit_Detail_ADD"
				: "Unapplied_Cash_Detail_ADD";
			var parentTableIdFieldName = detail.DetailType == DetailType.AdvancedDeposit
				? "@advance_deposit_id"
				: "@unapplied_cash_id";
			var idFieldName = detail.DetailType == DetailType.AdvancedDeposit
				? "@advance_deposit_detail_id"
				: "@unapplied_cash_detail_id";
			var typeFieldName = detail.DetailType == DetailType.AdvancedDeposit
				? "@type_uim"
				: "@type_aim";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue(parentTableIdFieldName, detail.ParentTableId);
				cmd.Parameters.AddWithValue("@date", detail.Date);
				cmd.Parameters.AddWithValue(typeFieldName, detail.TypeUaim);
				if (detail.DetailType == DetailType.AdvancedDeposit)
					cmd.Parameters.AddWithValue("@unapplied_cash_id", detail.UnappliedCashId);
				else
					cmd.Parameters.AddWithValue("@advance_deposit_id", detail.AdvanceDepositId);
				cmd.Parameters.AddWithValue("@invoice_number", detail.InvoiceNumber);
				cmd.Parameters.AddWithValue("@income_account_code", detail.MiscellaneousAccount);
				cmd.Parameters.AddWithValue("@amount", detail.Amount);
				cmd.Parameters.AddWithValue("@category_code", detail.CategoryCode);
				cmd.Parameters.AddWithValue("@reversed", detail.Reversed);
				cmd.Parameters.AddWithValue("@usercode", detail.UserCode);
				var outParam = new SqlParameter(idFieldName, System.Data.SqlDbType.Int)
				{
					Direction = System.Data.ParameterDirection.Output
				};
				cmd.Parameters.Add(outParam);
				cmd.ExecuteNonQuery();
			}
		}

		private void _AdjustInvoicePaymentAndNetDue(int invoiceId, decimal amount)
		{
			// Adds the amount to Payment and subtracts it from Net_Due, so a negative amount
			// reopens an invoice by that much.
			var sql = "update AR_Invoice set Payment = Payment + @amount, Net_Due = Net_Due - @amount"
					  + " where Invoice_Id = @invoiceId";
			using (var cmd = new SqlCommand(sql, Connection, Transaction))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@amount", amount);
				cmd.Parameters.AddWithValue("@invoiceId", invoiceId);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Sets Used_Amount to Amount so no balance remains; other kinds are only logged. A null
		/// argument throws before anything is written.
		/// </summary>
		private void _ZeroPaymentApplicationBalance(PaymentApplication paymentApplication)
		{
			if (paymentApplication == null) throw new QualelixEftException("Usage: Passed PaymentApplication object is null.");
			_logger.Write(string.Format(Resources.PostPaymentsZeroPaymentApplication, paymentApplication.DetailType, paymentApplication.Id), false);
			var sql = "";
			var fld = "";
			switch (paymentApplication.DetailType)
			{
				case DetailType.AdvancedDeposit:
					sql = "AR_Advance_Deposit";
					fld = "Advance_Deposit_Id";
					break;
				case DetailType.UnappliedCash:
					sql = "AR_Unapplied_Cash";
					fld = "Unapplied_Cash_Id";
					break;
				case DetailType.Invoice:
				case DetailType.Miscellaneous:
				default:
					return;
			}
			// Updating the object too means later code that reads UsedAmount sees the full amount.
			paymentApplication.UsedAmount = paymentApplication.Amount;
			var q = "update " + sql + " set Used_Amount = Amount where " + fld + " = @id";
			using (var cmd = new SqlCommand(q, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@id", paymentApplication.Id);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Sets IsReversed to Y on one unapplied cash or advance deposit row; other kinds do
		/// nothing.
		/// </summary>
		private void _SetReversedOnPaymentApplication(DetailType type, int id)
		{
			string sql, idFld;
			switch (type)
			{
				case DetailType.AdvancedDeposit:
					sql = "AR_Advance_Deposit";
					idFld = "Advance_Deposit_Id";
					break;
				case DetailType.UnappliedCash:
					sql = "AR_Unapplied_Cash";
					idFld = "Unapplied_Cash_Id";
					break;
				case DetailType.Invoice:
				case DetailType.Miscellaneous:
				default:
					return;
			}
			var q = "update " + sql + " set IsReversed = 'Y' where " + idFld + " = @id";
			using (var cmd = new SqlCommand(q, Connection, Transaction))
			{
				cmd.Parameters.AddWithValue("@id", id);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Creates the deposit batch.
		/// </summary>
		/// <param name="depBatch"></param>
		/// <returns>The newly created deposit batch id.</returns>
		private int _CreateDepositBatch(DepositBatch depBatch)
		{
			// Inserts the batch through dbo.Deposit_Batch_ADD and returns its output id; the
			// caller treats 0 as failure.
			using (var cmd = new SqlCommand("dbo.Deposit_Batch_ADD", Connection, Transaction))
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
				var outParam = new SqlParameter("@deposit_batch_id", System.Data.SqlDbType.Int)
				{
					Direction = System.Data.ParameterDirection.Output
				};
				cmd.Parameters.Add(outParam);
				cmd.ExecuteNonQuery();
				return Convert.ToInt32(outParam.Value);
			}
		}

		/// <summary>
		/// Updates the deposit batch.
		/// </summary>
		/// <param name="depBatch">The dep batch.</param>
		private void _UpdateDepositBatch(DepositBatch depBatch)
		{
			// Adds to the stored totals rather than overwriting them, so each posting into an
			// existing batch raises Tape_Total and Entered_Amount by its own amount.
			var sql = "UPDATE AR_Deposit_Batch SET Tape_Total = Tape_Total + @tapeTotal"
					  + ", Entered_Amount = Entered_Amount + @enteredAmount WHERE Deposit_Batch_Id = @depositBatchId";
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
		/// Sets or clears Has_Pending_EFT on every invoice with this number. Failures come back as
		/// an UpdatePendingEft item, not as an exception.
		/// </summary>
		private ProcessProblemItem _UpdateHasPendingEft(int invoiceNumber, bool hasPending)
		{
			try
			{
				var q = @"update AR_Invoice set Has_Pending_EFT = @hasPending where Invoice_Number = @invoiceNumber";
				using (var cmd = new SqlCommand(q, Connection, Transaction))
				{
					cmd.Parameters.AddWithValue("hasPending", (hasPending ? "Y" : "N"));
					cmd.Parameters.AddWithValue("invoiceNumber", invoiceNumber);
					cmd.ExecuteNonQuery();
				}
				return new ProcessProblemItem(ProcessProblem.None);
			}
			catch (Exception e)
			{
				var msg = string.Format(Resources.ProcessProblemUpdatePendingEft
						, invoiceNumber
						, hasPending);
				return new ProcessProblemItem(ProcessProblem.UpdatePendingEft, msg, e);
			}
		}

		/// <summary>
		/// Runs Customer_Age for one customer with status 0. Any error is returned as a CustomerAge
		/// problem instead of thrown.
		/// </summary>
		private ProcessProblemItem _CustomerAge(string customerNumber)
		{
			int status = 0;
			try
			{
				using (var getLock = new SqlCommand("Customer_Age", Connection, Transaction))
				{
					getLock.CommandType = CommandType.StoredProcedure;
					getLock.CommandTimeout = 0;
					getLock.Parameters.AddWithValue("@customer_number", customerNumber);
					getLock.Parameters.AddWithValue("@status", status);
					getLock.ExecuteNonQuery();
					return new ProcessProblemItem { Problem = ProcessProblem.None };
				}
			}
			catch (Exception ex)
			{
				var msg = string.Format(Resources.ProcessProblemCustomerAge, customerNumber);
				return new ProcessProblemItem(ProcessProblem.CustomerAge, msg, ex);
			}
		}

		/// <summary>
		/// A period counts as open when its status is O or R. No period covering the date, or any
		/// error (which is emailed), counts as closed, and that sends reversals down the
		/// new-invoice path.
		/// </summary>
		private bool _IsAccountingPeriodOpen(DateTime date)
		{
			try
			{
				using (var cmd = new SqlCommand("select Status from GL_Accounting_Period where Start_Date <= @d " +
				                                "and End_Date >= @d", Connection, Transaction))
				{
					cmd.Parameters.AddWithValue("@d", date.Date);
					using (var rdr = cmd.ExecuteReader())
					{
						if (rdr.Read())
						{
							var val = rdr.ReadString("Status", "C");
							return val == "O" || val == "R";
						}
					}
				}
			}
			catch (Exception ex)
			{
				QualelixEftExceptions.TryEmailError(ex);
			}
			return false;
		}

		/// <summary>
		/// Falls back to branch id 1 when the invoice or its branch is missing or the query fails.
		/// </summary>
		private int _GetBranchId(int invoiceId)
		{
			try
			{
				using (var cmd = new SqlCommand("select Branch_Id from AR_Invoice where Invoice_Id = @d", Connection, Transaction))
				{
					cmd.Parameters.AddWithValue("@d", invoiceId);
					using (var rdr = cmd.ExecuteReader())
					{
						if (rdr.Read())
						{
							return rdr.ReadInt("Branch_Id") ?? 1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				QualelixEftExceptions.TryEmailError(ex);
			}
			return 1;
		}
		#endregion
	}
}
