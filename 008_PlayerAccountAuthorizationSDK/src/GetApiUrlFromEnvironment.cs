using System;

namespace PlayerAccountAuthorizationSDK
{
    public static class GetApiUrlFromEnvironment
    {
        /// <summary>
        /// The base URL of service number <paramref name="service"/>, read from the environment
        /// variable PlayerAccountApiUrl_&lt;service&gt; (1 is the account info API).
        /// </summary>
        public static string GetApiUrlFromEnvironmentVariables(int service)
        {
            var name = "PlayerAccountApiUrl_" + service;
            var url = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(url))
            {
                throw new PlayerAccountAuthorizationSdkException($"Environment variable {name} is not set");
            }
            return url;
        }
    }
}
