/*
 * Reconciles local ACH and card transaction records against the settlement results a payment
 * processor reports, for one merchant per call. SettleTransactions checks the merchant credentials
 * and builds a processor. For IntegraPay it then pulls pending status changes from the REST API;
 * for other processors it asks for settled transactions inside the time window of the next
 * reconciliation data record. Each result is matched to a local record by its trimmed reference,
 * and a nested switch on processor type and local status chooses whether to update the settlement
 * response, reverse a posting, or add and post a new record. Problems collect in one
 * ProcessResult, and CreateSettlementSummaryRecord saves a summary of the window whether the loop
 * finishes or an outer exception ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneRex;
using MelneRex.Data;
using MelneRex.DalroNia;
using PaymentProcessing.Controllers;
using PaymentProcessing.DataServices;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Logging;
using PaymentProcessing.Utility;

namespace PaymentProcessing.AutoProcesses
{
    public class TransactionSettlementProcessor
    {
        /// <summary>
        /// Set to true once the connection factory is built, and passed to every PostPayments
        /// created during reversals; it stays false if that construction throws.
        /// </summary>
        private readonly bool _splitAmexPayments;
        /// <summary>
        /// Supplies the connection string and company name used by the handlers, controllers,
        /// postings and summary messages below.
        /// </summary>
        private readonly IQualelixConnectionFactory _db;
        /// <summary>
        /// Created lazily by whichever of SettleTransactions or CreateSettlementSummaryRecord runs
        /// first, then reused by both.
        /// </summary>
        private AutoProcessesDataService _service;
        /// <summary>
        /// Assigned only on the IntegraPay path of SettleTransactions; every acknowledgement made
        /// later in the same call goes through this instance.
        /// </summary>
        private IntegraPayRestApi _integraPayRestApi;
        private readonly DebugLogger _logger = new DebugLogger();

        /// <summary>
        /// Builds a new connection factory from its parts; any exception is written to the debug
        /// log and not rethrown, so the object is still constructed.
        /// </summary>
        public TransactionSettlementProcessor(int companyId, string companyName, string serverName, string databaseName, string documentServerName)
        {
            try
            {
                _db = new QualelixConnectionFactory(companyId, companyName, serverName, databaseName, documentServerName, string.Empty);
                _splitAmexPayments = true;
            }
            catch (Exception e)
            {
                _logger.Write(e);
            }               
        }

        /// <summary>
        /// Copies the company, server, database and document server values out of the given factory
        /// and builds a fresh factory from them through the other constructor.
        /// </summary>
        public TransactionSettlementProcessor(IQualelixConnectionFactory db) : this(db.CompanyId, db.CompanyName, db.ConnectionStringServer, db.ConnectionStringDatabase, db.DocumentServerName)
        {
        }

        /// <summary>
        /// Runs one reconciliation pass for the merchant and returns the problems it met. A
        /// credential failure returns before any summary record is saved, while both the normal
        /// path and an outer exception save one.
        /// </summary>
        public ProcessResult SettleTransactions(Models.Processors.MerchantInfo info)
        {
            var result = new ProcessResult();
            PaymentProcessor processor = null;
            
            var processorType = info.GetProcessorType();
            // Holds the AchId of the record being handled, so exception messages can name it;
            // stays 0 until the first result is matched to a local record.
            var transId = 0;
            var timeStart = DateTime.Now;

            if (_service == null) _service = new AutoProcessesDataService(_db);

            // The reconciliation window is read before the try block, so an exception here leaves
            // the method instead of becoming a process problem.
            var data = _service.GetNextReconciliationData(processorType);

            try
            {
                if (!info.ValidateCredentials(processorType))
                {
                    var msg1 = string.Format(Properties.Resources.ProcessProblemGeneralMissingOrIncompleteMerchantInfo, processorType, "SettleTransactions");
                    _logger.Write(msg1);
                    result.AddProblem(ProcessProblem.GeneralMissingOrIncompleteMerchantInfo, msg1);

                    return result;
                }

                processor = Data.Processors.MerchantHandler.CreateProcessor(info);
                IList<TransactionResult> settledTrans;

                // IntegraPay reports changes by status rather than by time window, so the data
                // window is not used here; changes are acknowledged back through the API in the
                // branches below.
                if (processorType == ProcessorType.IntegraPay)
                {
                    _integraPayRestApi = new IntegraPayRestApi(processor);
                    var transactionStatusChanges = _integraPayRestApi.GetTransactionStatusChanges();
                    settledTrans = transactionStatusChanges.ToTransactionResults();
                }
                else
                {
                    
                    // For every other processor the window comes from the reconciliation data read
                    // above.
                    settledTrans = processor.GetSettledTransactions(data.TransactionStartTime, data.TransactionEndTime);
                }

                var achHandler = new Data.Processors.ACHTransactionHandler(_db);

                // Each result has its own try, so one failure adds a non-ending problem and the
                // loop moves on to the next result.
                foreach (var result1 in settledTrans)
                {
                    try
                    {
                        _logger.Write(string.Format(Properties.Resources.LogMessageSettlementRecord, processorType, result1));

                        // An empty trimmed reference skips the lookup and is handled the same as a
                        // reference with no local record.
                        var reference = result1.TransactionId.TrimProcessorTransactionReference(processorType);
                        var achTrans = !reference.IsNullOrEmpty() ? achHandler.GetTransaction(reference) : null;
                        // With no local record the change is acknowledged for IntegraPay, logged,
                        // and skipped without adding a problem.
                        if (achTrans == null)
                        {
                            if (processorType == ProcessorType.IntegraPay)
                            {
                                _integraPayRestApi.AcknowledgeTransactionStatusChange(result1.ReferenceId,result1.ResponseCode,"Contoso Auto Process" );
                            }

                            _logger.Write(string.Format(Properties.Resources.ProcessProblemGeneralQualelixAchRecord, reference));
                            continue; // no need to throw a problem for a missing record
                        }

                        transId = achTrans.AchId;

                        // Only TransNational and IntegraPay have cases; for any other processor
                        // type a matched record is logged and left unchanged.
                        switch (processorType) // ReSharper disable once RedundantEmptySwitchSection
                        {
                            case ProcessorType.TransNational:

                                // The action taken depends on both the stored local status and
                                // what the processor result reports.
                                switch (achTrans.TransStatus.ToTransactionStatus())
                                {

                                    #region --  Orphaned  --

                                    // The reference is copied into TransactionReference and
                                    // TraceNumber, and when the result is settled the response is
                                    // set to type A and code A01; these changes are made on the
                                    // in-memory record.
                                    case TransactionStatus.Orphaned:

                                        // Update reference
                                        achTrans.TransactionReference = reference;
                                        achTrans.TraceNumber = reference;

                                        var c = new TransactionController(_db.ConnectionString, "Administrator", 2000);
                                        // Inside this case the processor type is always
                                        // TransNational, so the search uses the local AchId as a
                                        // string.
                                        var referenceId = processorType == ProcessorType.TransNational ? transId.ToString() : reference;
                                        var gotTrans = processor.SearchTransactionsById(referenceId);

                                        if (result1.IsSettled(processorType))
                                        {
                                            achTrans.ResponseType = "A";
                                            achTrans.ResponseCode = "A01";
                                        }

                                        break;

                                    #endregion

                                    #region --  None  --

                                    case TransactionStatus.None:
                                        break;

                                    #endregion

                                    #region --  Ready  --

                                    case TransactionStatus.Ready:
                                        break;

                                    #endregion

                                    #region --  Rejected  --

                                    // A rejection of an already rejected record only writes a log
                                    // line; the stored record is not changed.
                                    case TransactionStatus.Rejected:
                                        if (result1.IsRejected(ProcessorType.TransNational))
                                        {
                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Rejected, result1.ResponseType, result1.ResponseCode, TransactionStatus.Rejected);
                                        }

                                        break;

                                    #endregion

                                    #region --  Approved  --

                                    // The settled and rejected checks are two separate ifs, not
                                    // else-if. Settled stores SETTLED with the result date, the
                                    // message (an empty string when null) and the response code;
                                    // rejected reverses the posting first and then stores
                                    // REJECTED.
                                    case TransactionStatus.Approved:
                                        
                                        if (result1.IsSettled(ProcessorType.TransNational))
                                        {
                                            achHandler.UpdateSettlementResponse(processorType, 
                                                                                reference,
                                                                                TransactionStatus.Settled.ToString().ToUpper(),
                                                                                result1.ResultDate.ToDateTime(),
                                                                                result1.Message ?? "",
                                                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Approved, result1.ResponseType, result1.ResponseCode, TransactionStatus.Settled);
                                        }
                                        if (result1.IsRejected(ProcessorType.TransNational))
                                        {
                                            // The posting group is CreditCards for card records
                                            // and ACH otherwise, with today as the posting date.
                                            var postPayments = new Data.PostPayments("Administrator", _db.ConnectionString, achTrans.BranchCode, achTrans.MerchantId, achTrans.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH, _splitAmexPayments, DateTime.Today, "Posting EFT Payment");
                                            var reverseResult = postPayments.ReversePosting(achTrans.AchId);
                                            achHandler.UpdateSettlementResponse(processorType,
                                                                                reference,
                                                                                TransactionStatus.Rejected.ToString().ToUpper(),
                                                                                result1.ResultDate.ToDateTime(),
                                                                                result1.Message ?? "",
                                                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Approved, result1.ResponseType, result1.ResponseCode, TransactionStatus.Rejected);
                                            // A failed reversal does not undo the REJECTED status
                                            // written above; its problems are only merged into the
                                            // result.
                                            if (!reverseResult.Completed)
                                            {
                                                result.ComposeProblems(reverseResult.Problems);
                                            }

                                        }

                                        break;

                                    #endregion

                                    #region --  Settled  --

                                    // A record already settled here is skipped with continue when
                                    // the processor also reports it as settled or as a settled
                                    // refund. Otherwise the processor's own record is fetched by
                                    // AchId and checked for a chargeback.
                                    case TransactionStatus.Settled:
                                        
                                        // OK, we don't need to do anything since it seems to already be settled in our system
                                        if (result1.IsSettled(ProcessorType.TransNational) || result1.IsSettledRefund(ProcessorType.TransNational))
                                        {
                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Settled, result1.ResponseType, result1.ResponseCode, TransactionStatus.Settled);
                                            continue;
                                        }

                                        var st = processor.GetSettledTransaction(transId.ToString());

                                        if (st.IsChargeback(ProcessorType.TransNational))
                                        {

                                            var postPayments = new Data.PostPayments("Administrator", _db.ConnectionString, achTrans.BranchCode, achTrans.MerchantId, achTrans.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH, _splitAmexPayments, DateTime.Today, "Posting EFT Payment");
                                            var reverseResult = postPayments.ReversePosting(achTrans.AchId);
                                            // A chargeback reverses the posting and stores the
                                            // status as the upper-cased enum name, so
                                            // PreviouslyFunded is written as PREVIOUSLYFUNDED.
                                            achHandler.UpdateSettlementResponse(processorType,
                                                                                reference,
                                                                                TransactionStatus.PreviouslyFunded.ToString().ToUpper(),
                                                                                result1.ResultDate.ToDateTime(),
                                                                                result1.Message ?? "",
                                                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Settled, result1.ResponseType, result1.ResponseCode, TransactionStatus.PreviouslyFunded);
                                            if (!reverseResult.Completed)
                                            {
                                                result.ComposeProblems(reverseResult.Problems);
                                            }
                                        }
                                        break;

                                    #endregion

                                    #region --  Refunded  --

                                    // A refunded record becomes SETTLED only when the processor
                                    // reports a settled refund; any other result leaves it
                                    // unchanged.
                                    case TransactionStatus.Refunded:

                                        if (result1.IsSettledRefund(ProcessorType.TransNational))
                                        {
                                            achHandler.UpdateSettlementResponse(processorType, 
                                                                                reference,
                                                                                TransactionStatus.Settled.ToString().ToUpper(), 
                                                                                result1.ResultDate.ToDateTime(),
                                                                                result1.Message ?? "",
                                                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Refunded, result1.ResponseType, result1.ResponseCode, TransactionStatus.Settled);
                                        }
                                        break;

                                    #endregion

                                    #region --  Previously Funded  --

                                    // A late settlement of a previously funded record first saves
                                    // a late-settlement message on the existing row. The same
                                    // object is then rewritten as a settled unapplied-cash row
                                    // (type U, invoice and account "0", response A/A01, active),
                                    // added as a new transaction and posted.
                                    case TransactionStatus.PreviouslyFunded:

                                        if (result1.IsSettled(ProcessorType.TransNational))
                                        {
                                            var now = DateTime.Now;
                                            achTrans.TransMessage = string.Format(Properties.Resources.SettlementProcessLateSettlementMessage, now);
                                            achHandler.UpdateTransaction(achTrans);

                                            // add unapplied cash record
                                            achTrans.TypeUAIM = "U";
                                            // This message reads SettledDate, or the current time
                                            // when it is null, before SettledDate is overwritten
                                            // two lines below, so the order of these assignments
                                            // matters.
                                            achTrans.TransMessage = string.Format(Properties.Resources.SettlementProcessLateSettlementUnappliedCashMessage, (achTrans.SettledDate ?? now).ToShortDateString());
                                            achTrans.TransStatus = TransactionStatus.Settled.ToString().ToUpper();
                                            achTrans.SettledDate = DateTime.Now;
                                            achTrans.InvoiceNumber = "0";
                                            achTrans.AccountCode = "0";
                                            achTrans.ResponseType = "A";
                                            achTrans.ResponseCode = "A01";
                                            achTrans.Inactive = "N";

                                            // add new ach row to reflect payment
                                            c = new TransactionController(_db.ConnectionString, "Administrator", 2000);
                                            

                                            // AddTransaction is given the rewritten achTrans, and
                                            // PostTransaction below posts that same object.
                                            var newAch = achHandler.AddTransaction(achTrans);

                                            // post transaction
                                            var postResult = c.PostTransaction(achTrans);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.PreviouslyFunded, result1.ResponseType, result1.ResponseCode, TransactionStatus.Settled);
                                            // Only posting problems are merged; the
                                            // late-settlement message and the new row are already
                                            // stored at this point.
                                            if (postResult.HasProblems) result.ComposeProblems(postResult.Problems);
                                        }

                                        break;

                                    #endregion

                                    #region -- Default --

                                    default:
                                        break;

                                    #endregion
                                }

                                break;
                            // A response code of C, compared case-insensitively under the current
                            // culture, is acknowledged and skipped without reading the local
                            // status.
                            case ProcessorType.IntegraPay:

                                if (result1.ResponseCode.Equals("C", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    _integraPayRestApi.AcknowledgeTransactionStatusChange(result1.ReferenceId, result1.ResponseCode, "Contoso Auto Process");
                                    continue;
                                }

                                switch (achTrans.TransStatus.ToTransactionStatus())
                                {

                                    #region --  Approved  --

                                    // The same settle and reject rules as TransNational apply, but
                                    // the change is acknowledged after both checks even when
                                    // neither one matched.
                                    case TransactionStatus.Approved:                                        

                                        if (result1.IsSettled(ProcessorType.IntegraPay))
                                        {
                                            achHandler.UpdateSettlementResponse(processorType,
                                                                                reference,
                                                                                TransactionStatus.Settled.ToString().ToUpper(),
                                                                                result1.ResultDate.ToDateTime(),
                                                                                result1.Message ?? "",
                                                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Approved, result1.ResponseType, result1.ResponseCode, TransactionStatus.Settled);
                                        }
                                        if (result1.IsRejected(ProcessorType.IntegraPay))
                                        {
                                            var postPayments = new Data.PostPayments("Administrator", _db.ConnectionString, achTrans.BranchCode, achTrans.MerchantId, achTrans.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH, _splitAmexPayments, DateTime.Today, "Posting EFT Payment");
                                            var reverseResult = postPayments.ReversePosting(achTrans.AchId);
                                            achHandler.UpdateSettlementResponse(processorType,
                                                                                reference,
                                                                                TransactionStatus.Rejected.ToString().ToUpper(),
                                                                                result1.ResultDate.ToDateTime(),
                                                                                result1.Message ?? "",
                                                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Approved, result1.ResponseType, result1.ResponseCode, TransactionStatus.Rejected);
                                            if (!reverseResult.Completed)
                                            {
                                                result.ComposeProblems(reverseResult.Problems);
                                            }

                                        }
                                        _integraPayRestApi.AcknowledgeTransactionStatusChange(result1.ReferenceId,result1.ResponseCode,"Contoso Auto Process");

                                        break;

                                    #endregion

                                    // A late rejection, whether settled or not, reverses the
                                    // posting and stores PREVIOUSLYFUNDED. It is acknowledged only
                                    // when the reversal completed, so a failed reversal leaves the
                                    // change unacknowledged.
                                    case TransactionStatus.Settled:

                                        if (result1.IsLateRejection(ProcessorType.IntegraPay) || result1.IsLateRejectionSettled(ProcessorType.IntegraPay))
                                        {
                                            var postPayments = new Data.PostPayments("Administrator", _db.ConnectionString, achTrans.BranchCode, achTrans.MerchantId, achTrans.IsCreditCard ? TransactionGroup.CreditCards : TransactionGroup.ACH, _splitAmexPayments, DateTime.Today, "Posting EFT Payment");
                                            var reverseResult = postPayments.ReversePosting(achTrans.AchId);
                                            achHandler.UpdateSettlementResponse(processorType,
                                                                                reference,
                                                                                TransactionStatus.PreviouslyFunded.ToString().ToUpper(),
                                                                                result1.ResultDate.ToDateTime(),
                                                                                result1.Message ?? "",
                                                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Settled, result1.ResponseType, result1.ResponseCode, TransactionStatus.PreviouslyFunded);
                                            if (!reverseResult.Completed)
                                            {
                                                result.ComposeProblems(reverseResult.Problems);
                                            }
                                            else
                                            {
                                                _integraPayRestApi.AcknowledgeTransactionStatusChange(result1.ReferenceId,result1.ResponseCode,"Contoso Auto Process");
                                            }


                                        }

                                        // Checked separately from the late-rejection test above; a
                                        // settled result is only logged and acknowledged, with no
                                        // database change.
                                        if (result1.IsSettled(ProcessorType.IntegraPay))
                                        {
                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Settled, result1.ResponseType, result1.ResponseCode, TransactionStatus.Settled);
                                            _integraPayRestApi.AcknowledgeTransactionStatusChange(result1.ReferenceId, result1.ResponseCode, "Contoso Auto Process");
                                        }
                                        break;

                                    // Acknowledged only when the processor reports a settled
                                    // refund; other results for a refunded record are neither
                                    // updated nor acknowledged.
                                    case TransactionStatus.Refunded:
                                        if (result1.IsSettledRefund(ProcessorType.IntegraPay))
                                        {
                                            achHandler.UpdateSettlementResponse(processorType,
                                                reference,
                                                TransactionStatus.Settled.ToString().ToUpper(),
                                                result1.ResultDate.ToDateTime(),
                                                result1.Message ?? "",
                                                result1.ResponseCode);

                                            _WriteLogLine(achTrans.AchId, TransactionStatus.Refunded, result1.ResponseType, result1.ResponseCode, TransactionStatus.Settled);
                                            _integraPayRestApi.AcknowledgeTransactionStatusChange(result1.ReferenceId, result1.ResponseCode, "Contoso Auto Process");
                                        }
                                        break;


                                    #region --  Previously Funded  --

                                    // Only a settled late rejection is handled, by logging and
                                    // acknowledging; the stored record is not changed.
                                    case TransactionStatus.PreviouslyFunded:
                                        if (result1.IsLateRejectionSettled(ProcessorType.IntegraPay))
                                        {
                                            _WriteLogLine(achTrans.AchId, TransactionStatus.PreviouslyFunded, result1.ResponseType, result1.ResponseCode, TransactionStatus.PreviouslyFunded);
                                            _integraPayRestApi.AcknowledgeTransactionStatusChange(result1.ReferenceId, result1.ResponseCode, "Contoso Auto Process");
                                        }

                                        break;

                                    #endregion

                                }
                                // For IntegraPay, local statuses with no case here leave the
                                // change neither updated nor acknowledged.
                                break;
                        }


                    }
                    catch (Exception e1)
                    {
                        // The log line names the processor type, while the problem below names the
                        // processor instance, or "None" when none was created.
                        _logger.Write(string.Format(Properties.Resources.ProcessProblemSettleTransactionsException, processorType, transId));
                        result.AddProblem(ProcessProblem.ExceptionThrownNonProcessEnding, string.Format(Properties.Resources.ProcessProblemSettleTransactionsException, processor == null ? "None" : processor.ProcessorName, transId), exception: e1);
                    }
                }
            }
            catch (Exception e)
            {
                // The problem is flagged as process-ending, and the summary saved next reports the
                // run as terminated.
                result.AddProblem(ProcessProblem.ExceptionThrownProcessEnding, string.Format(Properties.Resources.ProcessProblemSettleTransactionsException, processor == null ? "None" : processor.ProcessorName, transId), true, exception: e);
                
                CreateSettlementSummaryRecord(processorType, timeStart, data, result);

                _logger.Write(e);
                return result;
            }

            // Reached when the loop finishes; per-record problems still mark the summary as a
            // failure.
            CreateSettlementSummaryRecord(processorType, timeStart, data, result);

            return result;
        }

        /// <summary>
        /// Formats one status transition for the debug log, writing "None" for a null response type
        /// or code.
        /// </summary>
        private void _WriteLogLine(int achId, TransactionStatus status, string processorResponseType, string processorResponseCode, TransactionStatus newStatus)
        {
            _logger.Write(string.Format(Properties.Resources.SettlementProcessLogLine, achId, status, (processorResponseType ?? "None"), (processorResponseCode ?? "None"), newStatus));
        }

        /// <summary>
        /// Success means the result has no problems of any kind. The message is the success text,
        /// or the terminated text when any problem is ExceptionThrownProcessEnding, or the
        /// completed-with-problems text otherwise. For example, a single non-ending problem gives
        /// success false and the completed text with the company name.
        /// </summary>
        public void CreateSettlementSummaryRecord(Processors.ProcessorType type, DateTime processStartTime, Data.PaymentCompanies.ReconciliationData data, ProcessResult result)
        {
            var success = !result.HasProblems;

            var msg = success ? Properties.Resources.SettlementProcessSummarySuccess 
                              : result.Problems.Any(x => x.Problem == ProcessProblem.ExceptionThrownProcessEnding) ? String.Format(Properties.Resources.SettlementProcessSummaryFailureProcessTerminated, _db.CompanyName) 
                              : String.Format(Properties.Resources.SettlementProcessSummaryFailureProcessCompleted, _db.CompanyName);

            if (_service == null) _service = new AutoProcessesDataService(_db);
            // Stores the processed window from the reconciliation data together with the run's
            // start time and the current time as its end.
            _service.SaveReconciliationResult(type, data.TransactionStartTime, data.TransactionEndTime, processStartTime, DateTime.Now, success, msg);
        }
    }
}
