using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NodeLockLib;

namespace Examples
{
    /// <summary>
    /// nodelock &lt;licensed until, e.g. 2030-01-01&gt; [service…]: this machine's node key, whether a key
    /// built again after ClearNodeCache is equal to it, the XML of a licence holding the key, and
    /// the hardware summary.
    /// </summary>
    public static class NodeLockExample
    {
        public static int Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Examples.exe nodelock <licensed until> [service...]");
                return 2;
            }
            NodeKey key = NodeLocker.GetSystemNodeKey();
            Console.WriteLine("-----: NODE KEY :-----");
            Console.WriteLine(key);
            NodeLocker.ClearNodeCache();
            NodeKey again = NodeLocker.GetSystemNodeKey();
            Console.WriteLine("Key built again after ClearNodeCache: " + (again.IsEqualTo(key) ? "equal" : "not equal"));

            var license = new License
            {
                dateCreatedUTC = DateTime.UtcNow,
                nodeKey = key,
                licenseUntilUTC = DateTime.Parse(args[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                licensedServices = args.Skip(1).ToList(),
            };
            var writer = new StringWriter();
            new XmlSerializer(typeof(License)).Serialize(writer, license);
            Console.WriteLine("-----: LICENSE :-----");
            Console.WriteLine(writer);
            Console.WriteLine(NodeLocker.GetHardwareSummary());
            return 0;
        }
    }
}
