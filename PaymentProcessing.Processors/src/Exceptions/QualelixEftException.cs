/*
 * Defines a serializable exception with the usual constructor set, so code can raise it bare, with
 * a message, or wrapping an inner exception as its cause.
 */
using System;
using System.Runtime.Serialization;

namespace PaymentProcessing.Processors.Exceptions
{
    [Serializable]
    public class QualelixEftException : Exception
    {
        public QualelixEftException()
        {
        }

        public QualelixEftException(string message) : base(message)
        {
        }

        public QualelixEftException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Runtime serialization calls this constructor to rebuild the exception from stored data.
        /// </summary>
        protected QualelixEftException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
