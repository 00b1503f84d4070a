using System;

namespace LansaLor
{
    /// <summary>
    /// An error raised by the portal's own rules (bad input, refused access, failed set-up).
    /// </summary>
    public class LansaLorException : Exception
    {
        public LansaLorException(string message) : base(message) { }
        public LansaLorException(string message, Exception inner) : base(message, inner) { }
    }
}
