/*
 * Reports only whether an operation succeeded, with a message.
 */
namespace PaymentProcessing.Processors
{
    public class StatusResult : IProcessingResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

    }
}
