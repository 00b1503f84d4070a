/*
 * Wraps a REST payments service for a single payment processor. It logs in with the processor's
 * login and secure key, fetches the business's transaction status changes, and posts
 * acknowledgements back to the same endpoint. The one HttpClient is the shared state: Login sets
 * its default Authorization header, and every later call on the instance sends that header. The
 * fetch logs in by itself, but the acknowledgement methods send whatever header an earlier call on
 * this instance left. Async calls are blocked on with Result, and errors are swallowed, so callers
 * get either an empty list or nothing back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using PaymentProcessing.Processors;
using PaymentProcessing.Extensions;
using Newtonsoft.Json;

namespace PaymentProcessing.AutoProcesses
{
    internal class IntegraPayRestApi
    {
        #region Fields
        private readonly PaymentProcessor _processor;
        /// <summary>
        /// The client is created once per instance and never disposed here, so the token set by
        /// Login lasts as long as this object does.
        /// </summary>
        private readonly HttpClient _client;
        private readonly string _prefix;

        /// <summary>
        /// The {0} placeholder takes the sandbox prefix or an empty string, which puts "sandbox."
        /// in front of the host name when the test server is used.
        /// </summary>
        private static readonly string LoginUrl = ConfigurationManager.AppSettings["IntegraPayAuthUrl"] ?? @"https://{0}auth.paymentsapi.io/login";
        /// <summary>
        /// The format has two placeholders: {0} for the prefix and {1} for the business id. The
        /// path is appended directly, so a configured base URL must end with a slash.
        /// </summary>
        private static readonly string StatusChangeCallFormat = (ConfigurationManager.AppSettings["IntegraPayRestUrl"] ?? @"https://{0}rest.paymentsapi.io/") + "businesses/{1}/transactions/new";
        private const string SandboxPrefix = "sandbox.";

        #endregion

        #region Constructors
        public IntegraPayRestApi(PaymentProcessor processor)
        {
            _processor = processor;
            _client = new HttpClient();
            // An empty prefix sends the calls to the live hosts.
            _prefix = processor.UseTestServer ? SandboxPrefix : "";
        }
        #endregion

        #region Methods

        /// <summary>
        /// On success, the returned token type and access token are set as the default
        /// Authorization header for every later call on this client. Failures are swallowed, which
        /// leaves any earlier header in place.
        /// </summary>
        public void Login()
        {
            try
            {
                // The processor's secure key is sent as the password field of the JSON body.
                var loginData = new IntegraPayLoginCredentials { Username = _processor.ProcessorInfo.Login, Password = _processor.ProcessorInfo.SecureKey };

                var url = string.Format(LoginUrl, _prefix);

                // Result blocks until the post completes. A network error surfaces as an
                // AggregateException, which the empty catch below absorbs.
                HttpResponseMessage response = _client.PostAsJsonAsync(url, loginData).Result;

                if (response.IsSuccessStatusCode)
                {
                    var dataObjects = response.Content
                                              .ReadAsStringAsync()
                                              .Result;
                    var loginResponse = JsonConvert.DeserializeObject<IntegraPayLoginResponse>(dataObjects);
                    // The returned token type becomes the header scheme and the access token its
                    // parameter. Expires_In is never read, so the header stays until the next
                    // successful Login replaces it.
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(loginResponse.Token_Type, loginResponse.Access_Token);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Logs in first, so every fetch uses a fresh token. Any failure, including a non-success
        /// status, returns an empty list. Deserialization can yield null if the body is the JSON
        /// literal null.
        /// </summary>
        public List<IntegraPayTransactionSearchResult> GetTransactionStatusChanges()
        {
            // The list starts empty so that any failure before the assignment below still returns
            // an empty list instead of null.
            var results = new List<IntegraPayTransactionSearchResult>();

            try
            {
                Login();


                // The processor login is used as the business id in the path, and the same URL
                // serves both the fetch and the acknowledgement.
                var url = string.Format(StatusChangeCallFormat, _prefix, _processor.ProcessorInfo.Login);

                HttpResponseMessage response = _client.GetAsync(url)
                                                      .Result;

                if (response.IsSuccessStatusCode)
                {
                    var strdata = response.Content
                                          .ReadAsStringAsync()
                                          .Result;

                    // If the body is malformed, or has an amount that is not numeric,
                    // deserialization throws. The assignment is then skipped and the empty list is
                    // returned.
                    results = JsonConvert.DeserializeObject<List<IntegraPayTransactionSearchResult>>(strdata);
                }

            }
            catch (Exception)
            {

            }

            return results;
        }

        public void AcknowledgeTransactionStatusChange(IntegraPayTransactionStatusUpdateAcknowledgement acknowledgement)
        {
            // The URL is built outside the try, so a formatting failure here is not swallowed the
            // way a failure of the post would be.
            var url = string.Format(StatusChangeCallFormat, _prefix, _processor.ProcessorInfo.Login);

            try
            {
                // The post is started but not awaited, so its result and any error inside the task
                // are never observed here.
                _client.PostAsJsonAsync(url, acknowledgement);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Does nothing when either the transaction id or the status code is null or empty. Only
        /// the audit username is filled in.
        /// </summary>
        public void AcknowledgeTransactionStatusChange(string integraPayTransactionId, string statusCode, string userCode = "Contoso Auto Process")
        {
            if (integraPayTransactionId.IsNullOrEmpty() || statusCode.IsNullOrEmpty())
                return;

            // Only TransactionId, StatusCode and the audit username are set; UserIp stays null in
            // the posted body.
            AcknowledgeTransactionStatusChange(new IntegraPayTransactionStatusUpdateAcknowledgement
            {
                TransactionId = integraPayTransactionId,
                StatusCode = statusCode,
                IntegraPayAudit = new IntegraPayAudit
                {
                    Username = userCode
                }
            });
        }

        #endregion
    }

    #region Classes

    /// <summary>
    /// Serialized as the JSON body of the login post.
    /// </summary>
    class IntegraPayLoginCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The underscore names match the service's JSON fields, since Newtonsoft binds property names
    /// without regard to case. Expires_In is a string here, not a number.
    /// </summary>
    class IntegraPayLoginResponse
    {
        public string Access_Token { get; set; }
        public string Expires_In { get; set; }
        public string Token_Type { get; set; }
    }

    /// <summary>
    /// The body posted to the transactions endpoint to acknowledge one status change.
    /// </summary>
    class IntegraPayTransactionStatusUpdateAcknowledgement
    {
        public string TransactionId { get; set; }
        public string StatusCode { get; set; }
        public IntegraPayAudit IntegraPayAudit { get; set; }
    }

    class IntegraPayAudit
    {
        public string Username { get; set; }
        public string UserIp { get; set; }
    }

    class IntegraPayBusiness
    {
        public string BusinessId { get; set; }
        public string BusinessName { get; set; }
    }

    class IntegraPayPayer
    {
        public string PayerId { get; set; }
        public string UniqueReference { get; set; }
        public string GroupReference { get; set; }
        public string FamilyOrBusinessName { get; set; }
        public string GivenName { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
    }

    class IntegraPayCard
    {
        public string CardNumber { get; set; }
        public string CardHolderName { get; set; }
        public string CardExpires { get; set; }
        public string CardType { get; set; }
    }

    class IntegraPayBankAccount
    {
        public string AccountBranch { get; set; }
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
    }


    /// <summary>
    /// One entry in the status-change list. Nested objects stay null when the JSON leaves them out,
    /// so code that reads IntegraPayPayer, IntegraPayCard or IntegraPayBankAccount must check for
    /// null.
    /// </summary>
    class IntegraPayTransactionSearchResult
    {
        public IntegraPayBusiness IntegraPayBusiness { get; set; }
        public string Time { get; set; }
        public string TransactionId { get; set; }
        public string SecondaryTransactionId { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public string ScheduleReference { get; set; }
        /// <summary>
        /// The three amounts are decimal rather than string, so a null or non-numeric value makes
        /// the whole fetch return an empty list.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal AmountRequested { get; set; }
        public decimal AmountRefunded { get; set; }
        public string Currency { get; set; }
        public string Type { get; set; }
        public string TypeDescription { get; set; }
        public string StatusCode { get; set; }
        public string SubStatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string PaymentMethod { get; set; }
        public IntegraPayPayer IntegraPayPayer { get; set; }
        public IntegraPayCard IntegraPayCard { get; set; }
        public IntegraPayBankAccount IntegraPayBankAccount { get; set; }

    }

    #endregion
}
