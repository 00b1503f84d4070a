/*
 * An abstract base class for synchronous payment processors. Subclasses must implement the core
 * operations: tokenizing, processing, searching, settlements, fundings and disputes by
 * transaction. Each optional capability has a boolean flag that defaults to false, paired by name
 * with a virtual method that throws NotImplementedException until a subclass overrides it. Only a
 * few members do real work here: GetUpdatedCards returns an empty list, FindOrCreateCustomer
 * chains the lookup and create calls, LinkCustomerAccount forwards its arguments, and Dispose
 * records disposal in the Disposed flag.
 */
using PaymentProcessing.Processors;
using System;
using System.Collections.Generic;
using System.Data;

namespace PaymentProcessing.Processors
{
    /// <summary>
    /// Base for synchronous processors. Optional features default to off, or throw
    /// NotImplementedException, until a subclass overrides them.
    /// </summary>
    public abstract class PaymentProcessor : IDisposable, IPaymentProcessor
    {
        /// <summary>
        /// Nothing in this base class reads ProcessorInfo or UseTestServer; they are plain
        /// auto-properties left for overriding members to use.
        /// </summary>
        public ProcessorInfo ProcessorInfo { get; set; }
        public bool UseTestServer { get; set; }

        #region IPaymentProcessor implementation
        public abstract string ProcessorName { get; }
        public abstract TokenizeResult TokenizeAccount(IPaymentInfo info);

        public abstract IList<Dispute> GetDisputesByTransaction(string transactionID);

        public abstract TransactionResult ProcessTransaction(IProcessorTransaction trans);

        public abstract DataSet SearchTransactions(DateTime transStartTime, DateTime transEndTime);

        /// <summary>
        /// Both bounds default to null, so callers may leave out one or both dates; how a missing
        /// bound is handled is up to the override.
        /// </summary>
        public abstract IList<TransactionResult> SearchTransactionsByStatus(string status, DateTime? start = default(DateTime?), DateTime? end = default(DateTime?));

        /// <summary>
        /// traceNumber defaults to an empty string, not null, so an override that checks only for
        /// null will see a value even when the caller passes none.
        /// </summary>
        public abstract TransactionResult SearchTransactionsById(string id, string traceNumber = "");
        public abstract DataSet SearchSettledTransactions(DateTime settledTransStartTime, DateTime settledTransEndTime);
        /// <summary>
        /// There are two overloads of GetSettledTransactions: this one filters by an optional date
        /// range, and the one below takes a transaction reference.
        /// </summary>
        public abstract IList<TransactionResult> GetSettledTransactions(DateTime? startDate, DateTime? endDate);
        public abstract TransactionResult GetSettledTransaction(string transactionRef);
        public abstract IList<TransactionResult> GetSettledTransactions(string transactionRef);

        public abstract IList<FundingResult> GetFundings(DateTime? startDate, DateTime? endDate);
        public abstract IList<TransactionResult> GetFundingSettlements(string fundingId);
        public abstract bool SetTransactionStatusUpdateAsReceived(string transactionId, string transactionStatus);

        public abstract TransactionResult LiveCreditCardTransaction(ITransactionInfo trans);

        #endregion

        #region Common envelope

        /// <summary>
        /// Callers should check these flags before calling the matching method, because most
        /// defaults below throw.
        /// </summary>
        public virtual bool ProcessesBanks => false;
        public virtual bool ProcessesCreditCards => false;
        public virtual bool TokenizesBanks => false;
        public virtual bool TokenizesCreditCards => false;

        /// <summary>
        /// Every flag in this region returns a constant false. The expression-bodied form and the
        /// getter-block form behave the same, so overriding either one is how a subclass turns a
        /// feature on.
        /// </summary>
        public virtual bool CanVoidTransactions => false;
        public virtual bool SupportsCardUpdateService { get { return false; } }
        public virtual bool CanRefundCreditcards { get { return false; } }
        public virtual bool CanRefundBanks { get { return false; } }

        public virtual bool CanDeleteBanks { get { return false; } }
        public virtual bool CanDeleteCreditCards { get { return false; } }

        public virtual bool CanGetCardInfo => false;
        public virtual bool CanGetPaymentInfo => false;

        #endregion
        #region Security Object Management

        /// <summary>
        /// Returns an empty list by default, so processors without a card update service report no
        /// changes instead of throwing.
        /// </summary>
        public virtual IList<UpdatedCardInfo> GetUpdatedCards(DateTime from, DateTime thru)
        {
            return new List<UpdatedCardInfo>();
        }

        /// <summary>
        /// Both refund overloads throw unless overridden; they pair by name with
        /// CanRefundCreditcards and CanRefundBanks. The second overload takes an explicit
        /// refundAmount.
        /// </summary>
        public virtual TransactionResult RefundTransaction(IProcessorTransaction trans)
        {
            throw new NotImplementedException();
        }

        public virtual TransactionResult RefundTransaction(IProcessorTransaction trans, decimal refundAmount)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Both void overloads pair with CanVoidTransactions. This one takes the transaction
        /// object, and the other takes a reference and an authorization code.
        /// </summary>
        public virtual TransactionResult VoidTransaction(IProcessorTransaction trans)
        {
            throw new NotImplementedException();
        }


        public virtual TransactionResult CaptureTransaction(IProcessorTransaction trans)
        {
            throw new NotImplementedException();
        }


        public virtual TransactionResult VoidTransaction(string transactionReference, string authorizationCode)
        {
            throw new NotImplementedException();
        }


        public virtual void InactivateUpdates(IPaymentInfo info)
        {
            throw new NotImplementedException();
        }

        public virtual void DeletePaymentInfo(IPaymentInfo info)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// GetCardInfo pairs with CanGetCardInfo, and GetPaymentInfo pairs with CanGetPaymentInfo;
        /// both throw unless overridden.
        /// </summary>
        public virtual UpdatedCardInfo GetCardInfo(string token)
        {
            throw new NotImplementedException();
        }
        public virtual IPaymentInfo GetPaymentInfo(string token)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region defaults for optional methods
        /// <summary>
        /// These web capture and edit flags pair by name with GetPayMethodCapture, which throws by
        /// default.
        /// </summary>
        public virtual bool SupportsWebCardCapture => false;
        public virtual bool SupportsWebBankCapture => false;
        public virtual bool SupportsWebCardEdit => false;
        public virtual bool SupportsWebBankEdit => false;

        public virtual WebCapturePayMethod GetPayMethodCapture()
        {
            throw new NotImplementedException();
        }

        public virtual bool SupportsDisputeReview => false;
        public virtual bool SupportsDisputeUpload => false;

        /// <summary>
        /// GetAsynchronousProcessor pairs with SupportsAsynchronousProcessor. Nothing here checks
        /// the flag, so calling this method on a processor that keeps the default throws.
        /// </summary>
        public virtual AsynchronousProcessor GetAsynchronousProcessor()
        {
            throw new NotImplementedException();
        }
        public virtual bool SupportsCustomer => false;
        public virtual bool SupportsAsynchronousProcessor => false;

        /// <summary>
        /// The dispute and document methods pair by name with SupportsDisputeReview and
        /// SupportsDisputeUpload. The flags are not consulted inside these methods.
        /// </summary>
        public virtual IList<IDispute> GetDisputes(FilterEvent filterEvent, DateRange filterRange)
        {
            throw new NotImplementedException();
        }

        public virtual IDisputeDtail GetDisputeDtail(string disputeToken)
        {
            throw new NotImplementedException();
        }

        public virtual void UploadDocument(Document document)
        {
            throw new NotImplementedException();
        }

        public virtual void DeleteDocument(IDocument document)
        {
            throw new NotImplementedException();
        }

        public virtual IList<Document> GetDocuments(DateRange filterRange)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Even reading this property throws unless a subclass overrides it.
        /// </summary>
        public virtual string CustomerTokenScope => throw new NotImplementedException();

        public virtual TokenizeResult FindCustomerToken(string customerNumber)
        {
            throw new NotImplementedException();
        }

        public virtual TokenizeResult CreateCustomer(string customerNumber, IBillingAddress billingAddress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates a customer only when the lookup succeeds but returns no token. A failed lookup
        /// is returned unchanged and no customer is created. Both calls throw unless overridden.
        /// </summary>
        public virtual TokenizeResult FindOrCreateCustomer(string customerNumber, IBillingAddress billingAddress)
        {
            var result = FindCustomerToken(customerNumber);

            // Only a null token triggers creation, so an empty-string token counts as found. A
            // successful lookup with token "abc" is returned as is, and a successful lookup with a
            // null token is replaced by whatever CreateCustomer returns.
            if (result.IsSuccess && result.Paymethod_Token == null)
            {
                result = CreateCustomer(customerNumber, billingAddress);
            }

            return result;
        }

        public virtual CustomerResult GetCustomerByToken(string customerToken)
        {
            throw new NotImplementedException();
        }

        public virtual CustomerResult GetCustomerByCustomerNumber(string customerNumber)
        {
            throw new NotImplementedException();
        }

        public virtual AddressResult CreateAddress(string customerToken, IBillingAddress billingAddress)
        {
            throw new NotImplementedException();
        }

        public virtual AddressResult UpdateAddress(string customerToken, IBillingAddress billingAddress)
        {
            throw new NotImplementedException();
        }

        public virtual ICustomerPaymentInfo GetPaymethodByToken(string paymethodToken)
        {
            throw new NotImplementedException();
        }

        public virtual UpdatePaymethodCustomerTokenResult UpdatePaymethodCustomerToken(string paymethodToken, string customerToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Links a stored pay method to the gateway customer, through the processor's
        /// UpdatePaymethodCustomerToken.
        /// </summary>
        public void LinkCustomerAccount(string customerToken, string paymethodToken)
        {
            // The arguments are passed in the reverse order from this method's parameters:
            // paymethod token first, then customer token. The returned
            // UpdatePaymethodCustomerTokenResult is discarded, so callers learn of a failure only
            // if the override throws.
            UpdatePaymethodCustomerToken(paymethodToken, customerToken);
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposed can only become true through Dispose(bool) with disposing set to true;
        /// subclasses can read it but not set it directly.
        /// </summary>
        protected bool Disposed { get; private set; }
        public void Dispose()
        {
            // Once Disposed is true, this guard makes every later call to Dispose a no-op.
            if (!Disposed)
            {
                Dispose(true);
                // No finalizer is declared in this class. SuppressFinalize stops the garbage
                // collector from running one if a subclass declares it, since the resources have
                // already been released.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Overrides must call base.Dispose(disposing). Otherwise Disposed stays false, and the
        /// guard in Dispose lets cleanup run again on every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false, Disposed is left unchanged, so only the explicit Dispose
            // path marks the object as disposed.
            if (disposing)
            {
                Disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Throws by default, so callers must be ready for NotImplementedException.
        /// </summary>
        public virtual StatusResult CheckProcessorStatus()
        {
            // Unlike the capability methods, CheckProcessorStatus has no flag to test first.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns false unless overridden, so a processor without its own check always reports its
        /// info as not valid.
        /// </summary>
        public virtual bool ValidateProcessorInfo() { return false; }
    }
}
