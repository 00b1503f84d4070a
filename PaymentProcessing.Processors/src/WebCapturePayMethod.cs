/*
 * Abstract base for payment methods captured through a web document. ExecutePreCapture checks the
 * requested methods against the subclass's SupportedMethods, stores them and the billing address,
 * and then calls the protected hook; GetDocument and Capture are left to subclasses.
 * AllowedMethods values are combined as bit flags with |, and the two static sets group every card
 * type and every method. Dispose only marks the instance as disposed.
 */
namespace PaymentProcessing.Processors
{
    #region Using Directives

    using System;

    #endregion

    public abstract class WebCapturePayMethod : IDisposable
    {
        #region Constants

        /// <summary>
        /// Bitwise union of the six card flags.
        /// </summary>
        public static readonly AllowedMethods AllCreditCards = AllowedMethods.Visa |
                                                               AllowedMethods.Mastercard |
                                                               AllowedMethods.Discover |
                                                               AllowedMethods.AmericanExpress |
                                                               AllowedMethods.JCB |
                                                               AllowedMethods.Diners;


        /// <summary>
        /// Ach added to every card flag.
        /// </summary>
        public static readonly AllowedMethods AllMethods = AllowedMethods.Ach |
                                                           AllCreditCards;

        #endregion

        #region Properties

        public abstract AllowedMethods SupportedMethods
        {
            get;
        }

        protected bool Disposed
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        protected WebCapturePayMethod(ProcessorInfo info)
        {
            ProcessorInfo = info;
        }

        #endregion

        #region Instance Properties

        protected ProcessorInfo ProcessorInfo
        {
            get;
            private set;
        }

        protected IBillingAddress BillingAddress
        {
            get;
            private set;
        }

        protected string ResponseText
        {
            get;
            private set;
        }

        public bool UseTestServer { get; protected set;}

        public bool UseSwipeReader { get; set; }

        protected AllowedMethods AllowedMethods { get; private set;}

        #endregion

        #region Virtual Properties

        public abstract bool HasResponseText
        {
            get;
        }

        public virtual bool SupportsSwipeReader
        {
            get { return false; }
        }

        public virtual string ReponseElementId
        {
            get { return null; }
        }

        public virtual bool DocumentIsLink
        {
            get { return false; }
        }

        public string ReturnUrl { get; set; }
        public virtual bool ReturnUrlRequired
        {
            get { return false; }
        }

        #endregion

        #region Instance Methods

        public bool ExecutePreCapture(AllowedMethods allowedMethods, IBillingAddress billingAddress)
        {
            // The intersection keeps only the requested flags the subclass supports. For example,
            // a request for Visa|Ach on a subclass that supports only cards leaves Visa, which
            // differs from the request, so the call throws.
            AllowedMethods = allowedMethods & SupportedMethods;
            if (allowedMethods != AllowedMethods)
            {
                throw new ArgumentException("Unsupported payment method selected.", "allowedMethods");
            }

            // The billing address is stored only after the check passes, but AllowedMethods has
            // already been overwritten even when the call throws.
            BillingAddress = billingAddress;

            // The subclass hook runs last, with AllowedMethods and BillingAddress already set; the
            // base version just returns true.
            return ExecutePreCapture();
        }

        #endregion

        #region Virtual Methods

        protected virtual bool ExecutePreCapture()
        {
            return true;
        }

        #endregion

        #region Overridable Methods

        /// <summary>
        /// Perform work required to obtain the document.
        /// </summary>
        public abstract string GetDocument();

        /// <summary>
        /// Extract the results of the transaction.
        /// </summary>
        public abstract CaptureResult Capture(string responseText = null);

        #endregion

        #region IDisposable Methods

        public void Dispose()
        {
            // Once Dispose(true) has set Disposed, later calls do nothing.
            if (!Disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposed is set only here, on the disposing path; an override that skips the
                // base call leaves it false, so Dispose can run again.
                Disposed = true;
            }
        }

        #endregion
    }
}
