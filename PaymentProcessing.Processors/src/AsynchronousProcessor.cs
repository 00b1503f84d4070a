/*
 * Defines the base for processors whose transaction and settlement calls return tasks. The
 * constructor stores the processor info, test-server flag, optional logger and merchant options in
 * properties that only subclasses can set. A subclass supplies the name and both async operations.
 * Dispose() runs Dispose(true) once, guarded by Disposed.
 */
using PaymentProcessing.Processors.Logging;
using System;
using System.Threading.Tasks;

namespace PaymentProcessing.Processors
{
    public abstract class AsynchronousProcessor : IDisposable
    {
        public ProcessorInfo ProcessorInfo { get; protected set; }

        public bool UseTestServer { get; protected set; }

        public SEFTLogger SEFTLogger { get; protected set; }

        public string MerchOptions { get; protected set; }

        public abstract string ProcessorName { get; }

        #region Constructor
        protected AsynchronousProcessor(ProcessorInfo info, bool useTestServer, SEFTLogger seftLogger = null, string merchOptions = null)
        {
            ProcessorInfo = info;
            UseTestServer = useTestServer;
            SEFTLogger = seftLogger;
            MerchOptions = merchOptions;
        }
        #endregion

        #region Abstract Methods
        public abstract Task<TransactionResult> ProcessTransactionAsync(IProcessorTransaction trans);
        /// <summary>
        /// Page index defaults to 0 and page size to 50 when callers omit them.
        /// </summary>
        public abstract Task<SettlementSearchResults> GetSettlments(DateTime fromDate, DateTime thruDate, int pageIndex = default(int), int pageSize = 50);
        #endregion

        #region IDisposable Members
        protected bool Disposed { get; private set; }
        public void Dispose()
        {
            if (!Disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Disposed is set only when disposing is true, so an override that skips
        /// base.Dispose(disposing) leaves it false, and a later Dispose() call runs the override
        /// again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disposed = true;
            }
        }
        #endregion
    }
}
