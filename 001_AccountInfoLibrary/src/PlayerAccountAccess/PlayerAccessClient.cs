using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using PlayerAccountAuthorizationSDK;

namespace PlayerAccountAccess
{
    /// <summary>
    /// Client of the player access service (base URL from PlayerAccessServiceUrl).
    /// </summary>
    public class PlayerAccessClient
    {
        private readonly DbRole role;

        private PlayerAccessClient(DbRole role)
        {
            this.role = role;
        }

        /// <summary>
        /// A client that asks the master database when <paramref name="useMasterDb"/> is true.
        /// </summary>
        public static PlayerAccessClient Create(bool useMasterDb)
        {
            return new PlayerAccessClient(useMasterDb ? DbRole.Master : DbRole.Slave);
        }

        /// <summary>
        /// The user's password, encrypted as AccountInfo.EncryptPassword does, in exchange for the
        /// password saved in an older form. Throws when the service refuses.
        /// </summary>
        public string GetPassword(TimeSpan timeout, string user, string savedPassword)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = timeout;
                var request = new HttpRequestMessage(HttpMethod.Get, PlayerAccessService.ServiceUrl + "GetPassword?user=" + Uri.EscapeDataString(user));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + savedPassword)));
                if (role == DbRole.Master)
                    request.Headers.Add(Constants.DbRoleHttpHeaderName, Constants.DbRoleMasterHttpHeaderValue);

                var response = client.SendAsync(request).GetAwaiter().GetResult();
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                    throw new PlayerAccountAuthorizationSdkException($"GetPassword returned HttpStatusCode {(int)response.StatusCode}: {body}");
                return body;
            }
        }
    }
}
