/*
 * Gathers a snapshot of the local machine's name, current user, domain and IPv4 addresses, and
 * serializes it as a data contract with camel-case member names. GetNodeInfo tries a primary
 * source for each field and falls back to a second source when the first throws or yields null or
 * whitespace. Every failure is swallowed, so a field that cannot be found simply stays null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;


namespace AccountInfoLibrary
{
    [DataContract]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented")]
    public class NodeInfo
    {
        [DataMember(Name = "machineName")]
        public string MachineName { get; set; }

        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "domainName")]
        public string DomainName { get; set; }

        [DataMember(Name = "ipAddresses")]
        public string[] IpAddresses { get; set; }

        /// <summary>
        /// Never throws: each lookup runs in its own try block, so one failing source leaves only
        /// its own field null and the other fields still fill in.
        /// </summary>
        public static NodeInfo GetNodeInfo()
        {
            var result = new NodeInfo();

            try
            {
                result.MachineName = DnsProvider.GetMachineName();
            }
            catch
            {
            }

            if (string.IsNullOrWhiteSpace(result.MachineName))
            {
                try
                {
                    result.MachineName = UserProvider.GetComputerName();
                }
                catch
                {
                }
            }

            try
            {
                result.UserName = UserProvider.GetUserName();
            }
            catch
            {
            }

            if (string.IsNullOrWhiteSpace(result.UserName))
            {
                try
                {
                    result.UserName = Environment.UserName;
                }
                catch
                {
                }
            }

            try
            {
                result.DomainName = UserProvider.GetFullyQualifiedDomainName();
            }
            catch
            {
            }

            if (string.IsNullOrWhiteSpace(result.DomainName))
            {
                try
                {
                    result.DomainName = UserProvider.GetUserDomainName();
                }
                catch
                {
                }
            }

            try
            {
                // Resolves this host's own name to its address list and keeps only InterNetwork
                // (IPv4) entries, so an IPv6-only host yields an empty array, while a failed
                // lookup leaves IpAddresses null.
                var iPHostEntry = Dns.GetHostEntry(Dns.GetHostName());

                result.IpAddresses = iPHostEntry.AddressList.Where(c => c.AddressFamily == AddressFamily.InterNetwork)
                    .Select(c => c.ToString()).ToArray();
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Renders the fields in a brace-delimited "Name = value" form, and String.Concat prints
        /// any null name as empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Concat("{ MachineName = ", this.MachineName));
            sb.Append(String.Concat(", UserName = ", this.UserName, ", DomainName = ", this.DomainName));
            sb.Append(String.Concat(", IpAddresses = ", String.Join(", ", this.IpAddresses), " }"));

            return sb.ToString();
        }
    }
}
