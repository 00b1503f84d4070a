/*
 * Carries the billing address returned by a processing call, with its response, success flag and
 * message.
 */
namespace PaymentProcessing.Processors
{
    public class AddressResult : IProcessingResult
    {
        public IBillingAddress Address { get; set; }
        public IResponse Response { get; set; }

        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
