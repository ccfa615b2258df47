/*
 * Fetches account information from a remote HTTP service and wraps the reply in an ApiResponse.
 * Each instance keeps one HttpClient and a database role, supplied by the caller or created with a
 * base address from GetApiUrlFromEnvironment. The credential overload builds a GET with query
 * parameters and a Basic Authorization header, adding a role header for Master, then checks the
 * status code and content type before filling the result. The Guid overload reads credentials from
 * environment variables and delegates to it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayerAccountAuthorizationSDK
{
    public class AccountInfoService
    {
        private readonly HttpClient accountInfoClient;
        /// <summary>
        /// Only Master changes requests: it adds the Constants.DbRoleHttpHeaderName header. The
        /// default, Slave, sends no role header.
        /// </summary>
        private readonly DbRole role;

        /// <summary>
        /// The request path is relative, so the injected client must already have a BaseAddress.
        /// </summary>
        public AccountInfoService(HttpClient accountInfoClient, DbRole role = DbRole.Slave)
        {
            this.accountInfoClient = accountInfoClient;
            this.role = role;
        }

        public AccountInfoService(DbRole role = DbRole.Slave)
        {
            this.role = role;
            this.accountInfoClient = new HttpClient();
            accountInfoClient.BaseAddress = new Uri(GetApiUrlFromEnvironment.GetApiUrlFromEnvironmentVariables(1));
        }

        public async Task<ApiResponse<GetAccountInfoResult>> GetAccountInfo(
            string authUserName, string authPassword, string callerApplication, string callerPurpose, string inquireUserOrGuid = null, bool includeFeatureHistory = false, CancellationToken cancellation = default)
        {
            // A null or empty value is sent as the literal user parameter "Nothing".
            if (string.IsNullOrEmpty(inquireUserOrGuid))
            {
                inquireUserOrGuid = @"Nothing";
            }

            // Values are URL-encoded, so characters such as & or # in a name or caller field stay
            // inside their own parameter.
            var requestMessage = new HttpRequestMessage(
                HttpMethod.Get,
                $@"GetAccountInfo?user={Uri.EscapeDataString(inquireUserOrGuid)}&includeFeatureHistory={includeFeatureHistory}&callerApplication={Uri.EscapeDataString(callerApplication)}&callerPurpose={Uri.EscapeDataString(callerPurpose)}");

            // Credentials are joined as "user:password", ASCII-encoded and Base64-encoded, e.g.
            // "a:b" becomes "YTpi". Non-ASCII characters are encoded as '?'.
            requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                @"Basic",
                Convert.ToBase64String(Encoding.ASCII.GetBytes($@"{authUserName}:{authPassword}")));

            if (this.role == DbRole.Master)
            {
                requestMessage.Headers.Add(Constants.DbRoleHttpHeaderName, Constants.DbRoleMasterHttpHeaderValue);
            }

            var response = await accountInfoClient.SendAsync(requestMessage, cancellation).ConfigureAwait(false);
            var rawContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // A 404 throws before the result is built, so callers never receive an ApiResponse for
            // it.
            if ((int)response.StatusCode == (int)HttpStatusCode.NotFound)
            {
                throw new PlayerAccountAuthorizationSdkException($@"User {authUserName} not found");
            }

            var result = new ApiResponse<GetAccountInfoResult>();

            // Success is true only for 2xx statuses.
            result.Success = response.IsSuccessStatusCode;
            result.StatusCode = response.StatusCode;
            // The check applies to success and failure alike. MediaType excludes parameters, so
            // "application/json; charset=utf-8" passes, while an HTML or plain-text body throws
            // with the status and raw body.
            if (response.Content.Headers.ContentType?.MediaType != @"application/json")
            {
                throw new PlayerAccountAuthorizationSdkException($@"Http call returned HttpStatusCode : {(int)response.StatusCode}. Username= {authUserName}. ResponseContent= {rawContent}.");
            }

            // On failure the raw body is returned as ErrorMessage, with the reply's errorId when
            // ErrorId knows it, and Data stays default; only successful JSON bodies are deserialized.
            if (!result.Success)
            {
                result.ErrorMessage = rawContent;
                ErrorId errorId;
                // Enum.TryParse also accepts numeric strings, so IsDefined rejects ones outside
                // the enum: "999" parses but leaves ErrorId null. A non-object JSON body yields
                // null and fails TryParse. A body that is not valid JSON makes JToken.Parse throw.
                if (Enum.TryParse((JToken.Parse(rawContent) as JObject)?["errorId"]?.ToString(), out errorId) && Enum.IsDefined(typeof(ErrorId), errorId))
                {
                    result.ErrorId = errorId;
                }
                return result;
            }
            result.Data = JsonConvert.DeserializeObject<GetAccountInfoResult>(rawContent);
            return result;
        }

        /// <summary>
        /// Credentials come from the Authorization_Username and Authorization_Password environment
        /// variables, and a missing or empty one throws before any request is sent.
        /// </summary>
        public async Task<ApiResponse<GetAccountInfoResult>> GetAccountInfo(
            Guid userGuid, string callerApplication, string callerPurpose, bool includeFeatureHistory = false, CancellationToken cancellation = default)
        {
            var authUserName = Environment.GetEnvironmentVariable(@"Authorization_Username");
            if (string.IsNullOrEmpty(authUserName))
            {
                throw new PlayerAccountAuthorizationSdkException(@"Environment variable Authorization_Username is not set");
            }

            var authPassword = Environment.GetEnvironmentVariable(@"Authorization_Password");
            if (string.IsNullOrEmpty(authPassword))
            {
                throw new PlayerAccountAuthorizationSdkException(@"Environment variable Authorization_Password is not set");
            }

            // Guid.ToString() gives the hyphenated lowercase form, which is sent as the user
            // parameter.
            return await this.GetAccountInfo(authUserName, authPassword, callerApplication, callerPurpose, userGuid.ToString(), includeFeatureHistory, cancellation);
        }
    }

    /// <summary>
    /// On success Data is set and ErrorMessage and ErrorId stay null. On failure ErrorMessage holds
    /// the raw body and Data stays default.
    /// </summary>
    public class ApiResponse<T>
    {
        public bool Success
        {
            get; set;
        }

        public HttpStatusCode StatusCode
        {
            get; set;
        }

        public T Data
        {
            get; set;
        }

        public string ErrorMessage
        {
            get; set;
        }

        /// <summary>
        /// Null on success and whenever the reply carries no errorId defined in ErrorId.
        /// </summary>
        public ErrorId? ErrorId
        {
            get; set;
        }
    }
}
