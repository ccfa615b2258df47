/*
 * Collects hardware identifiers of the local Windows machine through WMI queries and packs them
 * into a NodeKey, and also builds a plain-text hardware report. GetSystemNodeKey calls GetCpuID,
 * GetMacAddresses and GetIPAddresses, each in its own try block, and stores the result in a static
 * field. Later calls return that same instance until ClearNodeCache resets the field. The MAC and
 * IP helpers both query adapters that have a MAC address and whose PNP device ID does not start
 * with ROOT, skip some PCI IDs, then de-duplicate and sort their lists. GetHardwareSummary runs
 * its own queries, ignores the cache, and lets WMI errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;

namespace NodeLockLib
{
    /// <summary>
    /// Functions which identify the local non-virtual node and create an appropriate NodeLockLib.NodeKey.
    /// </summary>
    public static class NodeLocker
    {
        /// <summary>
        /// Cached key shared by every caller in the process; null before the first GetSystemNodeKey
        /// call and again after ClearNodeCache.
        /// </summary>
        static NodeKey _thisNodeKey;

        /// <summary>
        /// Clear node cache.
        /// </summary>
        public static void ClearNodeCache()
        {
            // Setting the field to null makes the next GetSystemNodeKey call run all WMI queries
            // again and store a new instance; objects already handed out keep their old values.
            _thisNodeKey = null;
        }

        /// <summary>
        /// Identify the local non-virtual node and create a NodeLockLib.NodeKey.
        /// Any element that can't be detected is left unset, the other elements are still filled in.
        /// </summary>
        /// <returns></returns>
        public static NodeKey GetSystemNodeKey()
        {
            // A cached key is returned as the same reference, so a change a caller makes to its
            // fields is seen by every later caller.
            if (_thisNodeKey != null)
            {
                return _thisNodeKey;
            }
            
            // we create a node if we don't have one already.
            NodeKey nk = new NodeKey();

            // Each source has its own try block, so an exception in one query still lets the later
            // queries run and fill their fields.
            try
            {
                nk.Motherboard_Key = GetCpuID();
            }
            catch
            {
                // it's ok to have no CPUID
            }
            try
            {
                nk.NIC_MACs = GetMacAddresses();
            }
            catch
            {
                // it's ok to have no detected MAC addresses
            }
            try
            {
                // The IP address list built by GetIPAddresses is what fills HDD_Keys.
                nk.HDD_Keys = GetIPAddresses();
            }
            catch
            {
                // it's ok to have no detected IP addresses
            }
            // The key is cached even when all three lookups failed, so an empty key stays in use
            // until ClearNodeCache is called.
            _thisNodeKey = nk;
            return nk;
        }

        static List<string> GetMacAddresses()
        {
            List<string> tmp = new List<string>();

            // The WQL filter already drops adapters with a null MAC address or a PNPDeviceID
            // starting with ROOT; the checks below narrow the list further in code.
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT MacAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE (MACAddress IS NOT NULL) AND (NOT (PNPDeviceID LIKE 'ROOT%'))").Get())
            {
                if (mo["MacAddress"] != null)
                {
                    // An adapter is kept only when it is marked physical, its PNPDeviceID contains
                    // PCI\VEN and does not contain PCI\VEN_15AD. These Contains checks are
                    // case-sensitive, unlike the upper-cased match in GetIPAddresses.
                    if ((bool)mo["PhysicalAdapter"])
                    {
                        if (((string)mo["PNPDeviceID"]).Contains(@"PCI\VEN"))
                        {
                            if (!((string)mo["PNPDeviceID"]).Contains(@"PCI\VEN_15AD"))
                            {
                                tmp.Add((string)mo["MacAddress"]);
                            }
                        }
                    }
                }
                // Each result object is disposed after its properties are read; an exception
                // thrown earlier in the loop body skips this call.
                mo.Dispose();
            }
            // Example: reads of "BB-01", "AA-02", "BB-01" give ["AA-02", "BB-01"], so repeated
            // calls on unchanged hardware produce the same list in the same order.
            return tmp.Distinct().OrderBy(x => x).ToList(); // have to do distinct() in case there are 2 mac address ports... (and ordering so its always the same)
        }

        static string GetCpuID()
        {
            // Only the first processor with a non-null ProcessorId is used; on a machine with
            // several processors the later ones are never read.
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor").Get())
            {
                if (mo["ProcessorId"] != null)
                {
                    return (string)mo["ProcessorId"];
                }
            }
            // Null when no processor reports an ID; GetSystemNodeKey then leaves Motherboard_Key as null.
            return null;
        }
        
        /// <summary>
        /// Extension method that strips every whitespace character. It loops over each whitespace
        /// char in the input, repeats included, and removes all of that char's occurrences from the
        /// working copy. Example: "a b\tc d" returns "abc d" after the first pass over ' ', '\t'
        /// and ' ' yields "abcd"; null is returned unchanged.
        /// </summary>
        internal static string RemoveWhiteSpace(this string b)
        {
            if (b == null)
            {
                return b;
            }
            string outstring = b;
            foreach (char c in b.Where(char.IsWhiteSpace))
                outstring = outstring.Replace(c.ToString(), "");
            return outstring;
        }

        static List<string> GetIPAddresses()
        {
            List<string> tmp = new List<string>();
                        
            // Uses the same adapter filter as GetMacAddresses, but the PCI ID exclusions below are
            // applied to PNPDeviceID after upper-casing, so lower-case IDs are matched too.
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT IPAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE (MACAddress IS NOT NULL) AND (NOT (PNPDeviceID LIKE 'ROOT%'))").Get())
            {
                object p = mo["PNPDeviceID"];
                // An adapter with a null or non-string PNPDeviceID is not excluded and falls
                // through to the address lookup.
                if (p != null)
                {
                    // we don't want any virtual or VPN network devices.
                    if (p is string)
                    {
                        string pnp = ((string)p).ToUpper();
                        if (pnp.Contains(@"PCI\VEN_15AD") ||
                            pnp.Contains("PCI\\VEN_8086&DEV_27C0") ||        // for some reason, sometimes hyper v ones are addressed by venderID instead, so just add it here.
                            pnp.Contains("PCI\\VEN_8086&DEV_282A"))
                        {
                            // Matching adapters are skipped entirely and add nothing to the list.
                            continue;
                        }
                    }
                }
                string ipString = (string)mo["IPAddress"];
                string devName = null;
                // A ManagementException while reading DeviceID is swallowed so the adapter can
                // still be listed through the fallback below.
                try
                {
                    devName = (string)mo["DeviceID"];
                }
                catch (ManagementException)
                {
                }
                if (string.IsNullOrEmpty(devName))
                {
                    // Fallback lookup: finds IP-enabled configurations with the same
                    // InterfaceIndex and reads DeviceID from the object at each result's __PATH.
                    // If several match, the last one wins; if none match, devName stays empty.
                    foreach (ManagementObject z in new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE InterfaceIndex = " + mo["InterfaceIndex"].ToString() + " AND IPEnabled = True").Get())
                    {
                        devName = (string)new ManagementObject(z["__PATH"].ToString())["DeviceID"];
                    }
                }
                tmp.Add(string.Format("{0} ({1})", ipString, devName));
            }
            // Sorting uses the default string comparer, so order follows the full "address
            // (device)" text and not numeric address order.
            return tmp.Distinct().OrderBy(x => x).ToList(); // have to do distinct() in case there are 2 IP addresses (ordering so its always the same)
        }

        /// <summary>
        /// Derive a summary string of the node's CPUs, network adapters, devices and disks.
        /// </summary>
        public static string GetHardwareSummary()
        {
            // The report has six sections in a fixed order: CPU, NETWORK, DEVICES, ADAPTERS, MAC
            // and disks. Each record opens with a " ----------" line and puts one property on each
            // line; null property values print as an empty value.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("-----: CPU :-----");
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor").Get())
            {
                sb.AppendLine(" ----------");
                sb.AppendFormat(" Name: {0}", mo["Name"]);
                sb.AppendLine();
                sb.AppendFormat(" Caption: {0}", mo["Caption"]);
                sb.AppendLine();
                sb.AppendFormat(" Description: {0}", mo["Description"]);
                sb.AppendLine();
                sb.AppendFormat(" Architecture: {0}", mo["Architecture"]);
                sb.AppendLine();
                sb.AppendFormat(" MaxClockSpeed: {0}", mo["MaxClockSpeed"]);
                sb.AppendLine();
                sb.AppendFormat(" Manufacturer: {0}", mo["Manufacturer"]);
                sb.AppendLine();
                sb.AppendFormat(" Availability: {0}", mo["Availability"]);
                sb.AppendLine();
                sb.AppendFormat(" Device: {0}", mo["DeviceID"]);
                sb.AppendLine();
                sb.AppendFormat(" SystemName: {0}", mo["SystemName"]);
                sb.AppendLine();
                sb.AppendFormat(" Status: {0}", mo["Status"]);
                sb.AppendLine();
            }
            sb.AppendLine("-----: NETWORK :-----");
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT IPAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE (MACAddress IS NOT NULL) AND (NOT (PNPDeviceID LIKE 'ROOT%'))").Get())
            {
                sb.AppendLine(" ----------");
                sb.AppendFormat(" Name: {0}", mo["Name"]);
                sb.AppendLine();
                sb.AppendFormat(" Caption: {0}", mo["Caption"]);
                sb.AppendLine();
                sb.AppendFormat(" Description: {0}", mo["Description"]);
                sb.AppendLine();
                // On OS version 10.0 build 10240 the network section writes " Arch = 32" in place
                // of the adapter's DeviceID line.
                if (Environment.OSVersion.Version.Major == 10 &&
                    Environment.OSVersion.Version.Minor == 0 &&
                    Environment.OSVersion.Version.Build == 10240)
                {
                    sb.AppendLine(" Arch = 32");
                }
                else
                {
                    sb.AppendFormat(" Device: {0}", mo["DeviceID"]);
                }
                sb.AppendLine();
                sb.AppendFormat(" Status: {0}", mo["Status"]);
                sb.AppendLine();
                sb.AppendFormat(" ErrorCode: {0}", mo["ConfigManagerErrorCode"]);
                sb.AppendLine();
                sb.AppendFormat(" Connection: {0}", mo["NetConnectionID"]);
                sb.AppendLine();
                sb.AppendFormat(" Speed: {0}", mo["Speed"]);
                sb.AppendLine();
                sb.AppendFormat(" PnPDevice: {0}", mo["PNPDeviceID"]);
                sb.AppendLine();
                sb.AppendFormat(" Type: {0}", mo["AdapterType"]);
                sb.AppendLine();
            }
            sb.AppendLine("-----: DEVICES :-----");
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity").Get())
            {
                object cleared = mo["ErrorCleared"];
                // Plug-and-play entities are listed unless ErrorCleared is reported as true; a
                // missing value counts as not cleared, so such devices are included.
                if (cleared == null || !(bool)cleared)
                {
                    sb.AppendLine(" ----------");
                    sb.AppendFormat(" Name: {0}", mo["Name"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Caption: {0}", mo["Caption"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Description: {0}", mo["Description"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Manufacturer: {0}", mo["Manufacturer"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Availability: {0}", mo["Availability"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Device: {0}", mo["DeviceID"]);
                    sb.AppendLine();
                    sb.AppendFormat(" SystemName: {0}", mo["SystemName"]);
                    sb.AppendLine();
                    sb.AppendFormat(" ClassGuid: {0}", mo["ClassGuid"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Status: {0}", mo["Status"]);
                    sb.AppendLine();
                    sb.AppendFormat(" ErrorCode: {0}", mo["ConfigManagerErrorCode"]);
                    sb.AppendLine();
                }
            }
            sb.AppendLine("-----: ADAPTERS :-----");
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter").Get())
            {
                // Unlike the NETWORK and MAC sections, this query has no WQL filter, so adapters
                // with ROOT-prefixed PNP IDs are listed as long as a MAC address is present.
                if (mo["MacAddress"] != null)
                {
                    sb.AppendLine(" ----------");
                    sb.AppendFormat(" Name: {0}", mo["Name"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Caption: {0}", mo["Caption"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Product: {0}", mo["ProductName"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Service: {0}", mo["ServiceName"]);
                    sb.AppendLine();
                    sb.AppendFormat(" ErrorCode: {0}", mo["ConfigManagerErrorCode"]);
                    sb.AppendLine();
                    sb.AppendFormat(" MAC: {0}", mo["MacAddress"]);
                    sb.AppendLine();
                    sb.AppendFormat(" PNPDeviceID: {0}", mo["PNPDeviceID"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Type: {0}", mo["AdapterType"]);
                    sb.AppendLine();
                    sb.AppendFormat(" ConnectionStatus: {0}", mo["NetConnectionStatus"]);
                    sb.AppendLine();
                    sb.AppendFormat(" MaxSpeed: {0}", mo["MaxSpeed"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Index: {0}", mo["Index"]);
                    sb.AppendLine();
                    sb.AppendFormat(" GUID: {0}", mo["GUID"]);
                    sb.AppendLine();
                    sb.AppendFormat(" LastReset: {0}", mo["TimeOfLastReset"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Status: {0}", mo["Status"]);
                    sb.AppendLine();
                }
            }
            sb.AppendLine("-----: MAC :-----");
            // Shows the raw PhysicalAdapter flag and PNPDeviceID for the adapters GetMacAddresses
            // starts from, so the report can be compared with the MAC list in the node key.
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT MacAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE (MACAddress IS NOT NULL) AND (NOT (PNPDeviceID LIKE 'ROOT%'))").Get())
            {
                if (mo["MacAddress"] != null)
                {
                    sb.AppendLine(" ----------");
                    sb.AppendFormat(" MAC: {0}", mo["MacAddress"]);
                    sb.AppendLine();
                    sb.AppendFormat(" PNPDeviceID: {0}", mo["PNPDeviceID"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Status: {0}", mo["Status"]);
                    sb.AppendLine();
                    sb.AppendFormat(" Physical: {0}", mo["PhysicalAdapter"]);
                    sb.AppendLine();
                }
            }
            // The disk section's header line is the query text itself, not a "-----:" style title
            // like the other sections.
            sb.AppendLine("SELECT * FROM Win32_DiskDrive");
            foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive").Get())
            {
                sb.AppendLine(" ----------");
                sb.AppendFormat(" Caption: {0}", mo["Caption"]);
                sb.AppendLine();
                sb.AppendFormat(" M/N: {0}", mo["Model"]);
                sb.AppendLine();
                sb.AppendFormat(" Interface: {0}", mo["InterfaceType"]);
                sb.AppendLine();
                sb.AppendFormat(" Device: {0}", mo["DeviceID"]);
                sb.AppendLine();
                sb.AppendFormat(" SN: {0}", mo["SerialNumber"]);
                sb.AppendLine();
                sb.AppendFormat(" Manufacturer: {0}", mo["Manufacturer"]);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deprecated.
        /// </summary>
        [Obsolete("NodeLocker is not responsible for web service calls, use a new interface")]
        public static bool GetNodeLicense(Guid userGuid, out string details)
        {
            // Every call throws, so details is never assigned and no value is returned.
            throw new NotSupportedException("NodeLocker is not responsible for online license requests.");
        }
    }
}
