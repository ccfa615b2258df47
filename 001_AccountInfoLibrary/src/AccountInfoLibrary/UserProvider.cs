/*
 * Thin wrappers that read the machine name and the signed-in user's name and Windows domain from
 * Environment, and the machine's DNS domain from the IP stack's global properties, each read
 * afresh on every call.
 */
using System;
using System.Net.NetworkInformation;

namespace AccountInfoLibrary
{
    internal static class UserProvider
    {
        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        public static string GetUserName()
        {
            return Environment.UserName;
        }

        /// <summary>
        /// The DNS domain this machine belongs to.
        /// </summary>
        public static string GetFullyQualifiedDomainName()
        {
            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }

        public static string GetUserDomainName()
        {
            return Environment.UserDomainName;
        }
    }
}
