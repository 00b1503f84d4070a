/*
 * Wraps the Forte v3 REST API for one organization and location. Public methods build a path under
 * UrlOrg or UrlOrgLoc, write a log line, then block on a private HTTP helper; every helper gets
 * its request from GenerateRequestMessage, which adds the base URL, Basic credentials and
 * organization header. Single objects are decoded by GetResp. Lists go through MergePagedGetAsync,
 * which appends later pages and shrinks the page size after a timeout. Credentials and ids must be
 * set before the first call, and merchant-options JSON read at construction can override the base
 * URLs and header name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaymentProcessing.Forte.Contracts;
using PaymentProcessing.Forte.Extensions;
using PaymentProcessing.Processors.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace PaymentProcessing.Forte.Service
{
    /// <summary>
    /// Every request reads the public properties at the moment it is built, so changing
    /// UseTestServer or the credentials between calls affects only the calls made afterwards.
    /// </summary>
    internal class ForteService
    {
        /// <summary>
        /// Bare organization id; OrganizationToken adds the org_ prefix, so "123" becomes "org_123"
        /// and the value here should not carry the prefix itself.
        /// </summary>
        public string OrganizationId { get; set; }
        /// <summary>
        /// Bare location id; LocationToken adds the loc_ prefix in the same way.
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// Joined with ApiSecureKey as "id:key" and Base64-encoded into the Basic Authorization
        /// header that GenerateRequestMessage builds for each request.
        /// </summary>
        public string ApiAccessId { get; set; }
        public string ApiSecureKey { get; set; }
        /// <summary>
        /// Chooses UrlBaseTest over UrlBaseProd through UrlBase; as a bool it defaults to false, so
        /// requests go to the production base unless this is set.
        /// </summary>
        public bool UseTestServer { get; set; }

        // https://sandbox.forte.net/api/documentation/v3
        public const string DateFilterFormat = "+AND+start_{0}+eq+%27{1:yyyy-MM-dd}%27+and+end_{0}+eq+%27{2:yyyy-MM-dd}%27";

        /// <summary>
        /// Base URLs have no trailing slash because GenerateRequestMessage inserts one between base
        /// and path; both get their defaults in SetMerchOptions and may be overridden from the
        /// options JSON.
        /// </summary>
        private string UrlBaseTest;
        private string UrlBaseProd;
        /// <summary>
        /// Header name that carries OrganizationToken on every request; it can be renamed by the
        /// ORGANIZATIONHEADER option.
        /// </summary>
        private string OrganizationHeader;
        /// <summary>
        /// Shared by all requests; the injected client is kept as given, while the parameterless
        /// constructor creates its own.
        /// </summary>
        private HttpClient _httpClient;

        /// <summary>
        /// Receives one line before each request and, after it, either the response text or the
        /// error text.
        /// </summary>
        protected readonly SEFTLogger _seftLogger;
        /// <summary>
        /// Raw JSON object text parsed once by SetMerchOptions; null or empty leaves the built-in
        /// defaults in place.
        /// </summary>
        protected readonly string _merchOptions;

        protected string UrlBase
        {
            get
            {
                if (!UseTestServer)
                {
                    return UrlBaseProd;
                }

                return UrlBaseTest;
            }
        }

        public string OrganizationToken
        {
            get
            {
                // With OrganizationId null the result is just "org_", since string concatenation
                // treats null as empty.
                return "org_" + OrganizationId;
            }
        }

        public string LocationToken
        {
            get
            {
                return "loc_" + LocationId;
            }
        }

        public string UrlOrg
        {
            get
            {
                return "organizations/" + OrganizationToken + "/";
            }
        }

        public string UrlOrgLoc
        {
            get
            {
                // With OrganizationId "1" and LocationId "2" this yields
                // "organizations/org_1/locations/loc_2/"; the trailing slash lets callers append a
                // resource name directly.
                return UrlOrg + "locations/" + LocationToken + "/";
            }
        }

        /// <summary>
        /// SetMerchOptions runs last because it parses _merchOptions, which must already be
        /// assigned.
        /// </summary>
        public ForteService(HttpClient client, SEFTLogger seftLogger, string merchOptions)
        {
            _httpClient = client;
            _seftLogger = seftLogger;
            _merchOptions = merchOptions;
            SetMerchOptions();
        }

        /// <summary>
        /// Creates its own HttpClient and a logger built from an empty string, and uses no merchant
        /// options, so the built-in base URLs and header name apply.
        /// </summary>
        public ForteService()
        {
            _httpClient = new HttpClient();
            _seftLogger = new SEFTLogger(string.Empty);
            _merchOptions = string.Empty;
            SetMerchOptions();
        }
        /// <summary>
        /// Writes the defaults first and then overrides them from _merchOptions, so any key missing
        /// from the JSON keeps its default.
        /// </summary>
        private void SetMerchOptions()
        {
            //https://sandbox.forte.net/api/v3/organizations/
            UrlBaseTest = "https://sandbox.forte.net/api/v3";

            //https://api.forte.net/v3/organizations/
            UrlBaseProd = "https://api.forte.net/v3";

            //Header Custom API Parameter and is required to the URL for ORGANIZATION
            //X-Forte-Auth-Organization-Id: org_{{organization_id}}
            OrganizationHeader = "X-Forte-Auth-Organization-Id";

            if (!String.IsNullOrEmpty(_merchOptions))
            {
                // Any parse or cast failure is swallowed; assignments made before the failure stay
                // and the rest keep their defaults, so a JSON value that is not an object leaves
                // all defaults.
                try
                {
                    JObject options = JsonConvert.DeserializeObject<JObject>(_merchOptions);
                    if (options != null)
                    {
                        // (1) b00000001, (2) b00000010, (4) b00000100
                        int flags = 0;
                        // Keys match case-insensitively through ToUpper and unknown keys are
                        // ignored; each recognised key sets one bit, and once all three are set
                        // (flags == 7) the loop stops. For {"baseUrlTest":"x"} only bit 2 is set,
                        // so UrlBaseTest becomes "x" and the other two keep their defaults.
                        foreach (JToken token in options.Children())
                        {
                            // Children of a JObject are its properties, so this cast holds for any
                            // object that parsed.
                            JProperty jProperty = (JProperty)token;
                            switch(jProperty.Name.ToUpper())
                            {
                                case "BASEURLLIVE":
                                    UrlBaseProd = jProperty.Value.ToString();
                                    flags = flags | 1;
                                    break;
                                case "BASEURLTEST":
                                    UrlBaseTest = jProperty.Value.ToString();
                                    flags = flags | 2;
                                    break;
                                case "ORGANIZATIONHEADER":
                                    OrganizationHeader = jProperty.Value.ToString();
                                    flags = flags | 4;
                                    break;
                            }
                            if (flags == 7)
                                break;
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The log line carries the masked copy from SetTransactionLogData, while the unmasked data
        /// is what gets posted. Task.Run plus Wait blocks until the response arrives; a transport
        /// failure surfaces from Wait, and a body that does not decode into Transaction makes
        /// GetResp throw.
        /// </summary>
        public Transaction CreateTransaction(Transaction data)
        {
            string uri = UrlOrgLoc + "transactions/";
            string logInfo = $"CreateTransaction: POST {UrlBase}/{uri}: {JsonConvert.SerializeObject(SetTransactionLogData(data))}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PostAsync(uri, data));
            responseMessage.Wait();
            return GetResp<Transaction>("CreateTransaction", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// Builds a separate Transaction used only for logging, so the request object is left
        /// unchanged. Only the listed fields are copied; the card number, the card verification
        /// value and the eCheck account number become dashes, and a null card or echeck stays null.
        /// </summary>
        private Transaction SetTransactionLogData(Transaction data)
        {
            Transaction logData = new Transaction()
            {
                action = data.action,
                authorization_amount = data.authorization_amount,
                authorization_code = data.authorization_code,
                billing_address = data.billing_address,
                Branch = data.Branch,
                links = data.links,
                location_id = data.location_id,
                original_transaction_id = data.original_transaction_id,
                paymethod_token = data.paymethod_token,
                recurring_indicator = data.recurring_indicator,
                reference_id = data.reference_id,
                transaction_id = data.transaction_id,
                order_number = data.order_number,
                sales_tax_amount = data.sales_tax_amount
            };
            if (data.card != null)
            {
                logData.card = new Card()
                {
                    account_number = "----",
                    au_code = data.card.au_code,
                    au_description = data.card.au_description,
                    au_updated_date = data.card.au_updated_date,
                    card_type = data.card.card_type,
                    card_verification_value = "---",
                    customer_accounting_code = data.card.customer_accounting_code,
                    expire_month = data.card.expire_month,
                    expire_year = data.card.expire_year,
                    masked_account_number = data.card.masked_account_number,
                    name_on_card = data.card.name_on_card,
                    one_time_token = data.card.one_time_token,
                    procurement_card = data.card.procurement_card,
                    suppress_account_updater = data.card.suppress_account_updater
                };
            }
            if (data.echeck != null)
            {
                logData.echeck = new Echeck()
                {
                    account_holder = data.echeck.account_holder,
                    account_number = "----",
                    account_type = data.echeck.account_type,
                    item_description = data.echeck.item_description,
                    routing_number = data.echeck.routing_number,
                    sec_code = data.echeck.sec_code
                };
            }
            return logData;
        }

        /// <summary>
        /// transactionID must be passed without the trn_ prefix because it is always added here;
        /// results come ordered by received_date, and MergePagedGetAsync appends any pages beyond
        /// the first.
        /// </summary>
        public virtual ForteResult<DisputeInfo> GetDisputesByTransaction(string transactionID)
        {
            // We make one call with pageSize set to 1000
            string query = "filter=transaction_id+eq+'trn_" + transactionID + "'&orderby=received_date";
            return MergePagedGetAsync<DisputeInfo>(UrlOrgLoc + "disputes/", query, 1000).Result;
        }

        /// <summary>
        /// Both dates are inserted verbatim between apostrophes, so they must already be in the
        /// form the API filter expects. All pages are merged, and a null merged result gives a
        /// response whose results are null.
        /// </summary>
        public SearchTransactionsResponse SearchTransactions(string startReceivedDate, string endReceivedDate)
        {
            ForteResult<SearchTransactionResult> results = MergePagedGetAsync<SearchTransactionResult>(UrlOrgLoc + "transactions/", "filter=start_received_date+eq+'" + startReceivedDate + "'+and+end_received_date+eq+'" + endReceivedDate + "'", 1000).Result;
            return new SearchTransactionsResponse()
            {
                results = results?.Results
            };
        }

        /// <summary>
        /// Same search as the date-only overload, with a status term joined in front by +and+.
        /// </summary>
        public SearchTransactionsResponse SearchTransactionsByStatus(string status, string startReceivedDate, string endReceivedDate)
        {
            ForteResult<SearchTransactionResult> results = MergePagedGetAsync<SearchTransactionResult>(UrlOrgLoc + "transactions/", "filter=status+eq+'" + status + "'+and+start_received_date+eq+'" + startReceivedDate + "'+and+end_received_date+eq+'" + endReceivedDate + "'", 1000).Result;
            return new SearchTransactionsResponse()
            {
                results = results?.Results
            };
        }

        /// <summary>
        /// A single GET without paging, so only the first page the server returns is decoded; the
        /// reference id goes into the filter without apostrophes.
        /// </summary>
        public SearchTransactionsResponse SearchTransactions(string referenceId)
        {
            string uri = UrlOrgLoc + "transactions/";
            string query = "filter=reference_id+eq+" + referenceId;
            string logInfo = $"SearchTransactions: GET {UrlBase}/{uri}?{query}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await GetAsync(uri, query));
            responseMessage.Wait();
            return GetResp<SearchTransactionsResponse>("SearchTransactions (by referenceId)", logInfo, responseMessage.Result, true, true);
        }

        public SearchTransactionResult SearchTransactionsByTransId(string transId)
        {
            // The prefix is added only when missing, compared case-insensitively, so "123" and
            // "trn_123" address the same resource path.
            if (!transId.StartsWith("trn_", StringComparison.OrdinalIgnoreCase))
                transId = "trn_" + transId;
            string uri = UrlOrgLoc + "transactions/" + transId;
            string logInfo = $"SearchTransactions: GET {UrlBase}/{uri}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await GetAsync(uri));
            responseMessage.Wait();
            return GetResp<SearchTransactionResult>("SearchTransactionsByTransId", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// Merges every settlement page for the range and returns only the result list.
        /// </summary>
        public SearchSettledTransactionsResponse SearchSettledTransactions(string startSettleDate, string endSettleDate)
        {
            ForteResult<SearchSettledTransactionResult> results = MergePagedGetAsync<SearchSettledTransactionResult>(UrlOrgLoc + "settlements/", "filter=start_settle_date+eq+'" + startSettleDate + "'+and+end_settle_date+eq+'" + endSettleDate + "'", 1000).Result;
            return new SearchSettledTransactionsResponse()
            {
                results = results.Results
            };
        }

        public virtual ForteResult<Settlement> GetSettlements(string startSettleDate, string endSettleDate)
        {
            // We make one call with pageSize set to 1000
            string query = "filter=start_settle_date+eq+'" + startSettleDate + "'+and+end_settle_date+eq+'" + endSettleDate + "'&orderby=settle_date";
            return MergePagedGetAsync<Settlement>(UrlOrgLoc + "settlements/", query, 1000).Result;
        }

        /// <summary>
        /// No page size is passed, so the request carries no page_size term and uses the server's
        /// default size; later pages are still fetched and merged.
        /// </summary>
        public virtual ForteResult<Settlement> GetSettlement(string referenceId)
        {
            string query = "filter=reference_id+eq+'" + referenceId + "'";
            return MergePagedGetAsync<Settlement>(UrlOrgLoc + "settlements/", query).Result;
        }

        /// <summary>
        /// Like GetDisputesByTransaction, the trn_ prefix is always added, so the id must be bare;
        /// rows come ordered by settle_date.
        /// </summary>
        public virtual ForteResult<Settlement> GetSettlementByTransRef(string transactionID)
        {
            // We make one call with pageSize set to 1000
            string query = "filter=transaction_id+eq+'trn_" + transactionID + "'&orderby=settle_date";
            return MergePagedGetAsync<Settlement>(UrlOrgLoc + "settlements/", query, 1000).Result;
        }

        /// <summary>
        /// Fundings are filtered by effective date, ordered by effective_date and requested with a
        /// page size of 1000.
        /// </summary>
        public virtual ForteResult<Funding> GetFundings(string startEffectiveDate, string endEffectiveDate)
        {
            // We make one call with pageSize set to 1000
            string query = "filter=start_effective_date+eq+'" + startEffectiveDate + "'+and+end_effective_date+eq+'" + endEffectiveDate + "'&orderby=effective_date";
            return MergePagedGetAsync<Funding>(UrlOrgLoc + "fundings/", query, 1000).Result;
        }

        /// <summary>
        /// Uses the organization-level path with fnd_ added to fundingId; no query is sent, so
        /// neither a filter nor a page size is appended, and any page requests carry only
        /// page_index.
        /// </summary>
        public virtual ForteResult<Settlement> GetFundingSettlements(string fundingId) {
            return MergePagedGetAsync<Settlement>(UrlOrg + "fundings/fnd_" + fundingId + "/settlements/").Result;
        }

        /// <summary>
        /// The customer is logged in full, and the optional DebugLogger is handed to PostAsync,
        /// which writes the request to it before sending.
        /// </summary>
        public virtual Customer CreateCustomer(Customer data, DebugLogger logger = null)
        {
            string uri = UrlOrgLoc + "customers/";
            string logInfo = $"CreateCustomer: POST {UrlBase}/{uri}: {JsonConvert.SerializeObject(data)}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PostAsync(uri, data, null, logger));
            responseMessage.Wait();
            return GetResp<Customer>("CreateCustomer", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// A single GET rather than MergePagedGetAsync, so only the first page of matches is
        /// returned.
        /// </summary>
        public virtual ForteResult<Customer> FindCustomer(string customerNumber)
        {
            string uri = UrlOrgLoc + "customers/";
            string query = "filter=customer_id+eq+" + customerNumber;
            string logInfo = $"FindCustomer: GET {UrlBase}/{uri}?{query}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await GetAsync(uri, query));
            responseMessage.Wait();
            return GetResp<ForteResult<Customer>>("FindCustomer", logInfo, responseMessage.Result, true, true);
        }

        public virtual Customer FetchCustomer(string customerToken)
        {
            string uri = UrlOrgLoc + "customers/" + customerToken;
            string logInfo = $"FetchCustomer: GET {UrlBase}/{uri}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await GetAsync(uri));
            responseMessage.Wait();
            return GetResp<Customer>("FetchCustomer", logInfo, responseMessage.Result, true, true);
        }

        /* Returns null if not found */
        public string FindCustomerToken(string customerNumber)
        {
            // Takes the first match's CustomerToken; when several customers share the number, the
            // others are ignored.
            ForteResult<Customer> results = FindCustomer(customerNumber);
            return results.NumberOfResults > 0 ? results.Results[0].CustomerToken : null;
        }

        /// <summary>
        /// A failing status is thrown inside the try and so also passes through the catch. The
        /// catch rewraps every failure, including one raised by .Result, into a plain Exception
        /// whose message comes from the AllExceptionMessages extension.
        /// </summary>
        public virtual string DeleteCustomer(string customerToken)
        {
            try
            {
                string uri = UrlOrgLoc + "customers/" + customerToken;
                string logInfo = $"DeleteCustomer: DELETE {UrlBase}/{uri}";
                _seftLogger.Write(logInfo, false, (Exception)null);
                HttpResponseMessage responseMessage = DeleteAsync(uri).Result;
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new Exception("DeleteCustomer: " + FormatResponse(responseMessage));
                }
                _seftLogger.Write($"Response (DeleteCustomer): {responseMessage}", false, (Exception)null);
                return responseMessage.Content.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("DeleteCustomer: " + ex.AllExceptionMessages());
            }
        }

        /// <summary>
        /// Posts the address to the customer's addresses collection; the path has no trailing
        /// slash.
        /// </summary>
        public Address CreateAddress(string customerToken, Address address)
        {
            string uri = UrlOrgLoc + "customers/" + customerToken + "/addresses";
            string logInfo = $"CreateAddress: POST {UrlBase}/{uri}: {JsonConvert.SerializeObject(address)}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PostAsync(uri, address));
            responseMessage.Wait();
            return GetResp<Address>("CreateAddress", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// address.address_token picks the address to replace, so it must be set; the whole address
        /// object is sent as the PUT body.
        /// </summary>
        public Address UpdateAddress(string customerToken, Address address)
        {
            string uri = UrlOrgLoc + "customers/" + customerToken + "/addresses/" + address.address_token;
            string logInfo = $"UpdateAddress: PUT {UrlBase}/{uri}: {JsonConvert.SerializeObject(address)}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PutAsync(uri, address));
            responseMessage.Wait();
            return GetResp<Address>("UpdateAddress", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// As with transactions, the masked copy is logged and the full pay method is posted.
        /// </summary>
        public PaymentMethod CreatePayMethod(PaymentMethod data)
        {
            string uri = UrlOrgLoc + "paymethods/";
            string logInfo = $"CreatePayMethod: POST {UrlBase}/{uri}: {JsonConvert.SerializeObject(SetPayMethodLogData(data))}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PostAsync(uri, data));
            responseMessage.Wait();
            return GetResp<PaymentMethod>("CreatePayMethod", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// Copies only the five top-level fields listed, then masks card and eCheck details the
        /// same way SetTransactionLogData does.
        /// </summary>
        private PaymentMethod SetPayMethodLogData(PaymentMethod data)
        {
            PaymentMethod logData = new PaymentMethod()
            {
                customer_id = data.customer_id,
                customer_token = data.customer_token,
                label = data.label,
                location_id = data.location_id,
                notes = data.notes
            };

            if (data.card != null)
            {
                logData.card = new Card()
                {
                    account_number = "----",
                    au_code = data.card.au_code,
                    au_description = data.card.au_description,
                    au_updated_date = data.card.au_updated_date,
                    card_type = data.card.card_type,
                    card_verification_value = "---",
                    customer_accounting_code = data.card.customer_accounting_code,
                    expire_month = data.card.expire_month,
                    expire_year = data.card.expire_year,
                    masked_account_number = data.card.masked_account_number,
                    name_on_card = data.card.name_on_card,
                    one_time_token = data.card.one_time_token,
                    procurement_card = data.card.procurement_card,
                    suppress_account_updater = data.card.suppress_account_updater
                };
            }
            if (data.echeck != null)
            {
                logData.echeck = new Echeck()
                {
                    account_holder = data.echeck.account_holder,
                    account_number = "----",
                    account_type = data.echeck.account_type,
                    item_description = data.echeck.item_description,
                    routing_number = data.echeck.routing_number,
                    sec_code = data.echeck.sec_code
                };
            }
            return logData;
        }

        /// <summary>
        /// Sends the CustomerToken object as the PUT body to the pay method's path and decodes the
        /// reply into the response type.
        /// </summary>
        public UpdatePayMethodCustomerTokenResponse UpdatePayMethodCustomerToken(string paymethodToken, CustomerToken data)
        {
            string uri = UrlOrgLoc + "paymethods/" + paymethodToken;
            string logInfo = $"UpdatePayMethodCustomerToken: PUT {UrlBase}/{uri}: {JsonConvert.SerializeObject(data)}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PutAsync(uri, data));
            responseMessage.Wait();
            return GetResp<UpdatePayMethodCustomerTokenResponse>("UpdatePayMethodCustomerToken", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// Follows the DeleteCustomer pattern, but writes no success log line.
        /// </summary>
        public string DeletePayMethod(string payMethodToken)
        {
            try
            {
                string uri = UrlOrgLoc + "paymethods/" + payMethodToken;
                string logInfo = $"DeletePayMethod: DELETE {UrlBase}/{uri}";
                _seftLogger.Write(logInfo, false, (Exception)null);
                HttpResponseMessage responseMessage = DeleteAsync(uri).Result;
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new Exception("DeletePayMethod: " + FormatResponse(responseMessage));
                }
                return responseMessage.Content.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("DeletePayMethod: " + ex.AllExceptionMessages());
            }
        }

        public PaymentMethod FetchPayMethod(string payMethodToken)
        {
            // payMethodToken ex: pm_8595b171-begg-48j6-a345-85b8e5063v9a
            // Returns PaymentMethod
            string uri = UrlOrgLoc + "paymethods/" + payMethodToken;
            string logInfo = $"FetchPayMethod: GET {UrlBase}/{uri}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await GetAsync(uri));
            responseMessage.Wait();
            return GetResp<PaymentMethod>("FetchPayMethod", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// Only the date part of each DateTime reaches the filter because of the yyyy-MM-dd format;
        /// the filter is on pay methods' au_updated_date range.
        /// </summary>
        public ForteResult<CardUpdateInfo> CardUpdateService(DateTime from, DateTime thru)
        {
            // We make one call with pageSize set to 1000
            // Documentation https://sandbox.forte.net/api/documentation/v3/#cardUpdater
            string query = $"filter=start_au_updated_date+eq+'{from:yyyy-MM-dd}'+and+end_au_updated_date+eq+'{thru:yyyy-MM-dd}'";
            return MergePagedGetAsync<CardUpdateInfo>(
              UrlOrgLoc + "paymethods/",
              query,
              1000
              ).Result;
        }

        /// <summary>
        /// Returns silently for a null token or one under 10 characters after trimming. Otherwise
        /// it PUTs a PaymentMethod whose only set value is card.suppress_account_updater, and it
        /// never throws on an HTTP error status: success appends the response to the log line,
        /// while failure logs the status and body as an error.
        /// </summary>
        public void SupressUpdater(string token)
        {
            // Documentation: https://sandbox.forte.net/api/documentation/v2/#PutPayMethods

            token = token?.Trim();
            if ((token == null) || (token.Length < 10))
            {
                return;
            }

            PaymentMethod data = new PaymentMethod()
            {
                card = new Card()
                {
                    suppress_account_updater = true
                }
            };

            string uri = UrlOrgLoc + "paymethods/" + token;
            string logInfo = $"SupressUpdater: PUT {UrlBase}/{uri}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            HttpResponseMessage responseMessage = PutAsync(uri, data).Result;
            string responseError = string.Empty;
            if (responseMessage.IsSuccessStatusCode)
            {
                logInfo += ": " + FormatResponse(responseMessage);
            }
            else
            {
                responseError = FormatResponse(responseMessage);
            }

            _seftLogger.Write(logInfo, !responseMessage.IsSuccessStatusCode, responseError);
        }

        /// <summary>
        /// The caller supplies the whole query; no page size is added, and the path is
        /// organization-level rather than location-level.
        /// </summary>
        public virtual ForteResult<DisputeInfo> GetDisputes(string query)
        {
            return MergePagedGetAsync<DisputeInfo>(UrlOrg + "disputes/", query).Result;
        }

        public virtual DisputeInfo FetchDispute(string disputeId)
        {
            // Documentation https://developer.forte.net/#disputesid-get
            string uri = UrlOrg + "disputes/" + disputeId;
            string logInfo = $"FetchDispute: GET {UrlBase}/{uri}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await GetAsync(uri));
            responseMessage.Wait();
            // do not log full response as it's too big and takes long to deserialize
            return GetResp<DisputeInfo>("FetchDispute", logInfo, responseMessage.Result, true, false);
        }

        /// <summary>
        /// Same contract as GetDisputes: the caller's query, organization-level path and default
        /// page size.
        /// </summary>
        public virtual ForteResult<Document> GetDocuments(string query)
        {
            return MergePagedGetAsync<Document>(UrlOrg + "documents/", query).Result;
        }

        /// <summary>
        /// The body is multipart content from DocumentContent, and the log line shows a placeholder
        /// instead of the file bytes. The stream is read while the request is sent, so it must stay
        /// open until this method returns.
        /// </summary>
        public virtual Document UploadDocument(Document document, Stream data)
        {
            string uri = UrlOrg + "documents/";
            string logInfo = $"UploadDocument: POST {UrlBase}/{uri}: <DocumentContent>";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PostContentAsync(uri, DocumentContent(document, data)));
            responseMessage.Wait();
            return GetResp<Document>("UploadDocument", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// Unlike the other deletes, this reads the response body, logs it and returns it; an error
        /// status is logged before being thrown and is then rewrapped by the catch.
        /// </summary>
        public virtual string DeleteDocument(string documentToken)
        {
            try
            {
                string uri = UrlOrg + "documents/" + documentToken;
                string logInfo = $"DeleteDocument: DELETE {UrlBase}/{uri}";
                _seftLogger.Write(logInfo, false, (Exception)null);
                HttpResponseMessage responseMessage = DeleteAsync(uri).Result;
                if (!responseMessage.IsSuccessStatusCode)
                {
                    string se = FormatResponse(responseMessage);
                    _seftLogger.Write(logInfo, true, se);
                    throw new Exception("ForteService.DeleteDocument: " + se);
                }
                string rm = responseMessage.Content.ReadAsStringAsync().Result;
                _seftLogger.Write("Response (DeleteDocument): " + rm, false, (Exception)null);
                return rm;
            }
            catch (Exception ex)
            {
                throw new Exception("DeleteDocument: " + ex.AllExceptionMessages());
            }
        }

        /// <summary>
        /// data.transaction_id forms the path, so it must be set; the masked copy is logged and the
        /// full object is sent with PUT.
        /// </summary>
        public Transaction VoidTransaction(Transaction data)
        {
            string uri = UrlOrgLoc + "transactions/" + data.transaction_id;
            string logInfo = $"VoidTransaction: PUT {UrlBase}/{uri}: {JsonConvert.SerializeObject(SetTransactionLogData(data))}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PutAsync(uri, data));
            responseMessage.Wait();
            return GetResp<Transaction>("VoidTransaction", logInfo, responseMessage.Result, true, true);
        }

        /// <summary>
        /// PUTs to the transactions collection with no transaction id in the URL; otherwise the
        /// flow matches VoidTransaction.
        /// </summary>
        public Transaction CaptureTransaction(Transaction data)
        {
            string uri = UrlOrgLoc + "transactions";
            string logInfo = $"CaptureTransaction: PUT {UrlBase}/{uri}: {JsonConvert.SerializeObject(SetTransactionLogData(data))}";
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage = Task.Run(async () => await PutAsync(uri, data));
            responseMessage.Wait();
            return GetResp<Transaction>("CaptureTransaction", logInfo, responseMessage.Result, true, true);
        }

        // http helpers
        HttpRequestMessage GenerateRequestMessage(HttpMethod method, string uri, string query = null)
        {
            // string.Join puts exactly one slash between base and path: base "B" and path
            // "organizations/org_1/" give "B/organizations/org_1/".
            UriBuilder uriBuilder = new UriBuilder(string.Join("/", UrlBase, uri));
            if (query != null)
            {
                // Not all special chars are properly escaped by HttpClient
                uriBuilder.Query = query;
            }
            HttpRequestMessage request = new HttpRequestMessage(method, uriBuilder.Uri);

            // A new header is built per request from the current credentials; Encoding.Default is
            // the platform's default encoding, which affects only non-ASCII characters in the id
            // or key.
            request.Headers.Authorization = new AuthenticationHeaderValue(scheme: "Basic",
              parameter: Convert.ToBase64String(Encoding.Default.GetBytes(ApiAccessId + ":" + ApiSecureKey)).Trim());
            // Added under the header name from SetMerchOptions, which the options JSON may have
            // changed.
            request.Headers.Add(OrganizationHeader, OrganizationToken);

            return request;
        }

        // The awaits here and below don't resume on the caller's context: callers block on .Result, so
        // a single-threaded context would wait for itself.
        async Task<HttpResponseMessage> GetAsync(string uri, string query = null)
        {
            HttpRequestMessage request = GenerateRequestMessage(System.Net.Http.HttpMethod.Get, uri, query);
            return await _httpClient.SendAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the SendAsync task without awaiting it, and callers wrap it in Task.Run before
        /// blocking. The optional DebugLogger receives the uri, query and content object before
        /// sending.
        /// </summary>
        Task<HttpResponseMessage> PostAsync<T>(string uri, T value, string query = null, DebugLogger logger = null)
        {
            HttpRequestMessage request = GenerateRequestMessage(HttpMethod.Post, uri, query);
            request.Content = JsonContent(value);
            if (logger != null)
            {
                logger.Write($"PostAsync: uri: '{uri}'  query: '{query}'  value: '{request.Content}'", false);
            }
            return _httpClient.SendAsync(request);
        }

        /// <summary>
        /// Takes ready-made content, which lets UploadDocument send multipart data that JsonContent
        /// cannot produce.
        /// </summary>
        Task<HttpResponseMessage> PostContentAsync(string uri, HttpContent content, string query = null)
        {
            HttpRequestMessage request = GenerateRequestMessage(HttpMethod.Post, uri, query);
            request.Content = content;
            return _httpClient.SendAsync(request);
        }

        /// <summary>
        /// Serializes the value with JsonContent like PostAsync, but has no debug logger hook.
        /// </summary>
        Task<HttpResponseMessage> PutAsync<T>(string uri, T value, string query = null)
        {
            HttpRequestMessage request = GenerateRequestMessage(HttpMethod.Put, uri, query);
            request.Content = JsonContent(value);
            return _httpClient.SendAsync(request);
        }

        async Task<HttpResponseMessage> DeleteAsync(string uri, string query = null)
        {
            HttpRequestMessage request = GenerateRequestMessage(HttpMethod.Delete, uri, query);
            return await _httpClient.SendAsync(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches one list page and, when that is the first of several, fetches and appends the
        /// rest, so the returned ForteResult holds rows from every page. A timeout retries the
        /// whole request with a smaller page size.
        /// </summary>
        async Task<ForteResult<T>> MergePagedGetAsync<T>(string uri, string query = null, int? pageSize = null)
        {
            string logInfo = $"MergePagedGetAsync: GET {UrlBase}/{uri}";
            string fullQuery = query;
            // page_size is added only when a query exists, so a call without a query always uses
            // the server's default size.
            if (query != null)
            {
                if (pageSize != null)
                    fullQuery = $"{fullQuery}&page_size={pageSize}";
                logInfo += "?" + fullQuery;
            }
            _seftLogger.Write(logInfo, false, (Exception)null);
            Task<HttpResponseMessage> responseMessage;
            try
            {
                // Awaiting here lets a cancellation throw inside this try so the catch can react;
                // Task.FromResult then rewraps the response for the code below.
                responseMessage = Task.FromResult(await GetAsync(uri, query: fullQuery).ConfigureAwait(false));
            }
            catch (TaskCanceledException)
            {
                // possible timeout - try reducing pageSize
                if ((pageSize == null) || (pageSize < 51))
                {
                    throw;
                }

                // Only sizes of 51 or more are retried: 1000 becomes 500, 250, 125 and 62, then 31
                // is raised to the floor of 50, and a timeout at 50 or with no size rethrows.
                pageSize /= 2;
                if (pageSize < 50)
                {
                    pageSize = 50;
                }

                // The retry starts from the original query, so the new page_size replaces the old
                // one instead of being added a second time.
                return await MergePagedGetAsync<T>(uri, query, pageSize).ConfigureAwait(false);
            }

            ForteResult<T> deserializedResponse;
            // The error path is taken when the body does not decode into ForteResult<T>; it logs
            // the status and body and throws them in the message.
            try {
                deserializedResponse = await DeserializeResponse<ForteResult<T>>(responseMessage.Result).ConfigureAwait(false);
            }
            catch (Exception) {
                string responseError = FormatResponse(responseMessage.Result);
                _seftLogger.Write("MergePagedGetAsync: " + logInfo, true, responseError);
                throw new Exception("ForteService." + logInfo + ": " + responseError);
            }
            // Only a response reporting PageIndex 0 fans out, so page responses that report their
            // own index fetch nothing further. numPages uses integer division: 2500 results with
            // PageSize 1000 give 2, so page indexes 1 and 2 are requested, and together with page
            // 0 they cover up to 3000 rows.
            if (deserializedResponse.SearchCriteria != null && deserializedResponse.SearchCriteria.PageIndex == 0 && deserializedResponse.NumberOfResults > deserializedResponse.SearchCriteria.PageSize)
            {
                int numPages = deserializedResponse.NumberOfResults / deserializedResponse.SearchCriteria.PageSize;
                foreach (int pageId in Enumerable.Range(1, numPages))
                {
                    // fullQuery already holds any page_size, so each page uses the first page's
                    // size; no pageSize is passed, so a timeout on a later page is rethrown rather
                    // than retried.
                    string pagedQuery = fullQuery == null ? $"page_index={pageId}" : $"{fullQuery}&page_index={pageId}";
                    ForteResult<T> page = await MergePagedGetAsync<T>(uri: uri, query: pagedQuery).ConfigureAwait(false);
                    if (page != null)
                    {
                        // Rows are appended in page order to the first page's list, and the other
                        // fields of the returned object still come from page 0.
                        deserializedResponse.Results.AddRange(page.Results);
                    }
                }
            }
            return deserializedResponse;
        }

        /// <summary>
        /// Uses DataContractJsonSerializer rather than Json.NET, so the contract types are mapped
        /// by that serializer's rules. The body is read as a string first so the optional logger
        /// can show it, and str ?? "" keeps a null from reaching GetBytes.
        /// </summary>
        static async Task<T> DeserializeResponse<T>(HttpResponseMessage responseMessage, DebugLogger logger = null)
        {
            DataContractJsonSerializer dcs = new DataContractJsonSerializer(typeof(T));
            string str = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            var data = dcs.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(str ?? "")));
            if (logger != null)
            {
                logger.Write($"DeserializeResponse: StatusCode: '{responseMessage.StatusCode}'  Content: '{str}'", false);
                logger.Write($"DeserializeResponse: data: '{data}'", false);
            }
            return (T)data;
        }

        /// <summary>
        /// Returns the stream positioned after the written JSON, so a reader must rewind it first.
        /// </summary>
        static Stream StreamObject<T>(T data)
        {
            DataContractJsonSerializer dcs = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream();
            dcs.WriteObject(stream, data);

            return stream;
        }

        /// <summary>
        /// Rewinding to 0 is what lets StreamContent send the JSON; left at the end, the body would
        /// be empty.
        /// </summary>
        static HttpContent JsonContent<T>(T data)
        {
            DataContractJsonSerializer dcs = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream();
            dcs.WriteObject(stream, data);
            stream.Position = 0;
            StreamContent content = new StreamContent(stream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            return content;
        }

        /// <summary>
        /// Builds two parts: the document metadata as JSON, then the file stream named "file" with
        /// document.File as its filename. The file's Content-Type comes from an exact,
        /// case-sensitive match on DocumentType, so "PDF" or "jpg" fall to
        /// application/octet-stream.
        /// </summary>
        static HttpContent DocumentContent(Document document, Stream data)
        {
            MultipartContent content = new MultipartContent();
            HttpContent serializedContent = JsonContent(document);
            serializedContent.Headers.Add("Content-Disposition", "form-data");
            content.Add(serializedContent);
            StreamContent data_content = new StreamContent(data);
            data_content.Headers.Add("Content-Disposition", "form-data; name=\"file\"; filename=\"" + document.File + "\"");
            switch(document.DocumentType)
            {
                case "txt":
                    data_content.Headers.Add("Content-Type", "text/plain");
                    break;
                case "pdf":
                    data_content.Headers.Add("Content-Type", "application/pdf");
                    break;
                case "png":
                    data_content.Headers.Add("Content-Type", "image/png");
                    break;
                case "jpeg":
                    data_content.Headers.Add("Content-Type", "image/jpeg");
                    break;
                case "tiff":
                    data_content.Headers.Add("Content-Type", "image/tiff");
                    break;
                case "bmp":
                    data_content.Headers.Add("Content-Type", "image/bmp");
                    break;
                default:
                    data_content.Headers.Add("Content-Type", "application/octet-stream");
                    break;
            }

            content.Add(data_content);

            return content;
        }

        /// <summary>
        /// Any exception while decoding is logged with the status and body, then either thrown as
        /// "ForteService.&lt;method&gt;: …" or, when throwException is false, swallowed so that
        /// default(TT) is returned; every call in this class passes true. logResponse reads the
        /// body a second time, which works because HttpClient buffers the response by default.
        /// </summary>
        private TT GetResp<TT>(string method, string logInfo, HttpResponseMessage respMsg, bool throwException, bool logResponse)
        {
            try
            {
                TT resp = DeserializeResponse<TT>(respMsg).Result;
                if (logResponse)
                {
                    _seftLogger.Write("Response (" + method + "): " + respMsg.Content.ReadAsStringAsync().Result, false, (Exception)null);
                }
                return resp;
            }
            catch (Exception)
            {
                string responseErrorText = FormatResponse(respMsg);
                _seftLogger.Write(logInfo ?? "", true, responseErrorText);
                if (throwException)
                {
                    throw new Exception("ForteService." + method + ": " + responseErrorText);
                }
            }

            return default(TT);
        }

        /// <summary>
        /// Formats the numeric status, its name and the body, as in "404 NotFound - body text", and
        /// blocks while the body is read.
        /// </summary>
        private string FormatResponse(HttpResponseMessage respMsg)
        {
            return string.Format("{0} {1} - {2}", (int)respMsg.StatusCode, respMsg.StatusCode, respMsg.Content.ReadAsStringAsync().Result);
        }
    }
}
