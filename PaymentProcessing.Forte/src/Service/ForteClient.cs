/*
 * Calls the Forte REST API over HTTP with JSON. Each operation serializes its contract object with
 * DataContractJsonSerializer, stores a verb and an endpoint URL in the shared HttpAction and Url
 * properties, then calls Execute. Execute adds Basic authentication and organization headers, logs
 * the request, sends it, logs the response and returns the raw body for deserialization. Base URLs
 * and the organization header name get defaults in SetMerchOptions, and a JSON options string
 * given to the constructor can override them. OrganizationId, LocationId and the credentials are
 * read when each URL and header is built, so they must be set before any request.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Text;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaymentProcessing.Forte.Contracts;
using PaymentProcessing.Processors.Logging;
using PaymentProcessing.Processors.Exceptions;

namespace PaymentProcessing.Forte.Service
{
    /// <summary>
    /// Client class for sending http requests and serializing Forte data objects
    /// </summary>
    internal class ForteClient
    {
        #region Private Members

        // Live values
        private string UrlBaseTest, UrlBaseProd, OrganizationHeader;

        /// <summary>
        /// Used for both the Accept and Content-Type headers.
        /// </summary>
        private const string AcceptHeader = "application/json";

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Read by Execute: POST, PUT and DELETE go through UploadString with this verb, and any
        /// other value, null included, is sent as a GET by DownloadString.
        /// </summary>
        public string HttpAction { get; set; }
        /// <summary>
        /// Every operation overwrites this before calling Execute, and Execute requests whatever
        /// value it holds at that moment.
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Formatted as org_{id} into OrganizationToken, which appears in both the organization
        /// header and the URL path.
        /// </summary>
        public string OrganizationId { get; set; }

        /// <summary>
        /// Formatted as loc_{id} into LocationToken for the locations segment of every endpoint.
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// Joined with ApiSecureKey as id:key, Base64-encoded and sent as the Basic Authorization
        /// header on each request.
        /// </summary>
        public string ApiAccessId { get; set; }

        public string ApiSecureKey { get; set; }
        /// <summary>
        /// Read each time a URL is built, so changing it affects the next call, not one already
        /// built.
        /// </summary>
        public bool UseTestServer { get; set; }

        // Private member
        private readonly SEFTLogger _seftLogger;
        /// <summary>
        /// Raw options JSON kept from the constructor; only SetMerchOptions reads it.
        /// </summary>
        private readonly string _merchOptions;

        #endregion
        #region Properties


        /// <summary>
        /// Each format puts a resource prefix before a raw id; OrganizationFormat with 123 gives
        /// org_123.
        /// </summary>
        public const string OrganizationFormat = "org_{0}";

        public const string LocationFormat = "loc_{0}";

        public const string CustomerFormat = "cst_{0}";

        public const string AddressFormat = "add_{0}";

        public const string TransactionFormat = "trn_{0}";

        public const string SettlementFormat = "stl_{0}";

        public const string PaymethodFormat = "mth_{0}";

        public const string FundingFormat = "fnd_{0}";

        #endregion

        #region Forte URL Properties

        private string UrlBase
        {
            get { return UseTestServer ? UrlBaseTest : UrlBaseProd; }
        }

        public string OrganizationToken
        {
            get { return string.Format(OrganizationFormat, OrganizationId); }
        }

        public string LocationToken
        {
            get { return String.Format(LocationFormat, LocationId); }
        }

        public string UrlOrg => "organizations/" + OrganizationToken + "/";

        /// <summary>
        /// With OrganizationId 123 and LocationId 456 this is
        /// organizations/org_123/locations/loc_456/; callers put UrlBase and "/" in front and
        /// append the resource path.
        /// </summary>
        public string UrlOrgLoc => UrlOrg + "locations/" + LocationToken + "/";

        #endregion

        #region Methods

        ////////////////////////////////////////////////////////////////////////////
        // Constructor
        // @param         : logger
        //                : merchOptions (JSON string)
        ////////////////////////////////////////////////////////////////////////////
        public ForteClient(SEFTLogger seftLogger, string merchOptions)
        {
            // Force TLS 1.1 and 1.2
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // The protocol assignment above changes the static ServicePointManager setting, so
            // creating any client affects every later connection in the application domain.
            _seftLogger = seftLogger;
            _merchOptions = merchOptions;
            // Must follow the assignment of _merchOptions, which SetMerchOptions reads.
            SetMerchOptions();
        }

        /// <summary>
        /// Resets both base URLs and the header name to defaults, then replaces any of them named
        /// in the options JSON; names that match none of the three cases are ignored.
        /// </summary>
        protected void SetMerchOptions()
        {
            // Initialize default values
            UrlBaseTest = @"https://sandbox.forte.net/api/v3";
            UrlBaseProd = @"https://api.forte.net/v3";
            OrganizationHeader = "X-Forte-Auth-Organization-Id";

            // Null or empty options keep the defaults just assigned.
            if (string.IsNullOrEmpty(_merchOptions))
                return;

            try
            {
                // Text that is not a JSON object throws here and is caught below, so the defaults
                // stay; a literal JSON null returns null and is skipped by the next check.
                var merchOptions = JsonConvert.DeserializeObject<JObject>(_merchOptions);

                if (merchOptions != null)
                {
                    // Bit mask of options seen: 0x01 live URL, 0x02 test URL, 0x04 header. After
                    // BaseUrlLive and OrganizationHeader it holds 0x05; the loop stops once it
                    // reaches 0x07, and until then a repeated name is read again, with the later
                    // value winning.
                    int found = 0;

                    foreach (var child in merchOptions.Children())
                    {
                        var prop = (JProperty) child;
                        // Upper-casing makes the match ignore case, so baseUrlTest and BASEURLTEST
                        // both hit the test URL case.
                        switch (prop.Name.ToUpper())
                        {
                            case "BASEURLLIVE":
                                UrlBaseProd = prop.Value.ToString();
                                found |= 0x01;
                                break;

                            case "BASEURLTEST":
                                UrlBaseTest = prop.Value.ToString();
                                found |= 0x02;
                                break;

                            case "ORGANIZATIONHEADER":
                                OrganizationHeader = prop.Value.ToString();
                                found |= 0x04;
                                break;
                        }

                        if (found == 0x07)
                            break;
                    }
                }
            }
            catch (Exception)
            {
                //swallow exception and keep default values
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        // Common method
        ////////////////////////////////////////////////////////////////////////////
        public string Execute(string request)
        {
            // A new WebClient per call means headers from one request never carry into the next.
            var client = new WebClient();
            
            // With id abc and key xyz the header is Basic YWJjOnh5eg==; the bytes come from
            // Encoding.Default, so non-ASCII characters depend on that encoding.
            var apiKey = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes((ApiAccessId + ":" + ApiSecureKey))).Trim();

            client.Headers.Add(HttpRequestHeader.Authorization, apiKey);
            // The header name comes from SetMerchOptions and its value is org_ plus
            // OrganizationId.
            client.Headers.Add(OrganizationHeader, OrganizationToken);
            client.Headers.Add(HttpRequestHeader.Accept, AcceptHeader);
            client.Headers.Add(HttpRequestHeader.ContentType, AcceptHeader);

            var message = "ForteClient: " + HttpAction + " " + Url;

            // Only POST and PUT send a body. The body may hold payment data, so only its length
            // is logged.
            if (HttpAction == "POST" || HttpAction == "PUT") message += ": " + (request?.Length ?? 0) + " chars";
            _seftLogger.Write(message);

            // UploadString sends the verb in HttpAction for POST, PUT and DELETE. Every other verb
            // goes through DownloadString, which issues a GET.
            var response = (HttpAction == "POST" || HttpAction == "PUT" || HttpAction == "DELETE") ? client.UploadString(Url, HttpAction, request ?? "") : client.DownloadString(Url);

            // Unlike the request body, the whole response body is written to the log.
            _seftLogger.Write("Response: " + response);

            return response;
        }

        // -----------------------------------------------------------
        // CreateTransaction
        // -----------------------------------------------------------
        ////////////////////////////////////////////////////////////////////////////
        // @description   : Serializes Request object and returns Response object
        // @note          : Alias could be an accout, credit or payment.
        ////////////////////////////////////////////////////////////////////////////
        public Transaction CreateTransaction( Transaction data )
        {
            // One serializer writes the request and reads the reply, so the reply must parse as a
            // Transaction.
            var jsonSerializer = new DataContractJsonSerializer( typeof( Transaction ) );
            var stream = new MemoryStream();

            jsonSerializer.WriteObject( stream, data );
            // Rewinds after writing so StreamToString reads the JSON from the start; without it
            // the read returns an empty string.
            stream.Position = 0;

            // _CreateTransaction sends a POST to the transactions endpoint and, on failure,
            // reports the error before rethrowing.
            string response = _CreateTransaction( StreamToString( stream ) );
                
            var ms = StreamFromString(response);
            var transaction = ( Transaction )jsonSerializer.ReadObject(ms);

            return transaction;
        }


        // -----------------------------------------------------------------
        // search
        // -----------------------------------------------------------------
        public SearchTransactionsResponse SearchTransactions(string startReceivedDate, string endReceivedDate)
        {
            HttpAction = "GET";
            // Dates go in verbatim between single quotes, so callers must pass them already
            // formatted for the filter, unlike CardUpdateService, which formats DateTime values
            // itself.
            Url = UrlBase + "/" + UrlOrgLoc + "transactions/";
            Url += $"?filter=start_received_date+eq+'{startReceivedDate}'+and+end_received_date+eq+'{endReceivedDate}'";
            
            // For GET, Execute uses DownloadString, so the empty request string is never sent.
            var response = Execute(string.Empty);
            var jsonSerializer = new DataContractJsonSerializer(typeof (SearchTransactionsResponse));

            // Malformed JSON makes ReadObject throw, and nothing here catches it.
            return (SearchTransactionsResponse)jsonSerializer.ReadObject(StreamFromString(response));
        }

        // -----------------------------------------------------------------
        // specific transactions
        // -----------------------------------------------------------------
        public SearchTransactionsResponse SearchTransactions(string referenceId)
        {
            HttpAction = "GET";
            // Note: transactions end point is plural, 
            // making it look like you will return multiple (array) results,
            // however, it is still customary to have a results array, even 
            // if it contains just one item. it is allowed
            Url = UrlBase + "/" + UrlOrgLoc + $"transactions/?filter=reference_id+eq+{referenceId}";

            var response = Execute(string.Empty);
            var jsonSerializer = new DataContractJsonSerializer(typeof(SearchTransactionsResponse));

            return (SearchTransactionsResponse)jsonSerializer.ReadObject(StreamFromString(response));
        }


        /////////////////////////////////////////////////////
        // get settled transactions
        /////////////////////////////////////////////////////
        public SearchSettledTransactionsResponse SearchSettledTransactions(string startSettleDate, string endSettleDate)
        {
            HttpAction = "GET";
            Url = UrlBase + "/" + UrlOrgLoc + "settlements/";
            // Same pattern as the received-date search, against the settlements endpoint with
            // settle-date bounds.
            Url += $"?filter=start_settle_date+eq+'{startSettleDate}'+and+end_settle_date+eq+'{endSettleDate}'";

            var response = Execute(string.Empty);
            var jsonSerializer = new DataContractJsonSerializer(typeof(SearchSettledTransactionsResponse));

            return (SearchSettledTransactionsResponse)jsonSerializer.ReadObject(StreamFromString(response));
        }

        // -----------------------------------------------------------------
        // search card updates
        // -----------------------------------------------------------------
        public CardUpdateResults CardUpdateService(DateTime from, DateTime thru)
        {
            HttpAction = "GET";
            // Both DateTime values are formatted as yyyy-MM-dd here, so their time of day never
            // reaches the filter.
            Url = $"{UrlBase}/{UrlOrgLoc}paymethods/?filter=start_au_updated_date+eq+'{from:yyyy-MM-dd}'+and+end_au_updated_date+eq+'{thru:yyyy-MM-dd}'";

            var response = Execute(string.Empty);
            var jsonSerializer = new DataContractJsonSerializer(typeof(CardUpdateResults));

            return (CardUpdateResults)jsonSerializer.ReadObject(StreamFromString(response));
        }

        public void SupressUpdater(string token)
        {
            // The card carries only the suppress_account_updater flag.
            var payMethod = new PaymentMethod() { card = new Card() { suppress_account_updater = true } };

            var jsonSerializer = new DataContractJsonSerializer(typeof(PaymentMethod));
            var stream = new MemoryStream();

            jsonSerializer.WriteObject(stream, payMethod);
            stream.Position = 0;
            // Sent as a POST to the paymethod named by token; the response is discarded.
            _UpdatePayMethod(StreamToString(stream), token);
        }

        // -----------------------------------------------------------
        // CreateTransaction
        // -----------------------------------------------------------
        ////////////////////////////////////////////////////////////////////////////
        // @description   : Serializes Request object and returns Response object
        // @note          : Alias could be an accout, credit or payment.
        ////////////////////////////////////////////////////////////////////////////
        private string _CreateTransaction(string request)
        {
            // On failure, breaks into an attached debugger and emails the error along with the
            // request URL, then rethrows with the original stack.
            try
            {
                // Shared by CreateTransaction and _RefundTransaction; both send the serialized
                // transaction as a POST to the same endpoint.
                HttpAction = "POST";
                Url = UrlBase + "/" + UrlOrgLoc + "transactions/";
                
                return Execute(request);
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                QualelixEftExceptions.TryEmailError(e, $"Forte CreateTransaction failed: {Url}", false);
                throw;
            }
        }

        // -----------------------------------------------------------
        // CreatePayMethod
        // -----------------------------------------------------------
        ////////////////////////////////////////////////////////////////////////////
        // @description   : Serializes Request object and returns Response object
        // @note          : Alias could be an accout or card.
        ////////////////////////////////////////////////////////////////////////////
        private string _CreatePayMethod(string request)
        {
            // Only CreatePayMethod calls this, after serializing its PaymentMethod.
            HttpAction = "POST";
            Url = UrlBase + "/" + UrlOrgLoc + "paymethods/";
            return Execute(request);
        }

        /// <summary>
        /// Same round trip as CreateTransaction: one serializer writes the PaymentMethod and reads
        /// the reply as a PaymentMethod.
        /// </summary>
        public PaymentMethod CreatePayMethod(PaymentMethod data)
        {
            var jsonSerializer = new DataContractJsonSerializer( typeof( PaymentMethod ) );
            var stream = new MemoryStream();

            jsonSerializer.WriteObject( stream, data );
            stream.Position = 0;
            
            string response = _CreatePayMethod( StreamToString( stream ) );
            var p = StreamFromString( response );
            var paymethod = ( PaymentMethod ) jsonSerializer.ReadObject(p);

            return paymethod;
        }

        // -----------------------------------------------------------
        // UpdatePayMethod
        // -----------------------------------------------------------
        ////////////////////////////////////////////////////////////////////////////
        // @description   : Serializes Request object and returns Response object
        // @note          : Alias could be an accout or card.
        ////////////////////////////////////////////////////////////////////////////
        private string _UpdatePayMethod(string request, string payMethodToken)
        {
            // Updates also use POST, aimed at the paymethod's own URL, with the token appended as
            // given.
            HttpAction = "POST";
            Url =  UrlBase + "/" + UrlOrgLoc + "paymethods/" + payMethodToken;
            
            return Execute(request);
        }

        // -----------------------------------------------------------
        // DeletePayMethod
        // -----------------------------------------------------------
        ////////////////////////////////////////////////////////////////////////////
        // @description   : Serializes Request object and returns Response object
        // @note          : Alias is an account or card.
        ////////////////////////////////////////////////////////////////////////////
        public string DeletePayMethod(string payMethodToken)
        {
            // Execute sends DELETE through UploadString, so the verb reaches the server.
            HttpAction = "DELETE";
            Url = UrlBase + "/" + UrlOrgLoc + "paymethods/" + payMethodToken;

            // Returns the raw response body without deserializing it.
            return Execute("");
        }
        
        // -----------------------------------------------------------
        // FetchPayMethod
        // -----------------------------------------------------------
        public PaymentMethod FetchPayMethod(string payMethodToken)
        {
            var jsonSerializer = new DataContractJsonSerializer( typeof( PaymentMethod ) );
            HttpAction = "GET";
            // The empty body passed to Execute below is ignored, because GET goes through
            // DownloadString.
            Url = UrlBase + "/" + UrlOrgLoc + "paymethods/" + payMethodToken;

            string response = Execute("");
            var paymethod = (PaymentMethod) jsonSerializer.ReadObject( StreamFromString( response ) );

            return paymethod;
        }

        // -----------------------------------------------------------
        // VoidTransaction (PUT with "action": "void" )
        // -----------------------------------------------------------
        ////////////////////////////////////////////////////////////////////////////
        // @description   : Serializes Request object and returns Response object
        // @note          : transaction.transaction_id
        ////////////////////////////////////////////////////////////////////////////
        public string VoidTransaction( Transaction data )
        {
            // Serializes the whole transaction and sends it as a PUT to
            // transactions/{transaction_id}, so data must carry that id; with a null id the URL
            // ends at transactions/. The raw response string is returned.
            var jsonSerializer = new DataContractJsonSerializer( typeof( Transaction ) );
            var stream = new MemoryStream();

            jsonSerializer.WriteObject( stream, data );
            stream.Position = 0;

            string json = StreamToString( stream );

            HttpAction = "PUT";
            Url = UrlBase + "/" + UrlOrgLoc + "transactions/" + data.transaction_id;
           
            return Execute(json);
        }

        // -----------------------------------------------------------
        // RefundTransaction (POST with "action": "reverse" )
        // -----------------------------------------------------------
        ////////////////////////////////////////////////////////////////////////////
        // @description   : Serializes Request object and returns Response object
        // @note          : transaction.paymethod.paymethod_token
        ////////////////////////////////////////////////////////////////////////////
        private Transaction _RefundTransaction( Transaction data )
        {
            // Sends the same POST as CreateTransaction; only the content of data distinguishes a
            // refund, not the endpoint.
            var jsonSerializer = new DataContractJsonSerializer( typeof( Transaction ) );
            var stream = new MemoryStream();

            jsonSerializer.WriteObject( stream, data );
            stream.Position = 0;

            string response = _CreateTransaction( StreamToString( stream ) );
            var transaction = ( Transaction ) jsonSerializer.ReadObject( StreamFromString( response ) );

            return transaction;
        }

        public Transaction DeserializeTransaction(string response)
        {
            // Null or empty input reaches ReadObject as an empty stream, which it rejects with an
            // exception.
            return ( Transaction ) new DataContractJsonSerializer( typeof( Transaction ) ).ReadObject( StreamFromString( response ) );
        }

        #endregion

        #region class utility

        internal static String StreamToString(Stream s)
        {
            // Reads from the stream's current position, which is why callers rewind after
            // WriteObject.
            var rdr = new StreamReader(s);
            return rdr.ReadToEnd();
        }

        internal static MemoryStream StreamFromString(string s)
        {
            // Null becomes an empty stream instead of throwing, and text is encoded as UTF-8,
            // which DataContractJsonSerializer reads.
            return new MemoryStream(Encoding.UTF8.GetBytes(s ?? ""));
        }

        #endregion
    }
}
