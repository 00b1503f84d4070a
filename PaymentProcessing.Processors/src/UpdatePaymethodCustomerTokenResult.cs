/*
 * Carries a payment-method token, location id and customer token returned by a processing call,
 * with its response, success flag and message.
 */
using PaymentProcessing.Processors;

namespace PaymentProcessing.Processors
{
    public class UpdatePaymethodCustomerTokenResult : IProcessingResult
    {
        public string PaymethodToken { get; set; }
        public string LocationId{get;set;}
        public string CustomerToken { get; set; }
        public IResponse Response { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
