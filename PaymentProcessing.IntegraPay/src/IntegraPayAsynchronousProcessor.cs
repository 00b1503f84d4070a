/*
 * Sends "sale" transactions to the IntegraPay REST service and turns the reply into a
 * TransactionResult. Payments that are not credit cards are scheduled as payments, and stored
 * cards are charged straight away. One service instance is built on first use and reused, and its
 * login is tested before every call. Status acknowledgements go through the same service.
 * Settlement search is not implemented and throws.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.ServiceModel;
using PaymentProcessing.IntegraPay.Contracts;
using PaymentProcessing.IntegraPay.Rest;
using PaymentProcessing.Processors;
using PaymentProcessing.Processors.Logging;

namespace PaymentProcessing.IntegraPay
{
    public sealed class IntegraPayAsynchronousProcessor : AsynchronousProcessor
    {
        /// <summary>
        /// Created on first use by _GetServiceAsync and kept for later calls.
        /// </summary>
        private IntegraPayRestService _Service;
        /// <summary>
        /// Handed to the service when it is built, so one client serves every request this
        /// processor makes.
        /// </summary>
        private HttpClient _httpClient = new HttpClient();


        /// <summary>
        /// Passes a null logger and a null string to the base constructor.
        /// </summary>
        internal IntegraPayAsynchronousProcessor(ProcessorInfo info, bool useTestServer)
            : base(info, useTestServer, (SEFTLogger)null, (string)null)
        {

        }



        public override string ProcessorName
        {
            get { return "IntegraPay, Asynchronous"; }
        }


        public override Task<SettlementSearchResults> GetSettlments(DateTime fromDate, DateTime thruDate, int pageIndex = 0, int pageSize = 50)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the transaction id and status code back to the gateway so the status change is
        /// acknowledged; the reply is not checked for a result.
        /// </summary>
        public async Task AcknowledgeStatusUpdateAsync(int transactionId, string statusCode)
        {
            StatusAcknowledge data = new StatusAcknowledge { TransactionId = transactionId, StatusCode = statusCode };
            var service = await _GetServiceAsync();
            await service.AcknowledgeStatusChange(data);
        }


        public override async Task<TransactionResult> ProcessTransactionAsync(IProcessorTransaction trans)
        {
            // The comparison is case-sensitive, so only the exact action "sale" gets past this
            // check.
            if (trans.Action != "sale")
            {
                throw new NotImplementedException($"The action '{trans.Action}' is not implemented for this provider.");
            }

            // This call sits outside the try block, so a failed login or startup reaches the
            // caller as an exception rather than as an R99 result.
            var service = await _GetServiceAsync();

            TransactionResult result = new TransactionResult();

            // In both branches the stored payment token is the resource id the gateway charges.
            string resourceId = trans.PaymentInfo.Token;
            // A fresh GUID is written back onto the transaction. The same value is the result's
            // TransactionId and the Reference sent to the gateway.
            trans.TraceNumber = Guid.NewGuid().ToString();
            result.TransactionId = trans.TraceNumber;

            try
            {
                if (!trans.PaymentInfo.IsCreditCard)
                {
                    var request = new SchedulePayment { Amount = trans.AuthorizationAmount, Reference = trans.TraceNumber };// Process payment
                    var payment = await service.SchedulePayment(resourceId, request);

                    // A scheduled payment counts as approved once the call returns. Its schedule
                    // id becomes AuthCode, or an empty string if the id is null.
                    result.ResponseType = "A";
                    result.ResponseCode = "A01";
                    result.AuthCode = payment.ScheduledPaymentId ?? String.Empty;
                    result.Message = "Success";
                    result.IsSuccess = true;
                }
                else
                {
                    var request = new StoredCardTransaction { Amount = trans.AuthorizationAmount, Reference = trans.TraceNumber };
                    var card = await service.CreateTransaction(resourceId, request);

                    // S maps to approved with immediate settlement. F maps to response type R and
                    // R maps to U, both using the sub-status code. Any other status maps to X with
                    // status and sub-status joined, so "P" and "12" give "P12". A null StatusCode
                    // throws on ToUpper and ends in the catch block.
                    switch (card.StatusCode.ToUpper())
                    {
                        case "S":
                            result.ResponseType = "A";
                            result.ResponseCode = "A01";
                            result.IsSuccess = true;
                            result.ImmediateSettlement = true;
                            result.Message = card.StatusDescription;
                            break;
                        case "F":
                            result.ResponseType = "R";
                            result.ResponseCode = card.SubStatusCode;
                            result.IsSuccess = false;
                            result.Message = card.StatusDescription;
                            break;
                        case "R":
                            result.ResponseType = "U";
                            result.ResponseCode = card.SubStatusCode;
                            result.IsSuccess = false;
                            result.Message = card.StatusDescription;
                            break;
                        default:
                            result.ResponseType = "X";
                            result.ResponseCode = (card.StatusCode ?? "X") + card.SubStatusCode;
                            result.IsSuccess = false;
                            result.Message = card.StatusDescription ?? String.Empty;
                            break;
                    }
                    result.AuthCode = card.BankReference;
                }
            }
            catch (Exception e)
            {
                // Any exception from the gateway calls becomes type X, code R99, and the exception
                // is kept on the result.
                result.ResponseType = "X";
                result.ResponseCode = "R99";
                result.AuthCode = "";
                result.Message = e.Message;
                result.IsSuccess = false;
                result.Exception = e;
            }

            return result;
        }

        /// <summary>
        /// A login test that throws is wrapped in ProcessorUnavailableException. A login test that
        /// returns false falls through to the InvalidOperationException below.
        /// </summary>
        private async Task<IntegraPayRestService> _GetServiceAsync()
        {
            try
            {
                if (_Service == null)
                {
                    _Service = new IntegraPayRestService(this.ProcessorInfo.Login, this.ProcessorInfo.SecureKey, _httpClient);
                    _Service.UseTestServer = this.UseTestServer;
                }

                if (await _Service.TestLoginAsync())
                {
                    return _Service;
                }
            }
            catch (Exception e)
            {
                throw new ProcessorUnavailableException("REST Service encountered an internal error while initializing.", e);
            }

            throw new InvalidOperationException("REST Service failed to initialize.");
        }
    }
}
