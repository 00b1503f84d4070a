namespace PaymentProcessing.Processors
{
    using System;

    /// <summary>The <see cref="ProcessorUnavailableException"/> class is used to indicate that the specified 
    /// Payment processor is not currently available for any reason.</summary>
    public class ProcessorUnavailableException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="ProcessorUnavailableException"/> class.</summary>
        public ProcessorUnavailableException()
            : base("The Payment processor is currently unavailable.")
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ProcessorUnavailableException"/> class.</summary>		
        /// <param name="message">The message.</param>
        public ProcessorUnavailableException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ProcessorUnavailableException"/> class.</summary>	
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public ProcessorUnavailableException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
