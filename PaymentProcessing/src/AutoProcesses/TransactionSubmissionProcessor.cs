/*
 * Submits a merchant's ready transactions to its payment processor. SubmitTransactions checks the
 * credentials and builds the processor. Then, for every PaymentType except All, it fetches READY
 * transactions held for today for that merchant, with the credit-card flag set for that type, and
 * submits each one through a new TransactionController. An exception on one transaction adds a
 * non-ending problem, while a null list or an exception outside the inner loop ends the run.
 */
using System;
using MelneRex;
using MelneRex.Data;
using MelneRex.DalroNia;
using PaymentProcessing.Controllers;
using PaymentProcessing.DataServices;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Logging;
using PaymentProcessing.Utility;
using PaymentProcessing.Utility.Logging;

namespace PaymentProcessing.AutoProcesses
{
    public class TransactionSubmissionProcessor
    {
        private readonly bool _splitAmexPayments;
        private readonly IQualelixConnectionFactory _db;
        /// <summary>
        /// Built once per call and read only for its name in problem messages.
        /// </summary>
        private PaymentProcessor _processor;
        private AutoProcessesDataService _service;

        private readonly DebugLogger _logger = new DebugLogger();

        /// <summary>
        /// On failure the exception is written to the debug log and its message to the service log;
        /// it is not rethrown.
        /// </summary>
        public TransactionSubmissionProcessor (int companyId, string companyName, string serverName, string databaseName, string documentServerName)
        {
            try
            {
                _db = new QualelixConnectionFactory(companyId, companyName, serverName, databaseName, documentServerName, string.Empty);
                _splitAmexPayments = true;
            }
            catch (Exception e)
            {
                _logger.Write(e);
                ServiceLogHelper.Add(_db, e.Message);
            }               
        }

        public ProcessResult SubmitTransactions(Models.Processors.MerchantInfo info)
        {
            var result = new ProcessResult();
            var processorType = info.GetProcessorType();
            var achId = 0;

            if (_service == null) _service = new AutoProcessesDataService(_db);

            try
            {
                if (!info.ValidateCredentials(processorType))
                {
                    var msg1 = string.Format(Properties.Resources.ProcessProblemGeneralMissingOrIncompleteMerchantInfo, processorType,"SubmitTransactions");
                    _logger.Write(msg1);
                    result.AddProblem(ProcessProblem.GeneralMissingOrIncompleteMerchantInfo, msg1);

                    return result;
                }

                _processor = Data.Processors.MerchantHandler.CreateProcessor(info);
                // The filter asks for READY status, no paging, branch 0 and today's hold date; it
                // is reused for each payment type with only CreditCard changed.
                var takeOld = new AchTransactionFilters
                {
                    TransactionStatus = TransactionStatus.Ready.ToString().ToUpper(),
                    ApplyPaging = false,
                    BranchId = 0,
                    HoldDate = DateTime.Today,
                    MerchantId = info.MerchantId                    
                };

                // All is skipped, so the query runs only with the concrete Y or N credit-card flag
                // of each remaining type.
                foreach (PaymentType paymentType in Enum.GetValues(typeof(PaymentType)))
                {
                    if (paymentType == PaymentType.All)
                    {
                        continue;
                    }

                    // The flag is Y for the CreditCard type and N for any other type.
                    takeOld.CreditCard = paymentType == PaymentType.CreditCard ? "Y" : "N";
                    var tList = _service.GetTransactionsForSubmission(takeOld);

                    // A null list ends the whole run with a process-ending problem; later payment
                    // types are not queried, and earlier submissions stay as they are.
                    if (tList == null)
                    {
                        var errorMsg = string.Format(Properties.Resources.ProcessProblemGetTransactionsForSubmissionNullReturn, processorType, takeOld);

                        _logger.Write(errorMsg);
                        result.AddProblem(ProcessProblem.GeneralMethodReturnedNull, errorMsg, true);
                        
                        return result;
                    }

                    foreach (var ach in tList)
                    {
                        achId = ach.AchId;
                        try
                        {
                            // A new controller is built for each transaction, so a failure in one
                            // submission cannot reuse a controller from an earlier one.
                            var c = new TransactionController(_db.ConnectionString, "QualelixPaymentProcessing",500);
                            var submitResult = c.SubmitTransaction(ach);
                            if (submitResult.HasProblems) result.ComposeProblems(submitResult.Problems);
                        }
                        catch (Exception e1)
                        {
                            _logger.Write(string.Format(Properties.Resources.ProcessProblemSubmitTransactionsException, processorType, achId));
                            result.AddProblem(ProcessProblem.ExceptionThrownNonProcessEnding, string.Format(Properties.Resources.ProcessProblemSettleTransactionsException, _processor?.ProcessorName ?? "None", achId), exception: e1);
                        }                        
                    }
                }                
            }
            catch (Exception e)
            {
                // achId here is the last transaction started, or 0 if the failure came before any
                // submission.
                result.AddProblem(ProcessProblem.ExceptionThrownProcessEnding, string.Format(Properties.Resources.ProcessProblemSettleTransactionsException, _processor?.ProcessorName ?? "None", achId), true, exception: e);
                _logger.Write(e);
                return result;
            }

            return result;
        }
    }
}
