/*
 * Names four HTTP verbs as string constants for building requests.
 */
namespace PaymentProcessing.Forte.Service
{
    static class HttpActions
    {
        public const string POST = "POST";
        public const string GET = "GET";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
    }
}
