using System.Net;

namespace AccountInfoLibrary
{
    internal static class DnsProvider
    {
        /// <summary>
        /// The host name of this machine as DNS knows it.
        /// </summary>
        public static string GetMachineName()
        {
            return Dns.GetHostName();
        }
    }
}
