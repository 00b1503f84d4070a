/*
 * Holds a processor response's environment and description text.
 */
using System;

namespace PaymentProcessing.Processors
{
    public class ResponseInProcessors : IResponse
    {
        public string Environment { get; set; }

        public string ResponseDesc { get; set; }
    }
}
