/*
 * Bundles the outcome of a processing step: a problem kind, a message, an optional exception and a
 * rollback flag. The parameterless form means no problem with an empty message.
 */
using System;

namespace PaymentProcessing.Utility
{
    public class ProcessProblemItem
    {
        public ProcessProblem Problem { get; set; } = ProcessProblem.None;
        public string Message { get; set; } = "";
        public Exception Exception { get; set; }
        public bool SqlRollbackOccurred { get; set; }
        /// <summary>
        /// This depends only on Problem, so a message or exception alone never makes the item
        /// report a problem.
        /// </summary>
        public bool IsNone { get => (Problem == ProcessProblem.None); }

        public ProcessProblemItem() { }
        public ProcessProblemItem(ProcessProblem problem, 
                                  string message = "", 
                                  Exception exception = null, 
                                  bool sqlRollbackOccurred = false)
        {
            Problem = problem;
            Message = message;
            Exception = exception;
            SqlRollbackOccurred = sqlRollbackOccurred;
        }
    }
}
