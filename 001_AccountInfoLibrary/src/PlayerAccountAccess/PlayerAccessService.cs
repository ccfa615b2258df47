using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AccountInfoLibrary;
using PlayerAccountAuthorizationSDK;

namespace PlayerAccountAccess
{
    /// <summary>
    /// The player access service. The account's facts come from the account info API
    /// (PlayerAccountAuthorizationSDK): the account's users are its AdminableAccounts and its time
    /// zone is its TimeZone. The service's own base URL is read from the environment variable
    /// PlayerAccessServiceUrl.
    /// </summary>
    public static class PlayerAccessService
    {
        private const string CallerApplication = "AccountInfoLibrary";

        internal static string ServiceUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("PlayerAccessServiceUrl");
                if (string.IsNullOrEmpty(url))
                    throw new InvalidOperationException("Environment variable PlayerAccessServiceUrl is not set");
                return url;
            }
        }

        /// <summary>
        /// The users of the account <paramref name="accountId"/>, asked for with these credentials;
        /// null when the service can't be reached or refuses.
        /// </summary>
        public static List<UserNameAndBusinessName> GetUsersInAccount(Guid accountId, string user, string passwordEncrypted)
        {
            try
            {
                var response = new AccountInfoService()
                    .GetAccountInfo(user, passwordEncrypted, CallerApplication, "GetUsersInAccount", accountId.ToString())
                    .GetAwaiter().GetResult();
                if (!response.Success || response.Data.AdminableAccounts == null)
                    return null;
                return response.Data.AdminableAccounts
                    .Select(a => new UserNameAndBusinessName { username = a.UserName, business_name = a.BusinessName })
                    .ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The time zone of the account whose credentials are stored; null when the service refuses them.
        /// </summary>
        public static TimeZoneInfo GetAccountTimeZone()
        {
            var response = GetPlayerAccountInfoAsync(AccountInfo.UserName, AccountInfo.Password_Encrypted, Timeout.InfiniteTimeSpan, CancellationToken.None)
                .GetAwaiter().GetResult();
            return response.Success ? TimeZoneInfo.FindSystemTimeZoneById(response.Data.TimeZone) : null;
        }

        public static string GetUserImageURL(string folder, string accountId, string file)
        {
            return string.Concat(ServiceUrl, folder, "/", accountId, "/", file);
        }

        /// <summary>
        /// AccountInfoService.GetAccountInfo for these credentials, given up after <paramref name="timeout"/>.
        /// </summary>
        public static async Task<ApiResponse<GetAccountInfoResult>> GetPlayerAccountInfoAsync(string user, string passwordEncrypted, TimeSpan timeout, CancellationToken cancellation)
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(GetApiUrlFromEnvironment.GetApiUrlFromEnvironmentVariables(1));
                client.Timeout = timeout;
                return await new AccountInfoService(client)
                    .GetAccountInfo(user, passwordEncrypted, CallerApplication, "GetAccountInfo", cancellation: cancellation)
                    .ConfigureAwait(false);
            }
        }
    }
}
