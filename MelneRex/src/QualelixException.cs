/*
 * A serializable exception type that adds no members to Exception and offers the usual message,
 * inner-exception and deserialization constructors.
 */
using System;

namespace MelneRex
{

    [Serializable]
    public class QualelixException : Exception
    {
        public QualelixException() : base() { }
        public QualelixException(string message) : base(message) { }
        public QualelixException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Deserialization calls this constructor, which passes the stored data straight to
        /// Exception.
        /// </summary>
        protected QualelixException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
