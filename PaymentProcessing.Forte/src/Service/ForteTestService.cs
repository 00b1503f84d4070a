using PaymentProcessing.Processors.Logging;
using System.Net.Http;

namespace PaymentProcessing.Forte.Service
{
    /// <summary>
    /// The service used when a processor runs against the Forte sandbox. The sandbox takes the same
    /// REST calls as the live gateway, so it keeps every call of ForteService; the base URL comes
    /// from UseTestServer (BaseUrlTest in the merchant options).
    /// </summary>
    internal class ForteTestService : ForteService
    {
        public ForteTestService(HttpClient client, SEFTLogger seftLogger, string merchOptions)
            : base(client, seftLogger, merchOptions)
        {
        }
    }
}
