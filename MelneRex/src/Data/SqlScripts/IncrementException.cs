/*
 * Carries only a message, passed unchanged to QualelixException.
 */
namespace MelneRex.Data.SqlScripts
{
    public class IncrementException : QualelixException
    {
        public IncrementException(string message) : base(message) { }
    }
}
