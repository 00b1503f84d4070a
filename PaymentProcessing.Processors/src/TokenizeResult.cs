using System;

namespace PaymentProcessing.Processors
{
    /// <summary>
    /// Tokenization response to request.
    /// </summary>
    public class TokenizeResult : IProcessingResult
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// A null token after a successful customer lookup means no customer was found, and
        /// FindOrCreateCustomer relies on this.
        /// </summary>
        public string Paymethod_Token { get; set; }

        /// <summary>
        /// Exception message.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
