/*
 * Checks NodeLocker and its data types. GetSystemNodeKey hands back one cached NodeKey until
 * ClearNodeCache is called, and a rebuilt key is a new object that is equal by IsEqualTo. The
 * hardware summary keeps its sections in a fixed order. IsEqualTo and CompareStringLists treat
 * lists as unordered and treat null as unequal. A License survives an XmlSerializer round trip,
 * and GetNodeLicense throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using NodeLockLib;
using Xunit;

namespace Tests
{
    public class NodeLockTests
    {
        [Fact]
        public void SystemNodeKey_IsCachedUntilCleared_AndRebuildsEqual()
        {
            // Cleared first so that the first call builds a key rather than reusing one cached by
            // another test.
            NodeLocker.ClearNodeCache();
            NodeKey key = NodeLocker.GetSystemNodeKey();
            Assert.False(key.IsEmpty);
            // The same reference, so the second call was answered from the cache.
            Assert.Same(key, NodeLocker.GetSystemNodeKey());

            NodeLocker.ClearNodeCache();
            NodeKey again = NodeLocker.GetSystemNodeKey();
            Assert.NotSame(key, again);
            Assert.True(again.IsEqualTo(key));
            Assert.StartsWith("Motherboard: " + key.Motherboard_Key, key.ToString());
            // Each MAC is wrapped in spaces, so MACs A and B give "NICs:  A  B ".
            Assert.Contains("NICs: " + string.Concat(key.NIC_MACs.ConvertAll(m => " " + m + " ")), key.ToString());
        }

        [Fact]
        public void HardwareSummary_ReportsTheKeysAdaptersInItsSections()
        {
            string summary = NodeLocker.GetHardwareSummary();
            int cpu = summary.IndexOf("-----: CPU :-----"), network = summary.IndexOf("-----: NETWORK :-----");
            int mac = summary.IndexOf("-----: MAC :-----"), disks = summary.IndexOf("SELECT * FROM Win32_DiskDrive");
            // IndexOf gives -1 for a missing header, which 0 <= cpu catches. The chain then
            // requires CPU, NETWORK, MAC and the disk query in that order. The summary itself is
            // the failure message.
            Assert.True(0 <= cpu && cpu < network && network < mac && mac < disks, summary);
            Assert.Contains(" Name: ", summary.Substring(cpu, network - cpu));
            foreach (string nic in NodeLocker.GetSystemNodeKey().NIC_MACs)
            {
                // Every MAC in the node key must appear in the MAC section, before the disk query.
                Assert.Contains(" MAC: " + nic, summary.Substring(mac, disks - mac));
            }
        }

        [Fact]
        public void IsEqualTo_NeedsSameMotherboardAndLists_AndNeverMatchesTwoEmptyKeys()
        {
            var key = new NodeKey { Motherboard_Key = "M1", NIC_MACs = new List<string> { "A", "B" }, HDD_Keys = new List<string>() };
            var same = new NodeKey { Motherboard_Key = "M1", NIC_MACs = new List<string> { "B", "A" }, HDD_Keys = new List<string>() };
            // The MAC order differs, but the lists compare as unordered, so the keys match.
            Assert.True(key.IsEqualTo(same));
            Assert.False(key.IsEqualTo(null));
            // Keys with nothing set do not match, not even each other.
            Assert.False(new NodeKey().IsEqualTo(new NodeKey { NIC_MACs = new List<string>() }));

            same.Motherboard_Key = "m1";
            // The motherboard key is compared case-sensitively.
            Assert.False(key.IsEqualTo(same));
            same.Motherboard_Key = "M1";
            same.HDD_Keys = null;
            // A null disk list on one side fails, because CompareStringLists rejects null lists.
            Assert.False(key.IsEqualTo(same));
        }

        [Fact]
        public void CompareStringLists_IgnoresOrder_AndRejectsNullLists()
        {
            Assert.True(NodeKey.CompareStringLists(new List<string> { "a", "b" }, new List<string> { "b", "a" }));
            // Lists of different length fail, and so do lists of equal length with a different
            // member.
            Assert.False(NodeKey.CompareStringLists(new List<string> { "a", "b" }, new List<string> { "a" }));
            Assert.False(NodeKey.CompareStringLists(new List<string> { "a", "b" }, new List<string> { "a", "c" }));
            Assert.False(NodeKey.CompareStringLists(null, new List<string>()));
            Assert.False(NodeKey.CompareStringLists(new List<string>(), null));
            Assert.False(NodeKey.CompareStringLists(null, null));
        }

        [Fact]
        public void License_RoundTripsThroughXml()
        {
            var license = new License
            {
                dateCreatedUTC = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc),
                licenseUntilUTC = new DateTime(2025, 5, 1, 0, 0, 0, DateTimeKind.Utc),
                nodeKey = new NodeKey { Motherboard_Key = "M1", NIC_MACs = new List<string> { "02:00:00:00:00:01" }, HDD_Keys = new List<string> { "10.0.0.5 (2)" } },
                licensedServices = new List<string> { "media", "logging" },
            };
            var serializer = new XmlSerializer(typeof(License));
            var writer = new StringWriter();
            serializer.Serialize(writer, license);
            Assert.Contains("<Motherboard_Key>M1</Motherboard_Key>", writer.ToString());

            // Read back from the written XML as a new object carrying the same values.
            var read = (License)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(license.dateCreatedUTC, read.dateCreatedUTC);
            Assert.Equal(license.licenseUntilUTC, read.licenseUntilUTC);
            Assert.Equal(license.licensedServices, read.licensedServices);
            // Compared with IsEqualTo because the read key is a different instance.
            Assert.True(read.nodeKey.IsEqualTo(license.nodeKey));
        }

        [Fact]
        public void GetNodeLicense_IsNotSupported()
        {
#pragma warning disable 618
            Assert.Throws<NotSupportedException>(() => NodeLocker.GetNodeLicense(Guid.NewGuid(), out _));
#pragma warning restore 618
        }
    }
}
