using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Utility
{
    /// <summary>
    /// The outcome of a process: the problems met on the way and whether the process ran to its
    /// end. A result with no problems is a success.
    /// </summary>
    public class ProcessResult
    {
        private readonly List<ProcessProblemItem> _problems = new List<ProcessProblemItem>();

        public CodeSection CodeSection { get; set; } = CodeSection.Unspecified;

        /// <summary>
        /// The processor's answer, when the process sent something to a processor.
        /// </summary>
        public TransactionResult TransactionResult { get; set; }

        public IEnumerable<ProcessProblemItem> Problems { get => _problems; }

        public bool HasProblems { get => _problems.Count > 0; }

        /// <summary>
        /// Starts true; a problem added as process ending sets it false.
        /// </summary>
        public bool Completed { get; set; } = true;

        public void AddProblem(ProcessProblemItem problem, bool processEnding = false)
        {
            _problems.Add(problem);
            if (processEnding) Completed = false;
        }

        public void AddProblem(ProcessProblem problem,
                               string message = "",
                               bool processEnding = false,
                               Exception exception = null,
                               bool sqlRollbackOccurred = false)
        {
            AddProblem(new ProcessProblemItem(problem, message, exception, sqlRollbackOccurred), processEnding);
        }

        /// <summary>
        /// Adds the problems of another process to this one.
        /// </summary>
        public void ComposeProblems(IEnumerable<ProcessProblemItem> problems, bool processEnding = false)
        {
            foreach (var problem in problems.ToList())
                AddProblem(problem, processEnding);
        }

        /// <summary>
        /// One line per problem: the problem, its message and the exception's message if any.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (CodeSection != CodeSection.Unspecified) sb.AppendLine(CodeSection.ToString());
            foreach (var problem in _problems)
            {
                sb.Append(problem.Problem).Append(": ").Append(problem.Message);
                if (problem.Exception != null) sb.Append(" (").Append(problem.Exception.Message).Append(")");
                if (problem.SqlRollbackOccurred) sb.Append(" [rolled back]");
                sb.AppendLine();
            }
            if (!Completed) sb.AppendLine("Process did not complete.");
            return sb.ToString();
        }
    }
}
