/*
 * Calls the payment service's REST API over HttpClient with JSON bodies. TestLoginAsync must
 * succeed before any API method is called, because GenerateRequestMessage builds the Authorization
 * header from the cached login response. It logs in again only once the cached expiry time has
 * passed. Each API method builds a resource path from the login username and the payer id, then
 * posts the serialized message through PostAsync, and DeserializeResponse awaits the reply and
 * parses its body into the result type. Base addresses come from the app settings when present;
 * otherwise UseTestServer picks between the test and live constants.
 */
using System;
using System.Configuration;
using PaymentProcessing.IntegraPay.Contracts;
using System.Net.Http;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace PaymentProcessing.IntegraPay.Rest
{
    internal class IntegraPayRestService
    {
        #region Constructor

        public IntegraPayRestService(string username, string password, HttpClient client)
        {
            _LoginRequest = new LoginRequest { Username = username, Password = password };
            _httpClient = client;
        }

        /// <summary>
        /// Creates a new HttpClient for each service instance built this way.
        /// </summary>
        public IntegraPayRestService(string username, string password)
            : this(username, password, new HttpClient())
        { }
        #endregion

        #region Private Fields

        private const string URL_TEST = "https://sandbox.rest.paymentsapi.io/";
        private const string URL_LIVE = "https://rest.paymentsapi.io/";
        private const string AUTH_URL_TEST = "https://sandbox.auth.paymentsapi.io/login";
        private const string AUTH_URL_LIVE = "https://auth.paymentsapi.io/login";

        private HttpClient _httpClient;
        /// <summary>
        /// MinValue means there is no valid token, so the first TestLoginAsync always logs in.
        /// </summary>
        private DateTime _AccessExpires = DateTime.MinValue;
        private readonly LoginRequest _LoginRequest;
        private LoginResponse _LoginResponse;
        #endregion

        #region Public Fields

        public bool UseTestServer { get; set; }

        /// <summary>
        /// The app setting wins whenever it is present; UseTestServer only matters when the setting
        /// is absent.
        /// </summary>
        protected string UrlBase { get { return ConfigurationManager.AppSettings["IntegraPayRestUrl"] ?? (UseTestServer ? URL_TEST : URL_LIVE); } }
        #endregion

        #region API Methods

        public Task<CardTransactionResult> CreateTransaction(string payerId, StoredCardTransaction data)
        {
            // The login username serves as the business segment: username B and payer P give
            // businesses/B/payers/P/transactions/card.
            var resource = string.Format("businesses/{0}/payers/{1}/transactions/card", _LoginRequest.Username, payerId);
            return DeserializeResponse<CardTransactionResult>(PostAsync(resource, data));
        }

        public Task<SchedulePaymentResponse> SchedulePayment(string payerId, SchedulePayment data)
        {
            var resource = string.Format("businesses/{0}/payers/{1}/schedules/payments", _LoginRequest.Username, payerId);
            return DeserializeResponse<SchedulePaymentResponse>(PostAsync(resource, data));
        }

        public Task AcknowledgeStatusChange(StatusAcknowledge data)
        {
            // Returns the raw response task without reading or parsing its body.
            return PostAsync(string.Format("businesses/{0}/transactions/new", _LoginRequest.Username), data);
        }
        #endregion

        #region Private Methods

        public async Task<bool> TestLoginAsync()
        {
            // Skips the network call while the cached expiry still lies in the future.
            if (_AccessExpires > DateTime.UtcNow)
                return true;

            try
            {
                // Captured before the request, so the expiry is counted from send time: ExpiresIn
                // 3600 with a send at 10:00:00 gives 11:00:00 even if the reply arrives later.
                var requestTime = DateTime.UtcNow;
                _LoginResponse = await LoginAsync(_LoginRequest);
                _AccessExpires = requestTime.AddSeconds(_LoginResponse.ExpiresIn);
            }
            catch (Exception)
            {
                // Clearing both fields before rethrowing forces a fresh login on the next call.
                _AccessExpires = DateTime.MinValue;
                _LoginResponse = null;

                throw;
            }

            return true;
        }

        private Task<LoginResponse> LoginAsync(LoginRequest request)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, ConfigurationManager.AppSettings["IntegraPayAuthUrl"] ?? (UseTestServer ? AUTH_URL_TEST : AUTH_URL_LIVE));
            message.Content = JsonContent(request);
            return DeserializeResponse<LoginResponse>(_httpClient.SendAsync(message));
        }
        
        private HttpRequestMessage GenerateRequestMessage(HttpMethod method, string uri, string query = null)
        {
            // Trimming the base's trailing slash before joining leaves exactly one separator: a
            // base ending in / plus businesses/B gives base/businesses/B.
            var builder = new UriBuilder(String.Join("/", UrlBase.TrimEnd('/'), uri));
            if (query != null)
                builder.Query = query;

            return new HttpRequestMessage(method, builder.Uri)
            {
                Headers = { Authorization = new AuthenticationHeaderValue(_LoginResponse.TokenType, _LoginResponse.AccessToken) }
            };
        }

        private async Task<HttpResponseMessage> GetAsync(string uri, string query = null)
        {
            var message = GenerateRequestMessage(HttpMethod.Get, uri, query);
            return await _httpClient.SendAsync(message);
        }

        private Task<HttpResponseMessage> PostAsync<T>(string uri, T value, string query = null)
        {
            var message = GenerateRequestMessage(HttpMethod.Post, uri, query);
            message.Content = JsonContent(value);
            return _httpClient.SendAsync(message);
        }

        private Task<HttpResponseMessage> PostContentAsync(string uri, HttpContent content, string query = null)
        {
            var message = GenerateRequestMessage(HttpMethod.Post, uri, query);
            message.Content = content;
            return _httpClient.SendAsync(message);
        }

        private Task<HttpResponseMessage> PutAsync<T>(string uri, T value, string query = null)
        {
            var message = GenerateRequestMessage(HttpMethod.Put, uri, query);
            message.Content = JsonContent(value);
            return _httpClient.SendAsync(message);
        }

        private async Task<HttpResponseMessage> DeleteAsync(string uri, string query = null)
        {
            var message = GenerateRequestMessage(HttpMethod.Delete, uri, query);
            return await _httpClient.SendAsync(message);
        }

        private static async Task<T> DeserializeResponse<T>(Task<HttpResponseMessage> responseMessage)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            var content = await (await responseMessage).Content.ReadAsStringAsync();

            // The body is re-encoded as UTF-8 bytes because DataContractJsonSerializer reads from
            // a stream, not a string.
            return (T)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(content ?? "")));
        }

        private static HttpContent JsonContent<T>(T data)
        {
            var jsonDataContractSerializer = new DataContractJsonSerializer(typeof(T));
            var stream = new MemoryStream();

            jsonDataContractSerializer.WriteObject(stream, data);
            // WriteObject leaves the stream position at the end, so without this rewind
            // StreamContent would send an empty body.
            stream.Position = 0;
            var streamContent = new StreamContent(stream);
            streamContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

            return streamContent;
        }
        #endregion
    }
}
