/*
 * Finds a merchant's transactions with status ORPHANED and settles each one by asking its gateway
 * whether the transaction already exists there. ProcessOrphans loads the card and non-card orphans
 * and picks each transaction's processor through the TransactionController. It searches the
 * gateway by id, then resubmits through the controller, passing the gateway result when one was
 * found and null otherwise. Unknown processors and results with problems are written to the debug
 * logger, and the loop moves on to the next transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneRex.DalroNia;
using PaymentProcessing.Controllers;
using PaymentProcessing.DataServices;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Logging;
using PaymentProcessing.Utility;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Properties;

namespace PaymentProcessing.AutoProcesses
{
    public class OrphanProcessor
    {
        private readonly bool _splitAmexPayments;
        private readonly IQualelixConnectionFactory _db;
        private AutoProcessesDataService _service;
        private TransactionController _controller;

        private readonly DebugLogger _logger = new DebugLogger();

        /// <summary>
        /// Any exception while building the connection factory or the controller is logged rather
        /// than thrown, so the object can exist with those fields still null.
        /// </summary>
        public OrphanProcessor(int companyId, string companyName, string serverName, string databaseName, string documentServerName)
        {
            try
            {
                _db = new QualelixConnectionFactory(companyId, companyName, serverName, databaseName, documentServerName);
                _splitAmexPayments = true;
                _controller = new TransactionController(_db.ConnectionString,"QualelixEFT",2000);
            }
            catch (Exception e)
            {
                _logger.Write(e);
            }

        }

        /// <summary>
        /// Chains to the other constructor, which builds a new connection factory from db's values;
        /// the db instance passed in is not kept.
        /// </summary>
        public OrphanProcessor(IQualelixConnectionFactory  db)
            : this(db.CompanyId, db.CompanyName, db.ConnectionStringServer, db.ConnectionStringDatabase, db.DocumentServerName)
        {
        }


        public void ProcessOrphans(MerchantInfo info)
        {
            // lastResult holds only the latest transaction's outcome. It is overwritten on each
            // pass and read only to log that transaction's problems.
            ProcessResult lastResult = new ProcessResult();

            List<AchTransaction> orphans = _GetOrphanedTransactions(info.MerchantId);

            // Next, foreach transaction, figure out the processor for that transaction
            foreach (AchTransaction trans in orphans)
            {
                // Next, figure out what payment processor that is.

                ProcessorType processorType;
                // processorType is still read when no processor comes back, so the log can name
                // the type that could not be handled.
                PaymentProcessor processor = _controller.GetPaymentProcessor(trans.CustomerNumber, out processorType);

                if (processor == null)
                {
                    _logger.Write(string.Format(Resources.ProcessProblemGeneralUnknownProcessor, processorType));
                    continue;
                }
                
                // Call the processors "SearchTransactionsById" function.
                string ref_number = processorType == ProcessorType.HeartlandGP ? trans.AchId.ToString() : trans.TransactionReference;
                TransactionResult result = processor.SearchTransactionsById(ref_number);

                // A null result and a ReferenceId of "0" both count as not found at the gateway.
                if (result == null || result.ReferenceId == "0") // No Transaction at the gateway
                {
                    _logger.Write(string.Format(Resources.LogMessageOrphanToReady, trans.AchId));

                    lastResult = _controller.SubmitTransaction(trans, null, true, null);
                }
                else
                {
                    _logger.Write(string.Format(Resources.LogMessageOrphanFound, trans.AchId));

                    lastResult = _controller.SubmitTransaction(trans, null, true, result);
                }

                // A failed submission is only logged; the remaining orphans are still processed.
                if (lastResult.HasProblems)
                {
                    _logger.Write(lastResult.ToString());
                }

            }


        }

        /// <summary>
        /// Runs two queries that differ only in the CreditCard flag, "Y" and then "N", and joins
        /// the results. Card orphans therefore come first in the returned list.
        /// </summary>
        private List<AchTransaction> _GetOrphanedTransactions(string merchantId)
        {

            var retVal = new List<AchTransaction>();

            var handler = new ACHTransactionHandler(_db);
            // First, get the orphans from the Database.
            var trans = handler.GetAchTransactions(
                new AchTransactionFilters{TransactionStatus = "ORPHANED", HoldDate = DateTime.Now, CreditCard = "Y", MerchantId = merchantId});

            retVal.AddRange(trans.ToList());

            trans = handler.GetAchTransactions(
                new AchTransactionFilters { TransactionStatus = "ORPHANED", HoldDate = DateTime.Now, CreditCard = "N", MerchantId = merchantId });

            retVal.AddRange(trans.ToList());
            
            return retVal;

        }

    }
}
