/*
 * Drives one ACH or card payment record through a payment processor. It locks the record by AchId,
 * checks it is still ready, resolves the customer's processor, builds processor-specific payment
 * info and a request, marks the record pending, then submits and rechecks. The response letter is
 * then mapped to a stored status, approvals are posted to receivables, invoice pending flags are
 * cleared and a customer log entry is written. FundTransaction and SettleOrphanedTransaction reuse
 * the same record update and posting steps for payments handled outside that path, and
 * VoidTransaction either detaches a ready record's invoices or voids at the processor and reverses
 * the posting. SubmitTransaction, FundTransaction, VoidTransaction and SettleOrphanedTransaction
 * each start a fresh _result, and the private update helpers add their problems to that shared
 * field, so one instance serves one call at a time.
 */
using System;
using System.Globalization;
using System.Threading;
using PaymentProcessing.Data;
using PaymentProcessing.Data.Customers;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.DataServices;
using PaymentProcessing.Forte;
using PaymentProcessing.Models;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Miscellaneous;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Exceptions;
using PaymentProcessing.Processors.Logging;
using PaymentProcessing.Utility;

namespace PaymentProcessing.Controllers
{
    /// <summary>
    /// Holds one user's code and one connection string. Every write it makes to locks, records,
    /// postings and logs is attributed to that user, except void reversals, which post as
    /// "Administrator".
    /// </summary>
    public class TransactionController
    {
        /// <summary>
        /// Built in the constructor from the same connection string. Record reads, lock handling
        /// and status updates go through it, while merchant lookup, posting and edit-log writes
        /// take _connectionString directly.
        /// </summary>
        private readonly ITransactionDataService _dataService;
        /// <summary>
        /// Created per controller and used only for diagnostic text; problems that callers see go
        /// into the ProcessResult instead.
        /// </summary>
        private readonly DebugLogger _logger = new DebugLogger();

        /// <summary>
        /// Passed on to MerchantHandler, PostPayments and EditLog.Add, which build their own data
        /// access from it.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Shared by the public flows and the private _Update helpers. Those helpers add any
        /// problem they meet here, even when called from a method that returns its own local
        /// result.
        /// </summary>
        private ProcessResult _result;
        /// <summary>
        /// Starts true and is cleared after the first emailed exception in SubmitTransaction, so a
        /// batch run through one controller sends at most one such email.
        /// </summary>
        private bool _emailExceptionOnSubmit;
        /// <summary>
        /// Milliseconds to wait before each processor recheck in SubmitTransaction; a value of 0
        /// makes the two rechecks run back to back.
        /// </summary>
        private int _recheckDelay;

        /// <summary>
        /// Used as the lock owner, the user on postings and voids, and the user shown in log
        /// comments.
        /// </summary>
        public string UserCode { get; private set; }

        /// <summary>
        /// With the default recheckDelay of 2000, a submission that keeps answering "X" spends
        /// about 4 seconds sleeping before its result is handled.
        /// </summary>
        public TransactionController(string connectionString, string userCode, int recheckDelay = 2000)
        {
            _connectionString = connectionString;
            _dataService = new TransactionDataService(connectionString);
            UserCode = userCode;
            _emailExceptionOnSubmit = true;
            _recheckDelay = recheckDelay;
        }

        /// <summary>
        /// lockTableParameters lets a caller that already holds the record lock reuse it. isOrphan
        /// skips the ready check and the pending update, and sends nothing, putting the record back
        /// to Ready instead. transactionFromProcessor replaces the processor call with a known
        /// result.
        /// </summary>
        public ProcessResult SubmitTransaction(AchTransaction transaction, LockTableParameters lockTableParameters = null, bool isOrphan = false, TransactionResult transactionFromProcessor = null)
        {
            // A new result per call, so problems from an earlier call on this controller are not
            // carried over.
            _result = new ProcessResult();
            ProcessProblemItem problem;
            // Set before anything can fail, so the catch block can name the processor as
            // Undetermined when the failure comes before resolution.
            var type = ProcessorType.Undetermined;

            // Records whether the caller supplied the lock, because lockTableParameters is filled
            // in below and can no longer tell the two cases apart in the finally block.
            var extLockDefined = lockTableParameters != null;

            try
            {
                PaymentProcessor processor;
                PaymentType paymentType;
                IPaymentInfo info;
                IProcessorTransaction processorTransaction;
                TransactionResult transactionResult;
                string receivedTransactionStatus;

                // The lock key is the AchId as text, owned by UserCode, so the same payment cannot
                // be worked on twice at once.
                if (lockTableParameters == null)
                {
                    lockTableParameters = new LockTableParameters()
                    {
                        Code = transaction.AchId.ToString(),
                        UserCode = UserCode
                    };

                    // A lock call can fail outright, reported as a problem, or succeed without
                    // granting the lock, which is checked next.
                    problem = _dataService.LockTableRecord(lockTableParameters);
                    if (problem.Problem != ProcessProblem.None)
                    {
                        _logger.Write(string.Format(Properties.Resources.LogMessageSubmitTransactionLockFailed, transaction.AchId));
                        _result.AddProblem(problem);
                        // This return still passes through finally, but no lock was acquired, so
                        // nothing is released there.
                        return _result;
                    }

                    // Covers the case where the lock call itself reported no problem but the lock
                    // was not obtained.
                    if (!lockTableParameters.LockAcquired())
                    {
                        _logger.Write(string.Format(Properties.Resources.LogMessageSubmitTransactionLockFailed, transaction.AchId));
                        _result.AddProblem(new ProcessProblemItem(ProcessProblem.GeneralLockAcquisitionFailed));
                        return _result;
                    }
                }

                //verify transaction is ready and still ready to submit
                if (!isOrphan)
                {
                    // The status is read again from the database by AchId rather than taken from
                    // transaction.TransStatus, which is used only in the log message.
                    var ready = _dataService.TransactionIsReadyStatus(transaction.AchId);
                    if (!ready)
                    {
                        _logger.Write(string.Format(Properties.Resources.LogMessageSubmitTransactionNonReady, transaction.AchId, transaction.TransStatus));
                        _result.AddProblem(ProcessProblem.SubmitTransactionNonReadyStatus, "ACH ID: " + transaction.AchId);
                        return _result;
                    }
                }

                //figure out processor and create
                processor = GetPaymentProcessor(transaction.CustomerNumber, out type);
                // Both checks are needed because GetPaymentProcessor returns null with
                // Undetermined when merchant settings do not validate, and nothing is sent in that
                // case.
                if (processor == null || type == ProcessorType.Undetermined)
                {
                    var message = string.Format(Properties.Resources.ProcessProblemGeneralProcessorResolutionForCustomer, transaction.CustomerNumber ?? "NULL", transaction.AchId);
                    _logger.Write(message);
                    _result.AddProblem(ProcessProblem.GeneralProcessorResolution, message, true);
                    return _result;
                }

                //collect necessary section detail
                paymentType = transaction.IsCreditCard ? PaymentType.CreditCard : PaymentType.Bank;
                // For CAM and Forte this is never null, since paymentType is always Bank or
                // CreditCard; for any other processor both this and the request come back null.
                info = _GetPaymentInfo(type, paymentType, transaction);
                // A null request means the processor type has no request builder, for example
                // Multiple, and is reported with the same resolution message as a missing
                // processor.
                processorTransaction = _GetProcessorTransaction(type, transaction, info);
                if (processorTransaction == null)
                {
                    var message = string.Format(Properties.Resources.ProcessProblemGeneralProcessorResolutionForCustomer, transaction.CustomerNumber ?? "NULL", transaction.AchId);
                    _logger.Write(message);
                    _result.AddProblem(ProcessProblem.GeneralProcessorResolution, message, true);
                    return _result;
                }

                //update status to pending
                if (!isOrphan)
                {
                    // This runs after the ready check and before the processor call, so if the
                    // record cannot be marked pending nothing is sent. A missing hold date becomes
                    // today.
                    problem = _UpdateTransactionPreSubmission(transaction.AchId, transaction.HoldDate ?? DateTime.Today);
                    if (problem.Problem != ProcessProblem.None)
                    {
                        _result.AddProblem(problem);
                        return _result;
                    }
                }

                //send the transaction to the processor
                transactionResult = new TransactionResult();
                // A result supplied by the caller replaces the call to the processor, so no
                // submission or recheck happens; only its response fields are copied, and
                // ImmediateSettlement stays at its default.
                if (transactionFromProcessor == null)
                {
                    // Only non-orphans reach the processor; orphans are never resubmitted by this
                    // method.
                    if (!isOrphan)
                    {
                        //submit
                        transactionResult = processor.ProcessTransaction(processorTransaction);
                        // Stored at once so the caller still sees the first response if every
                        // recheck comes back with ReferenceId "0".
                        _result.TransactionResult = transactionResult;

                        var times = 2;

                        // Keeps asking the processor while the response type is still "X" or
                        // empty, at most twice, pausing _recheckDelay milliseconds before each
                        // try; with the default 2000 that adds at most about 4 seconds before the
                        // result is acted on.
                        while ((transactionResult.ResponseType == "X" || transactionResult.ResponseType == "") && times > 0)
                        {
                            Thread.Sleep(_recheckDelay);
                            // CAM transactions are looked up by the AchId sent as ReferenceId in
                            // _GetProcessorTransaction, while other processors are looked up by
                            // the id they returned on submission.
                            var transactionId = type == ProcessorType.CAM ? transaction.AchId.ToString() : transactionResult.TransactionId;
                            transactionResult = processor.SearchTransactionsById(transactionId);
                            // A ReferenceId of "0" keeps the earlier result in _result, but
                            // transactionResult is still replaced, so the switch below acts on the
                            // latest lookup either way.
                            if (transactionResult.ReferenceId != "0")
                            {
                                _result.TransactionResult = transactionResult;
                                // Only Forte credit card results found on recheck are marked for
                                // immediate settlement, which later makes an approval record
                                // Settled instead of Approved.
                                transactionResult.ImmediateSettlement = type == ProcessorType.Forte && transaction.IsCreditCard;
                            }
                            // The count drops on every pass, so the loop ends after two rechecks
                            // even if the processor still answers "X".
                            times -= 1;
                        }
                    }
                    else
                    {
                        //orphaned transactions
                        var updateProblem = _UpdateTransactionOnSubmissionResponse(transaction, transaction.TransactionReference ?? "", TransactionStatus.Ready, "", "", Properties.Resources.OrphanProcessReturnedToReady, "", false, PaymentProcessingConstants.NullDate);

                        // An orphan is put back to Ready with its existing reference, empty
                        // response fields, submitted false and the null date constant, without the
                        // response switch or the customer log entry.
                        if (updateProblem.Problem != ProcessProblem.None)
                        {
                            _result.AddProblem(updateProblem);
                            return _result;
                        }

                        // On success this returns the untouched result; the lock taken above is
                        // still released in finally.
                        return _result;
                    }
                }
                else
                {
                    // Copying field by field keeps the caller's object unchanged, because the
                    // update helper later writes to this result's values only through the
                    // transaction.
                    transactionResult.ResponseType = transactionFromProcessor.ResponseType;
                    transactionResult.TransactionId = transactionFromProcessor.TransactionId;
                    transactionResult.ResponseCode = transactionFromProcessor.ResponseCode;
                    transactionResult.Message = transactionFromProcessor.Message;
                    transactionResult.AuthCode = transactionFromProcessor.AuthCode;
                    transactionResult.SettlementDate = transactionFromProcessor.SettlementDate;
                }

                // Stays empty when the processor type is not handled below, and the customer log
                // entry then reports Rejected.
                receivedTransactionStatus = "";
                // Only CAM and Forte have response handling; every other type adds
                // GeneralUnknownProcessor and still goes on to the log entry.
                switch (type)
                {
                    case ProcessorType.CAM:
                    case ProcessorType.Forte:
                        // Responses are single letters. "A" and "B" count as approved, "R" as
                        // rejected, and "D", "E" and "U" as declined or errored; anything else,
                        // including the "X" or empty value left after the rechecks, falls to
                        // default.
                        switch (transactionResult.ResponseType)
                        {
                            case "A":
                            case "B":
                                // CAM approvals and Forte bank approvals always stay Approved;
                                // only Forte cards can move to Settled.
                                var status = TransactionStatus.Approved;
                                if (type == ProcessorType.Forte && paymentType == PaymentType.CreditCard)
                                {
                                    // In this method the flag is set only on the recheck path, so
                                    // a Forte card approved on the first try, or a result supplied
                                    // by the caller, is stored as Approved.
                                    if (transactionResult.ImmediateSettlement)
                                    {
                                        status = TransactionStatus.Settled;
                                    }
                                }
                                // The record is updated before posting; if posting then fails, the
                                // record keeps its approved or settled status and the method
                                // returns early without clearing the pending flag or writing an
                                // audit-log entry.
                                problem = _UpdateTransactionOnSubmissionResponse(transaction, transactionResult.TransactionId, status, transactionResult.ResponseType ?? "", transactionResult.ResponseCode ?? "", transactionResult.Message ?? "", transactionResult.AuthCode ?? "", true, null, null, transactionResult.SettlementDate);
                                if (problem.Problem != ProcessProblem.None)
                                {
                                    _result.AddProblem(problem);
                                    return _result;
                                }

                                // Posting to receivables happens only for "A" and "B" responses;
                                // rejected and unknown responses are recorded but never posted.
                                var postResult = PostTransaction(transaction);

                                // Posting problems are merged into _result, and the method returns
                                // before the pending flag and the customer log entry.
                                if (postResult.HasProblems)
                                {
                                    _result.CompositeProcessProblems(postResult);
                                    return _result;
                                }

                                // On approval the pending flag is cleared here only for Forte
                                // credit card invoices, while every rejection below clears it for
                                // all invoice payments.
                                if (type == ProcessorType.Forte && paymentType == PaymentType.CreditCard && transaction.TypeUAIM == "I")
                                {
                                    // The flag is cleared by AchId, which covers every invoice
                                    // attached to this payment.
                                    _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                                }

                                // "B" is normalized to "A" here, so both are reported as Approved
                                // in the log entry.
                                receivedTransactionStatus = "A";
                                break;

                            case "R":
                                // Rejections store the reference built for this submission rather
                                // than the id returned by the processor.
                                problem = _UpdateTransactionOnSubmissionResponse(transaction, processorTransaction.TransactionReference ?? "", TransactionStatus.Rejected, transactionResult.ResponseType ?? "", transactionResult.ResponseCode ?? "", transactionResult.Message ?? "", transactionResult.AuthCode ?? "");
                                // A failed record update does not stop this path: the pending flag
                                // is still cleared and the log entry still written.
                                if (problem.Problem != ProcessProblem.None)
                                    _result.AddProblem(problem);

                                // Only invoice payments, TypeUAIM "I", carry a pending-payment
                                // flag to clear.
                                if (transaction.TypeUAIM == "I")
                                {
                                    _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                                }

                                // The log entry below maps this to Rejected.
                                receivedTransactionStatus = "R";
                                break;

                            case "D":
                            case "E":
                            case "U":
                                // These codes are stored with the same Rejected status as "R",
                                // keeping the raw letter as the response type.
                                problem = _UpdateTransactionOnSubmissionResponse(transaction, processorTransaction.TransactionReference ?? "", TransactionStatus.Rejected, transactionResult.ResponseType ?? "", transactionResult.ResponseCode ?? "", transactionResult.Message ?? "", transactionResult.AuthCode ?? "");
                                if (problem.Problem != ProcessProblem.None)
                                    _result.AddProblem(problem);

                                if (transaction.TypeUAIM == "I")
                                {
                                    _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                                }

                                // "D", "E" and "U" are all reported as "U", which the log entry
                                // also shows as Rejected.
                                receivedTransactionStatus = "U";
                                break;

                            default:
                                // For example, a response still "X" after both rechecks with no
                                // exception is stored as Rejected with "X" as both response type
                                // and unknown response type, and logged as Rejected.
                                receivedTransactionStatus = transactionResult.ResponseType ?? "";

                                // An unknown response that carries an exception leaves the record
                                // unchanged, so it stays in its pending state and can be looked at
                                // again.
                                if (transactionResult.Exception != null)
                                {
                                    // The message names the raw response type, the processor type,
                                    // the AchId and the request reference, or "NULL" when there is
                                    // none.
                                    string message = string.Format(Properties.Resources.ProcessProblemSubmitTransactionUnknownResponseType, transactionResult.ResponseType, type, transaction.AchId, processorTransaction.TransactionReference ?? "NULL");

                                    _logger.Write(transactionResult.Exception, message);

                                    // Only the first such exception is emailed during the life of
                                    // this controller; later ones are only logged and reported in
                                    // the result.
                                    if (_emailExceptionOnSubmit)
                                    {
                                        QualelixEftExceptions.TryEmailError(transactionResult.Exception, message, false);
                                        _emailExceptionOnSubmit = false;
                                    }

                                    _result.AddProblem(new ProcessProblemItem(ProcessProblem.SubmitTransactionBadResponseType, message, transactionResult.Exception));
                                    // Returning here skips the customer log entry; the lock is
                                    // still released in finally.
                                    return _result;
                                }

                                // An unknown response without an exception is stored as Rejected,
                                // with the raw response type also passed as the unknown response
                                // type.
                                problem = _UpdateTransactionOnSubmissionResponse(
                                    transaction,
                                    processorTransaction.TransactionReference ?? "",
                                    TransactionStatus.Rejected,
                                    receivedTransactionStatus ?? "",
                                    transactionResult.ResponseCode ?? "",
                                    transactionResult.Message ?? "",
                                    transactionResult.AuthCode ?? "",
                                    true,
                                    null,
                                    receivedTransactionStatus);

                                // As with the other rejections, a failed update does not stop the
                                // pending flag from being cleared.
                                if (problem.Problem != ProcessProblem.None)
                                    _result.AddProblem(problem);

                                if (transaction.TypeUAIM == "I")
                                {
                                    _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                                }

                                break;
                        }

                        break;
                    default:
                        // The log entry still follows, with an empty received status and so a
                        // Rejected outcome.
                        _result.AddProblem(ProcessProblem.GeneralUnknownProcessor, string.Format(Properties.Resources.ProcessProblemGeneralUnknownProcessor, type));
                        break;
                }

                // Anything other than "A", including unknown responses, is reported as "Rejected"
                // in the customer log entry.
                var finalStatus = receivedTransactionStatus == "A" ? "Approved" : "Rejected";
                // Forte card approvals are worded "Approved and Settled" even when the stored
                // status is Approved because ImmediateSettlement was not set.
                if (type == ProcessorType.Forte && paymentType == PaymentType.CreditCard)
                {
                    finalStatus = receivedTransactionStatus == "A" ? "Approved and Settled" : "Rejected";
                }
                string typeUaiM;
                // Maps the single-letter payment kind to a label; an unknown letter gives an empty
                // label rather than an error.
                switch (transaction.TypeUAIM)
                {
                    case "U": typeUaiM = "Unapplied Cash"; break;
                    case "A": typeUaiM = "Advance Deposit"; break;
                    case "I": typeUaiM = "Invoice"; break;
                    case "M": typeUaiM = "Miscellaneous"; break;
                    default: typeUaiM = ""; break;
                }

                // With a reference of "abc" this gives "(REF: abc)"; without one it is left out of
                // the comment.
                string transRef = transaction.TransactionReference.IsNullOrEmpty() ? "" : "(REF: " + transaction.TransactionReference + ")";
                // transRef uses the reference the update helper just wrote, so approvals show the
                // processor's transaction id and rejections the reference built for the request.
                // Forte card info is not given LastFourDigits from the transaction, unlike CAM
                // cards.
                var userComment = string.Format(Properties.Resources.LogProcessedTransactionUserComment,
                    finalStatus, typeUaiM, info.CardType ?? "", info.LastFourDigits ?? "", transaction.InvoiceAmount.ToString("C", CultureInfo.CurrentCulture), transRef);
                // The system comment names processor type, AchId and user; the same text goes to
                // the debug log below.
                var systemComment = string.Format(Properties.Resources.LogProcessedTransactionSystemComment,
                    type, transaction.AchId, UserCode);
                // Reached only when no earlier return fired, so failed updates before posting,
                // posting failures and unknown responses with an exception leave no customer log
                // entry.
                _AddQualelixLog(transaction.AchId, UserCode, transaction.CustomerNumber, userComment, type.ToString(), systemComment);

                _logger.Write(string.Format(Properties.Resources.LogProcessedTransactionSystemComment, type, transaction.AchId, UserCode));
            }
            catch (Exception ex)
            {
                // The message uses whatever type was resolved before the exception, and any
                // problems already in _result are kept alongside it.
                string message = string.Format(Properties.Resources.ProcessProblemSubmitTransactionsException, type.ToString(), transaction.AchId);
                _result.AddProblem(ProcessProblem.SubmitTransaction, message, exception: ex);
            }
            finally
            {
                // The lock is released only when this method acquired it; a lock passed in by the
                // caller stays held, so the caller must release it.
                if (lockTableParameters.LockAcquired() && !extLockDefined)
                    _dataService.ReleaseLock(lockTableParameters);
            }

            // Reached after the normal path and after a caught exception; early returns inside try
            // leave through finally instead.
            return _result;
        }

        //for settling funded transaction, 
        //should call SubmitTransaction for an Eft which fails in the usual fashion,
        //but then gets fixed via status update on Forte, and subsequently needs to get settled + posted
        public ProcessResult FundTransaction(AchTransaction transaction, LockTableParameters lockTableParameters = null)
        {
            // Fresh result for this call, replacing any result left by an earlier call on this
            // controller.
            _result = new ProcessResult();
            ProcessProblemItem problem;
            var type = ProcessorType.Undetermined;

            // Same meaning as in SubmitTransaction: a caller-supplied lock is never released here.
            var extLockDefined = lockTableParameters != null;

            try
            {
                // Same lock step as SubmitTransaction, keyed by AchId and owned by UserCode.
                if (lockTableParameters == null)
                {
                    lockTableParameters = new LockTableParameters()
                    {
                        Code = transaction.AchId.ToString(),
                        UserCode = UserCode
                    };

                    problem = _dataService.LockTableRecord(lockTableParameters);
                    if (problem.Problem != ProcessProblem.None)
                    {
                        _logger.Write(string.Format(Properties.Resources.LogMessageSubmitTransactionLockFailed, transaction.AchId));
                        _result.AddProblem(problem);
                        return _result;
                    }

                    if (!lockTableParameters.LockAcquired())
                    {
                        _logger.Write(string.Format(Properties.Resources.LogMessageSubmitTransactionLockFailed, transaction.AchId));
                        _result.AddProblem(new ProcessProblemItem(ProcessProblem.GeneralLockAcquisitionFailed));
                        return _result;
                    }
                }

                // Builds an approved result locally instead of calling the processor. After the
                // update the record's reference becomes the AchId as text, and the authorization
                // code is the one already on the transaction.
                var transactionResult = new TransactionResult()
                {
                    ResponseType = "A",
                    TransactionId = transaction.AchId.ToString(),
                    ResponseCode = "A01",
                    Message = "Fix for Forte error",
                    AuthCode = transaction.AuthorizationCode,
                    SettlementDate = transaction.SettledDate
                };

                // Always Settled, whatever the processor or payment type, unlike SubmitTransaction
                // where only Forte cards can settle.
                var status = TransactionStatus.Settled;

                // The settlement date comes from the transaction itself, so it must be filled in
                // before this is called.
                problem = _UpdateTransactionOnSubmissionResponse(transaction, transactionResult.TransactionId, status, transactionResult.ResponseType, transactionResult.ResponseCode, transactionResult.Message, transactionResult.AuthCode ?? "", true, transaction.SubmittedDate, null, transactionResult.SettlementDate);

                // On failure nothing is posted and the pending flag is left as it was.
                if (problem.Problem != ProcessProblem.None)
                {
                    _result.AddProblem(problem);
                    return _result;
                }

                // Posts only after the record shows Settled, matching the approval order in
                // SubmitTransaction.
                var postResult = PostTransaction(transaction);

                if (postResult.HasProblems)
                {
                    _result.CompositeProcessProblems(postResult);
                    return _result;
                }

                // Clears the pending flag for any invoice payment, not just Forte card invoices as
                // on a normal approval.
                if (transaction.TypeUAIM == "I")
                {
                    _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                }

                // No customer log entry is written on this path.
                return _result;

            }
            catch (Exception ex)
            {
                // Exceptions are logged here without the transaction id, and the result carries
                // only the problem code.
                _logger.Write(ex, "");
                // The exception is dropped from the result; only the problem code reaches the
                // caller.
                _result.AddProblem(new ProcessProblemItem(ProcessProblem.ExceptionThrownNonProcessEnding));
                return _result;
            }
            finally
            {
                // Releases only a lock taken in this call.
                if (lockTableParameters.LockAcquired() && !extLockDefined)
                    _dataService.ReleaseLock(lockTableParameters);
            }
        }

        /// <summary>
        /// Maps a processor response to a stored status and posting in the same way as
        /// SubmitTransaction, except that unknown responses are stored as Orphaned instead of
        /// Rejected and their exception is always emailed.
        /// </summary>
        private ProcessResult _HandleSubmissionResponse(ProcessorType processorType, AchTransaction transaction, string transactionId, string type, string code, string message, string authCode, DateTime? settlementDate, PaymentType paymentType, bool immediateSettlement, Exception submitException = null)
        {
            // Problems are returned in this local result, and the update helpers also add them to
            // _result, so a caller may see them in both places.
            var result = new ProcessResult();

            switch (processorType)
            {
                case ProcessorType.CAM:
                case ProcessorType.Forte:
                    // The letters are grouped the same way as in SubmitTransaction.
                    switch (type)
                    {
                        case "A":
                        case "B":
                            var settlement = TransactionStatus.Approved;
                            if (processorType == ProcessorType.Forte && paymentType == PaymentType.CreditCard)
                            {
                                if (immediateSettlement)
                                {
                                    settlement = TransactionStatus.Settled;
                                }
                            }
                            // The transaction id from the caller is stored as the reference on
                            // approval.
                            var problem = _UpdateTransactionOnSubmissionResponse(transaction, transactionId, settlement, type ?? "", code ?? "", message ?? "", authCode ?? "", true, null, null, settlementDate);
                            if (problem.Problem != ProcessProblem.None)
                            {
                                result.AddProblem(problem);
                                return result;
                            }

                            // Posting follows a successful record update, as in SubmitTransaction.
                            var postResult = PostTransaction(transaction);

                            if (postResult.HasProblems)
                            {
                                result.CompositeProcessProblems(postResult);
                                return result;
                            }

                            // As on a normal submission, approvals clear the pending flag only for
                            // Forte card invoices.
                            if (processorType == ProcessorType.Forte && paymentType == PaymentType.CreditCard && transaction.TypeUAIM == "I")
                            {
                                _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                            }

                            // type is overwritten so that it holds the normalized response letter
                            // after the switch.
                            type = "A";
                            break;

                        //if the request is "rejected" (Forte)
                        case "R":
                            // Unlike SubmitTransaction, a rejection here stores the transaction id
                            // the caller supplied rather than a request reference.
                            problem = _UpdateTransactionOnSubmissionResponse(transaction, transactionId, TransactionStatus.Rejected, type ?? "", code ?? "", message ?? "", authCode ?? "");
                            if (problem.Problem != ProcessProblem.None) result.AddProblem(problem);

                            if (transaction.TypeUAIM == "I")
                            {
                                _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                            }

                            type = "R";
                            break;

                        case "D":
                        case "E":
                        case "U":
                            // Declines and errors are stored as Rejected, keeping the raw letter
                            // as the response type.
                            problem = _UpdateTransactionOnSubmissionResponse(transaction, transactionId ?? "", TransactionStatus.Rejected, type ?? "", code ?? "", message ?? "", authCode ?? "");
                            if (problem.Problem != ProcessProblem.None) result.AddProblem(problem);
                            if (transaction.TypeUAIM == "I")
                            {
                                _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                            }

                            type = "U";
                            break;

                        default:
                            // A null type becomes empty, so the Orphaned update below stores "" as
                            // both response type and unknown response type.
                            type = type ?? "";

                            if (submitException != null)
                            {
                                // This branch returns without changing the record, so it keeps
                                // whatever status it had before.
                                string errorMessage = string.Format(Properties.Resources.ProcessProblemSubmitTransactionUnknownResponseType, type, type, transaction.AchId, transactionId ?? "NULL");

                                _logger.Write(submitException, errorMessage);
                                QualelixEftExceptions.TryEmailError(submitException, errorMessage, false);
                                result.AddProblem(new ProcessProblemItem(ProcessProblem.SubmitTransactionBadResponseType, errorMessage, submitException));
                                return result;
                            }

                            // Unknown responses without an exception are stored as Orphaned, which
                            // lets them be picked up again by an orphan run.
                            problem = _UpdateTransactionOnSubmissionResponse(transaction, transactionId ?? "", TransactionStatus.Orphaned, type ?? "", code ?? "", message ?? "", authCode ?? "", true, null, type);
                            if (problem.Problem != ProcessProblem.None)
                                result.AddProblem(problem);

                            if (transaction.TypeUAIM == "I")
                            {
                                _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                            }

                            break;
                    }
                    break;

                default:
                    // The message is formatted with the response string rather than the processor
                    // type.
                    result.AddProblem(ProcessProblem.GeneralUnknownProcessor, string.Format(Properties.Resources.ProcessProblemGeneralUnknownProcessor, type));
                    break;
            }

            // Callers read problems from this result; the posting problems are merged in on
            // approval only.
            return result;
        }

        /// <summary>
        /// Wraps _UpdateTransactionOnSubmissionResponse and always stores the response type as the
        /// unknown response type too.
        /// </summary>
        private ProcessProblemItem _UpdateTransactionOnSubmission(AchTransaction transaction, string transactionReference, TransactionStatus status, string type, string code, string message, string authCode)
        {
            // Null inputs become empty strings except the unknown response type. For example, a
            // null type gives a responseType of "" and an unknown type of null, so the object's
            // ResponseType ends up "".
            ProcessProblemItem problem = _UpdateTransactionOnSubmissionResponse(transaction, transactionReference ?? "", status, type ?? "", code ?? "", message ?? "", authCode ?? "", true, null, type);
            return problem;
        }

        public ProcessResult VoidTransaction(AchTransaction transaction)
        {
            // Fresh result for this call.
            _result = new ProcessResult();
            var type = ProcessorType.Undetermined;
            // Only the Approved branch replaces this with a processor result; the other branches
            // either return early or set IsSuccess false.
            TransactionResult transactionResult = new TransactionResult();

            try
            {

                // Ready payments have not reached the processor, so voiding them only detaches the
                // invoices and marks the record; Approved payments are voided at the processor and
                // the posting is reversed; any other status is refused.
                switch (transaction.TransStatus.ToTransactionStatus())
                {
                    // A ready payment was never sent, so no processor call or posting reversal is
                    // needed.
                    case TransactionStatus.Ready:

                        // Called only to fill type for the log entry; the processor it returns is
                        // discarded, and type may be Undetermined.
                        GetPaymentProcessor(transaction.CustomerNumber, out type);

                        // Each invoice attached to this payment is detached below.
                        var invoices = _dataService.GetAchInvoices(transaction.AchId);

                        var problem = new ProcessProblemItem();
                        // All invoices are tried even after a failure, and the void is recorded
                        // only when none of them failed.
                        foreach (var invoice in invoices)
                        {
                            // The invoice's pending flag is cleared before its link to the payment
                            // is deleted.
                            problem = _UpdateHasPendingEft(invoice.InvoiceNumber, false);
                            if (problem.Problem != ProcessProblem.None)
                                _result.AddProblem(problem);

                            problem = _dataService.DeleteAchInvoice(invoice.AchInvoiceId, transaction.AchId);
                            if (problem.Problem != ProcessProblem.None)
                                _result.AddProblem(problem);
                        }

                        // One failed invoice stops the void from being recorded, though earlier
                        // invoice changes stay in place.
                        if (!_result.HasProblems)
                        {
                            // The void is stamped with the current time and UserCode, and the log
                            // entry is written only if this update succeeds.
                            problem = _dataService.UpdateTransactionOnVoid(transaction.AchId, DateTime.Now, UserCode);
                            if (problem.Problem != ProcessProblem.None)
                                _result.AddProblem(problem);
                            else
                                _QualelixLogVoidTransaction(type, transaction, DateTime.Now, _result);
                        }

                        // Returns here so the processor success check below never runs for ready
                        // payments.
                        return _result;
                    // An approved payment is voided at the processor and its receivables posting
                    // reversed.
                    case TransactionStatus.Approved:

                        var processor = GetPaymentProcessor(transaction.CustomerNumber, out type);
                        // Without a resolved processor the void stops before anything is changed.
                        if (processor == null || type == ProcessorType.Undetermined)
                        {
                            var message = string.Format(Properties.Resources.ProcessProblemGeneralProcessorResolutionForCustomer, transaction.CustomerNumber ?? "NULL", transaction.AchId);
                            _result.AddProblem(ProcessProblem.GeneralProcessorResolution, message, true);
                            return _result;
                        }

                        switch (type)
                        {
                            case ProcessorType.CAM:
                                // Both processors void by the transaction reference and the
                                // authorization code.
                                transactionResult = processor.VoidTransaction(transaction.TransactionReference, transaction.AuthorizationCode);
                                break;
                            case ProcessorType.Forte:
                                transactionResult = processor.VoidTransaction(transaction.TransactionReference, transaction.AuthorizationCode);
                                break;

                            // Both throws are caught below and reported as
                            // ExceptionThrownNonProcessEnding, with no record change.
                            case ProcessorType.Multiple:
                                throw new QualelixEftException(string.Format(Properties.Resources.ExceptionMessageMultipleProcessors, "VoidTransaction"));

                            default:
                                throw new QualelixEftException(string.Format(Properties.Resources.ExceptionMessageUnknownProcessor, "VoidTransaction"));
                        }

                        break;

                    default:
                        // For example, a Settled or Rejected payment is refused here with its
                        // current status in the message.
                        var logMessage = string.Format(Properties.Resources.LogMessageVoidTransactionFailedStatus, transaction.AchId, transaction.TransStatus);
                        _result.AddProblem(ProcessProblem.VoidTransactionFailedStatus, logMessage);
                        // Sending this case to the failure branch adds a second problem,
                        // VoidTransactionFailed, after the status problem.
                        transactionResult.IsSuccess = false;
                        break;
                }

                // Reversal of the receivables posting happens only after the processor reports the
                // void as successful.
                if (transactionResult.IsSuccess)
                {
                    // The reversal is posted as "Administrator" with today's date, not as the
                    // current user.
                    var postPayments = new PostPayments("Administrator", _connectionString, transaction.BranchCode,
                        transaction.MerchantId,
                        transaction.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH,
                        true,
                        DateTime.Today.Date, "Posting EFT Payment");

                    // Reverses by AchId the posting made when the payment was approved.
                    var result = postPayments.ReversePosting(transaction.AchId);

                    if (result.HasProblems)
                    {
                        // If the reversal fails, the record is not marked void and the pending
                        // flag and log entry are skipped, though the processor void has already
                        // happened.
                        _result.ComposeProblems(result.Problems, true);
                    }
                    else
                    {
                        // The pending flag is cleared and the log entry written even if this
                        // update reports a problem.
                        var problem = _dataService.UpdateTransactionOnVoid(transaction.AchId, DateTime.Now, UserCode);
                        if (problem.Problem != ProcessProblem.None) _result.AddProblem(problem);
                        _dataService.UpdateHasPendingEftByAchId(transaction.AchId, false);
                        _QualelixLogVoidTransaction(type, transaction, DateTime.Now, _result);
                    }

                    // Logged whether or not the reversal and record update succeeded.
                    _logger.Write(string.Format(Properties.Resources.LogMessageVoidTransaction, transaction.AchId, UserCode));
                }
                else
                {
                    // Reached when the processor reports the void as unsuccessful, and also for
                    // the refused statuses above.
                    _result.AddProblem(ProcessProblem.VoidTransactionFailed, "Void Failed");
                    _logger.Write(string.Format(Properties.Resources.LogMessageVoidTransactionFailed, transaction.AchId, UserCode));
                }
            }
            catch (Exception ex)
            {
                // The message names only the AchId; the exception itself is kept in the problem.
                string message = string.Format(Properties.Resources.LogMessageVoidTransactionException, transaction.AchId);
                _result.AddProblem(ProcessProblem.ExceptionThrownNonProcessEnding, message, exception: ex);
            }

            return _result;
        }

        /// <summary>
        /// Returns true only for unapplied cash or advance deposit payments that have left Ready
        /// and have some of their amount already used.
        /// </summary>
        public bool CheckForUsedFundsUnappliedCashOrAdvanceDeposit(AchTransaction transaction)
        {
            // Invoice and miscellaneous payments are never checked for used funds.
            if (transaction.TypeUAIM != "U" && transaction.TypeUAIM != "A") // Unapplied Cash or Advance Deposit Only
                return false;
            // A ready payment has not been sent, so its funds cannot yet be used; the comparison
            // ignores case, so "READY" and "Ready" both match.
            if (transaction.TransStatus.Equals("ready", StringComparison.CurrentCultureIgnoreCase))
                return false;
            var invoiceAmountForUsedFunds = _dataService.GetUsedAmountOfUnappliedCashOrAdvanceDeposit(transaction.AchId, transaction.TypeUAIM);
            // Any positive used amount, even a cent, counts as used funds.
            return invoiceAmountForUsedFunds > 0;
        }

        /// <summary>
        /// Posts an orphaned payment without changing its stored status; the result carries the
        /// posting's problems.
        /// </summary>
        public ProcessResult SettleOrphanedTransaction(AchTransaction transaction)
        {
            // Fresh result for this call.
            _result = new ProcessResult();
            // The record's stored status is not read, so posting goes ahead whatever status the
            // record shows.
            var postResult = PostTransaction(transaction);

            if (postResult.HasProblems)
            {
                _result.CompositeProcessProblems(postResult);
                return _result;
            }

            // No record update, pending flag change or log entry follows a successful posting.
            return _result;
        }

        /// <summary>
        /// Writes the customer log entry for a void; result is accepted but nothing is added to it
        /// here.
        /// </summary>
        private void _QualelixLogVoidTransaction(ProcessorType type, AchTransaction transaction, DateTime voidDate, ProcessResult result)
        {
            string typeUaiM;
            switch (transaction.TypeUAIM)
            {
                case "U": typeUaiM = "Unapplied Cash";
                    break;
                case "A": typeUaiM = "Advance Deposit";
                    break;
                case "I": typeUaiM = "Invoice";
                    break;
                case "M": typeUaiM = "Miscellaneous";
                    break;
                default: typeUaiM = "";
                    break;
            }

            // Built as in SubmitTransaction, from the reference now on the transaction.
            string transRef = transaction.TransactionReference.IsNullOrEmpty() ? "" : "(REF: " + transaction.TransactionReference + ")";
            // Unlike the submission entry, the card type and last four digits come straight from
            // the transaction, and the void time is included.
            var userComment = string.Format(Properties.Resources.LogVoidedTransactionUserComment,
                voidDate, typeUaiM, transaction.CardType ?? "", transaction.LastFourDigits ?? "", transaction.InvoiceAmount.ToString("C", CultureInfo.CurrentCulture), transRef);
            var systemComment = string.Format(Properties.Resources.LogVoidedTransactionSystemComment, type,
                transaction.AchId, UserCode);
            // Written as a customer-record Add under UserCode, like every entry from this
            // controller.
            _AddQualelixLog(transaction.AchId, UserCode, transaction.CustomerNumber, userComment, type.ToString(), systemComment);

        }

        /// <summary>
        /// Returns null with Undetermined when no processor can be built for the customer's
        /// merchant or its settings do not validate.
        /// </summary>
        internal PaymentProcessor GetPaymentProcessor(string customerNumber, out ProcessorType processorType)
        {
            // A new handler is built for each lookup, so merchant settings are read fresh every
            // time.
            var handler = new MerchantHandler(_connectionString);
            var info = handler.FetchMerchantInfoForCustomer(customerNumber);
            // The processor is built from the merchant info found for the customer; null means no
            // processor could be built from it.
            var processor = MerchantHandler.CreateProcessor(info);

            // Settings are validated before use, so a processor with incomplete settings is
            // treated like a missing one.
            if (processor == null || !processor.ValidateProcessorInfo())
            {
                processorType = ProcessorType.Undetermined;
                return null;
            }

            // The type comes from the merchant info, not from the processor object.
            processorType = info.GetProcessorType();
            return processor;
        }

        /// <summary>
        /// Uses a local result and does not touch _result; callers merge its problems themselves.
        /// </summary>
        public ProcessResult PostTransaction(AchTransaction transaction)
        {
            var result = new ProcessResult();
            var message = "";

            try
            {
                // The branch is looked up by customer number rather than taken from
                // transaction.BranchCode.
                var branchCode = _dataService.GetBranchCode(transaction.CustomerNumber);
                // GetBranchCode returns "N/A" when the customer is not found, and posting stops
                // with a problem instead of posting to an unknown branch.
                if (branchCode == "N/A") //customer number returns nothing, so bail
                {
                    message = string.Format(Properties.Resources.ProcessProblemSubmitTransactionBranchUnknown, transaction.CustomerNumber, transaction.AchId);
                    result.AddProblem(ProcessProblem.SubmitTransactionGetBranchCode, message, true);
                    return result;
                }

                // Card payments post to the credit card group and bank payments to the ACH group.
                var transactionGroup = transaction.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH;

                // Posting uses today's date, so a payment posted after midnight is dated on the
                // next day.
                var postPayments = new PostPayments(UserCode, _connectionString, branchCode, transaction.MerchantId, transactionGroup, true, DateTime.Today.Date, "Posting EFT Payment");
                // The posting result replaces the local result, so its problems are what the
                // caller sees.
                result = postPayments.DoPosting(transaction);
            }
            catch (Exception exception)
            {
                // A thrown exception is logged and returned as a PostPaymentsException problem
                // rather than rethrown.
                message = string.Format(Properties.Resources.ProcessProblemPostTransactionException, transaction.AchId, transaction.MerchantId);
                _logger.Write(exception, message);
                result.AddProblem(ProcessProblem.PostPaymentsException, message, true, exception);
            }

            return result;
        }

        /// <summary>
        /// Adds any problem to _result and also returns it, so callers can stop on it.
        /// </summary>
        private ProcessProblemItem _UpdateTransactionPreSubmission(int achId, DateTime holdDate)
        {
            var problem = _dataService.UpdateTransactionPreSubmission(achId, holdDate);
            if (problem.Problem != ProcessProblem.None) _result.AddProblem(problem);
            return problem;
        }

        /// <summary>
        /// The in-memory transaction is updated first, so later steps such as posting and the log
        /// entries see the new status and reference even if the database update then fails.
        /// </summary>
        private ProcessProblemItem _UpdateTransactionOnSubmissionResponse(AchTransaction transaction, string transactionReference,
            TransactionStatus status, string responseType, string responseCode = "", string message = "",
            string authorizationCode = "", bool submitted = true, DateTime? submittedDate = default(DateTime?), string unknownResponseType = null, DateTime? settledDate = default(DateTime?))
        {
            // TraceNumber and TransactionReference both receive the same value.
            transaction.TraceNumber = transactionReference;
            transaction.TransactionReference = transactionReference;
            // Statuses are stored in upper case, for example Approved becomes "APPROVED".
            transaction.TransStatus = status.ToString().ToUpper();
            // When an unknown response type is given it replaces the response type on the object,
            // while the database call still receives both values.
            transaction.ResponseType = unknownResponseType ?? responseType;
            transaction.ResponseCode = responseCode;
            transaction.TransMessage = message;
            // A null authorization code becomes empty on the object, but the database call still
            // receives the raw value.
            transaction.AuthorizationCode = authorizationCode ?? "";
            // The object is marked "Y" even when submitted is false; only the database call
            // receives the flag.
            transaction.Submitted = "Y";
            // Most callers pass no date, so the object's submitted date is cleared to null on
            // those paths.
            transaction.SubmittedDate = submittedDate;
            // The settled date is cleared unless one is passed, as on approvals and in
            // FundTransaction.
            transaction.SettledDate = settledDate;

            // Every value written to the object is also passed to the database, keyed by AchId.
            var problem = _dataService.UpdateTransactionOnSubmissionResponse(transaction.AchId, transactionReference, status, responseType, responseCode, message, authorizationCode, submitted, submittedDate, unknownResponseType, 1, settledDate);

            // Problems are added to the shared _result here and returned, so a caller that adds
            // them again lists them twice.
            if (problem.Problem != ProcessProblem.None) _result.AddProblem(problem);

            return problem;
        }

        /// <summary>
        /// Sets one invoice's pending flag by invoice number, recording any problem in _result.
        /// </summary>
        private ProcessProblemItem _UpdateHasPendingEft(int invoiceNumber, bool hasPending = false)
        {
            var problem = _dataService.UpdateHasPendingEft(invoiceNumber, hasPending);
            if (problem.Problem != ProcessProblem.None) _result.AddProblem(problem);
            return problem;
        }

        /// <summary>
        /// Returns null for any processor other than CAM and Forte, which SubmitTransaction reports
        /// as a resolution problem.
        /// </summary>
        private IProcessorTransaction _GetProcessorTransaction(ProcessorType type, AchTransaction transaction, IPaymentInfo info)
        {
            // Both processors get a "sale" for the full invoice amount, with the name on the card
            // used as both first and last name.
            switch (type)
            {
                case ProcessorType.CAM:
                    // CAM requests carry the AchId as ReferenceId, which the recheck in
                    // SubmitTransaction uses to find them again.
                    return new ProcessorTransaction()
                    {
                        Action = "sale",
                        AuthorizationAmount = transaction.InvoiceAmount,
                        PaymentInfo = info,
                        BillingAddrInfo = new BillingAddress()
                        {
                            FirstName = transaction.NameOnCreditCard,
                            LastName = transaction.NameOnCreditCard
                        },
                        ReferenceId = Convert.ToString(transaction.AchId)
                    };
                case ProcessorType.Forte:
                    // Forte requests get a new random reference on every call, so a retry of the
                    // same payment sends a different reference.
                    return new ProcessorTransaction()
                    {
                        Action = "sale",
                        PaymentInfo = info,
                        AuthorizationAmount = transaction.InvoiceAmount,
                        BillingAddrInfo = new BillingAddress()
                        {
                            FirstName = transaction.NameOnCreditCard,
                            LastName = transaction.NameOnCreditCard
                        },
                        TransactionDate = DateTime.Now,
                        AuditUser = "QualelixPaymentProcessing",
                        TransactionReference = Guid.NewGuid().ToString("D")
                    };
            }

            // Reached for Multiple, Undetermined and any other type.
            return null;
        }

        /// <summary>
        /// Forte is given the stored token (with the card's name, expiry and type for a card), while
        /// CAM also gets the account or card number; the result is null for other processors.
        /// </summary>
        private IPaymentInfo _GetPaymentInfo(ProcessorType type, PaymentType paymentType, AchTransaction transaction)
        {
            // CAM is given the account or card number directly, while Forte works from the stored
            // token alone.
            switch (type)
            {
                case ProcessorType.CAM:
                    switch (paymentType)
                    {
                        // The bank account number is passed as the encrypted number, alongside the
                        // token.
                        case PaymentType.Bank:
                            return new BankPaymentInfo
                            {
                                SavingsOrChecking = transaction.CheckingOrSavings,
                                AccountName = transaction.BankAccountName,
                                RoutingNumber = transaction.BankRoutingNumber,
                                EncryptedNumber = transaction.AccountNumber,
                                Token = transaction.AchToken
                            };
                        // Card number, type, expiry and last four digits are all passed for CAM.
                        case PaymentType.CreditCard:
                            return new CreditCardInfo
                            {
                                AccountName = transaction.NameOnCreditCard,
                                ExpirationMonth = transaction.CreditCardExpirationMonth,
                                ExpirationYear = transaction.CreditCardExpirationYear,
                                EncryptedNumber = transaction.CardNumber,
                                CardType = transaction.CardType,
                                LastFourDigits = transaction.LastFourDigits,
                                Token = transaction.AchToken
                            };
                    }
                    // Reached only for a payment type other than Bank or CreditCard, and then null
                    // is returned.
                    break;
                case ProcessorType.Forte:
                    switch (paymentType)
                    {
                        case PaymentType.Bank:
                            // Forte bank payments need nothing but the token.
                            return new BankPaymentInfo()
                            {
                                Token = transaction.AchToken
                            };
                        case PaymentType.CreditCard:
                            // Forte card info carries no card number and no last four digits.
                            return new CreditCardInfo()
                            {
                                AccountName = transaction.NameOnCreditCard,
                                ExpirationMonth = transaction.CreditCardExpirationMonth,
                                ExpirationYear = transaction.CreditCardExpirationYear,
                                CardType = transaction.CardType,
                                Token = transaction.AchToken
                            };
                    }
                    // Same fall-through as for CAM: an unhandled payment type gives null.
                    break;
            }

            return null;
        }

        /// <summary>
        /// Every entry is written against the customer record as an Add; achId and processorType
        /// are accepted but not written.
        /// </summary>
        private void _AddQualelixLog(int achId, string userCode, string customerNumber, string userComment, string processorType, string systemComment = "")
        {
            // Each entry is logged as an Add on table "AR_Customer" keyed by the "Customer_Number"
            // column, so it shows in that customer's history and not against the payment.
            EditLog.Add(_connectionString,
                userCode,
                "AR_Customer",
                EditType.Add,
                "Customer_Number",
                customerNumber,
                userComment,
                systemComment);
        }
    }
}
