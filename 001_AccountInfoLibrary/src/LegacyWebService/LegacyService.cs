using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using AccountInfoLibrary;
using Newtonsoft.Json;

namespace LegacyWebService
{
    /// <summary>
    /// The legacy account service; its base URL is read from the environment variable LegacyServiceUrl.
    /// </summary>
    public static class LegacyService
    {
        /// <summary>
        /// The options of the account <paramref name="accountId"/>; null when the service refuses
        /// these credentials for it.
        /// </summary>
        public static AccountInfo.AccountOptions GetAccountOptions(Guid accountId, string user, string passwordEncrypted)
        {
            var reply = Get("GetAccountOptions?accountId=" + accountId, user, passwordEncrypted);
            return reply == null ? null : JsonConvert.DeserializeObject<AccountInfo.AccountOptions>(reply);
        }

        /// <summary>
        /// The ID of the account these credentials sign in to; null when the service refuses them.
        /// </summary>
        public static Guid? GetAccountID(string user, string passwordEncrypted)
        {
            var reply = Get("GetAccountID", user, passwordEncrypted);
            return reply == null ? (Guid?)null : JsonConvert.DeserializeObject<Guid>(reply);
        }

        /// <summary>
        /// The body of the service's reply, or null when it refuses (401, 403, 404); throws on
        /// other failures.
        /// </summary>
        private static string Get(string pathAndQuery, string user, string passwordEncrypted)
        {
            var url = Environment.GetEnvironmentVariable("LegacyServiceUrl");
            if (string.IsNullOrEmpty(url))
                throw new InvalidOperationException("Environment variable LegacyServiceUrl is not set");

            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url + pathAndQuery);
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + passwordEncrypted)));
                var response = client.SendAsync(request).GetAwaiter().GetResult();
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.NotFound)
                    return null;
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }
}
