// Stand-in for WMI's data (part of the System.Management stand-in): the instances of the Win32
// classes the product's code queries, read from this machine's /proc and /sys. A property this
// machine doesn't have reads as null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace System.Management
{
    /// <summary>
    /// Builds the instances of each supported WMI class as property dictionaries read from Linux's
    /// /proc and /sys, which Management.cs then filters and wraps. An instance gets a __PATH built
    /// from its key property when that key is non-null. Property names match without regard to
    /// case, as in WMI. Each call reads the machine again; only the boot time is computed once,
    /// when the class is first used.
    /// </summary>
    static class Machine
    {
        // Clock ticks per second of the times in /proc/<pid>/stat (USER_HZ, 100 on Linux).
        const long ClockTicks = 100;

        static readonly DateTime Boot = DateTime.Now - TimeSpan.FromSeconds(
            double.Parse(Read("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture));

        // CPUID leaf 1 EDX bits, by the names /proc/cpuinfo gives them ("-": reserved).
        static readonly string[] EdxFlags = ("fpu vme de pse tsc msr pae mce cx8 apic - sep mtrr pge mca cmov " +
            "pat pse36 pn clflush - dts acpi mmx fxsr sse sse2 ss ht tm ia64 pbe").Split(' ');

        internal static object Value(IDictionary<string, object> properties, string name)
        {
            return properties.TryGetValue(name, out object value) ? value : null;
        }

        internal static IEnumerable<IDictionary<string, object>> Instances(string className)
        {
            IEnumerable<Dictionary<string, object>> items;
            string key = "DeviceID";
            switch (className.ToLowerInvariant())
            {
                case "win32_processor": items = Processors(); break;
                case "win32_networkadapter": items = Adapters(); break;
                // Win32_NetworkAdapterConfiguration gets the same property set as
                // Win32_NetworkAdapter here, keyed by Index instead of DeviceID, whereas in WMI
                // the two classes carry different properties.
                case "win32_networkadapterconfiguration": items = Adapters(); key = "Index"; break;
                case "win32_pnpentity": items = PnPEntities(); break;
                case "win32_diskdrive": items = Disks(); break;
                // Only LastBootUpTime is filled in for Win32_OperatingSystem, so any other
                // property of it reads null here, unlike WMI, which gives the operating system's
                // full property set.
                case "win32_operatingsystem": items = new[] { Props() }; items.First()["LastBootUpTime"] = ManagementDateTimeConverter.ToDmtfDateTime(Boot); break;
                case "win32_process": items = Processes(); key = "Handle"; break;
                default: throw new ManagementException("Invalid class");
            }
            foreach (var item in items)
            {
                object id = Value(item, key);
                if (id != null)
                {
                    item["__PATH"] = string.Format(id is string ? @"\\{0}\root\cimv2:{1}.{2}=""{3}""" : @"\\{0}\root\cimv2:{1}.{2}={3}",
                        Environment.MachineName, className, key, id);
                }
                yield return item;
            }
        }

        static IEnumerable<Dictionary<string, object>> Processors()
        {
            // /proc/cpuinfo has a block per logical processor; WMI has an instance per socket.
            var sockets = File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(block => block.Split('\n').Select(line => line.Split(new[] { ':' }, 2)).Where(f => f.Length == 2)
                    .GroupBy(f => f[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim()))
                .GroupBy(cpu => Field(cpu, "physical id") ?? "0").ToList();
            for (int i = 0; i < sockets.Count; i++)
            {
                var cpu = sockets[i].First();
                var p = Props();
                p["Name"] = Field(cpu, "model name");
                p["Manufacturer"] = Field(cpu, "vendor_id");
                p["DeviceID"] = "CPU" + i;
                p["SystemName"] = Environment.MachineName;
                // Windows' codes for x86, x64, ARM and ARM64, in the order of the Architecture enum.
                p["Architecture"] = new ushort[] { 0, 9, 5, 12 }[(int)RuntimeInformation.OSArchitecture];
                string khz = Read("/sys/devices/system/cpu/cpu" + (Field(cpu, "processor") ?? "0") + "/cpufreq/cpuinfo_max_freq");
                string mhz = khz != null ? (long.Parse(khz) / 1000).ToString() : Field(cpu, "cpu MHz")?.Split('.')[0];
                p["MaxClockSpeed"] = mhz != null ? (uint?)uint.Parse(mhz) : null;
                if (cpu.ContainsKey("cpu family") && cpu.ContainsKey("flags"))
                {
                    int family = int.Parse(cpu["cpu family"]), model = int.Parse(cpu["model"]), stepping = int.Parse(cpu["stepping"]);
                    p["Caption"] = p["Description"] = string.Format("{0} Family {1} Model {2} Stepping {3}",
                        (string)p["Manufacturer"] == "AuthenticAMD" ? "AMD64" : "Intel64", family, model, stepping);
                    // CPUID leaf 1: the feature bits of EDX, then the signature in EAX.
                    var flags = new HashSet<string>(cpu["flags"].Split(' '));
                    uint edx = 0;
                    for (int bit = 0; bit < 32; bit++)
                    {
                        edx |= flags.Contains(EdxFlags[bit]) ? 1u << bit : 0;
                    }
                    uint eax = (uint)(stepping | (model & 0xF) << 4 | Math.Min(family, 15) << 8 | (model >> 4) << 16 | Math.Max(family - 15, 0) << 20);
                    p["ProcessorId"] = edx.ToString("X8") + eax.ToString("X8");
                }
                yield return p;
            }
        }

        static IEnumerable<Dictionary<string, object>> Adapters()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var dir in Directory.GetDirectories("/sys/class/net").OrderBy(d => int.Parse(Read(d + "/ifindex"))))
            {
                string name = Path.GetFileName(dir);
                uint index = uint.Parse(Read(dir + "/ifindex"));
                string mac = Read(dir + "/address")?.ToUpperInvariant();
                string device = RealPath(dir + "/device"); // none for virtual interfaces
                string driver = device == null ? null : Path.GetFileName(RealPath(device + "/driver"));
                long speed = long.TryParse(Read(dir + "/speed"), out speed) ? speed : -1;
                var addresses = interfaces.Where(i => i.Name == name)
                    .SelectMany(i => i.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()).ToList();
                var p = Props();
                p["Name"] = p["Caption"] = p["NetConnectionID"] = name;
                p["Description"] = p["ProductName"] = p["ServiceName"] = driver;
                p["Index"] = p["InterfaceIndex"] = index;
                p["DeviceID"] = index.ToString(CultureInfo.InvariantCulture);
                // Loopback and tunnels have an all-zero address or none.
                p["MacAddress"] = string.IsNullOrEmpty(mac) || mac.Trim('0', ':').Length == 0 ? null : mac;
                p["PhysicalAdapter"] = device != null;
                p["PNPDeviceID"] = device == null ? @"ROOT\NET\" + index.ToString("D4") : PnPDeviceID(device);
                p["AdapterType"] = Read(dir + "/type") == "1" ? "Ethernet 802.3" : null;
                // Only 2 and 0 occur here, whereas WMI has more NetConnectionStatus values, among
                // them 7 for a disconnected medium.
                p["NetConnectionStatus"] = (ushort)(Read(dir + "/operstate") == "up" ? 2 : 0); // connected, disconnected
                p["Speed"] = p["MaxSpeed"] = speed > 0 ? (ulong?)speed * 1000000 : null;
                // IPAddress is one comma-separated string here, unlike WMI, where
                // Win32_NetworkAdapterConfiguration.IPAddress is an array of strings.
                p["IPAddress"] = addresses.Count > 0 ? string.Join(", ", addresses) : null;
                p["IPEnabled"] = addresses.Count > 0;
                yield return p;
            }
        }

        static IEnumerable<Dictionary<string, object>> PnPEntities()
        {
            var devices = new[] { "/sys/bus/pci/devices", "/sys/bus/usb/devices" }.Where(Directory.Exists).SelectMany(Directory.GetDirectories)
                .Where(d => !d.StartsWith("/sys/bus/usb/") || File.Exists(d + "/idVendor")); // USB devices, not their interfaces
            foreach (var link in devices.OrderBy(d => d))
            {
                string device = RealPath(link);
                var p = Props();
                p["DeviceID"] = p["PNPDeviceID"] = PnPDeviceID(device);
                p["Name"] = p["Caption"] = p["Description"] = Read(device + "/product") ?? Path.GetFileName(RealPath(device + "/driver"));
                p["Manufacturer"] = Read(device + "/manufacturer");
                p["SystemName"] = Environment.MachineName;
                yield return p;
            }
        }

        static IEnumerable<Dictionary<string, object>> Disks()
        {
            int number = 0;
            foreach (var dir in Directory.GetDirectories("/sys/block").OrderBy(d => d))
            {
                string device = RealPath(dir + "/device");
                if (device == null)
                {
                    continue; // loop, ram and zram devices are no drives
                }
                var p = Props();
                p["Caption"] = p["Model"] = Read(device + "/model");
                p["Manufacturer"] = Read(device + "/vendor");
                p["SerialNumber"] = Read(dir + "/serial") ?? Read(device + "/serial");
                p["InterfaceType"] = device.Contains("/usb") ? "USB" : device.Contains("/ata") ? "IDE" : "SCSI";
                p["DeviceID"] = @"\\.\PHYSICALDRIVE" + number++;
                yield return p;
            }
        }

        static IEnumerable<Dictionary<string, object>> Processes()
        {
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                string pid = Path.GetFileName(dir);
                string stat = pid.All(char.IsDigit) ? Read(dir + "/stat") : null;
                if (stat == null)
                {
                    continue; // not a process, or it has ended
                }
                // "pid (name) state ppid ..."; the 22nd field is the start in clock ticks after boot.
                int open = stat.IndexOf('('), close = stat.LastIndexOf(')');
                var fields = stat.Substring(close + 2).Split(' ');
                var p = Props();
                p["Handle"] = pid;
                p["ProcessId"] = uint.Parse(pid);
                p["Name"] = stat.Substring(open + 1, close - open - 1);
                p["ParentProcessId"] = uint.Parse(fields[1]);
                p["CreationDate"] = ManagementDateTimeConverter.ToDmtfDateTime(Boot.AddTicks(long.Parse(fields[19]) * (TimeSpan.TicksPerSecond / ClockTicks)));
                yield return p;
            }
        }

        /// <summary>
        /// Windows' form of the id of the PCI or USB device that a /sys device sits on, e.g.
        /// PCI\VEN_8086&amp;DEV_100E&amp;SUBSYS_001E8086&amp;REV_02\0000:00:03.0.
        /// </summary>
        static string PnPDeviceID(string device)
        {
            for (string d = device; d != null && d.StartsWith("/sys/devices/"); d = Path.GetDirectoryName(d))
            {
                string bus = Path.GetFileName(RealPath(d + "/subsystem"));
                if (bus == "pci")
                {
                    return string.Format(@"PCI\VEN_{0}&DEV_{1}&SUBSYS_{2}{3}&REV_{4}\{5}", Hex(d, "vendor"), Hex(d, "device"),
                        Hex(d, "subsystem_device"), Hex(d, "subsystem_vendor"), Hex(d, "revision"), Path.GetFileName(d)).ToUpperInvariant();
                }
                if (bus == "usb" && File.Exists(d + "/idVendor"))
                {
                    return string.Format(@"USB\VID_{0}&PID_{1}\{2}", Read(d + "/idVendor"), Read(d + "/idProduct"),
                        Read(d + "/serial") ?? Path.GetFileName(d)).ToUpperInvariant();
                }
            }
            return (Path.GetFileName(RealPath(device + "/subsystem")) + @"\" + Path.GetFileName(device)).ToUpperInvariant();
        }

        static string Field(Dictionary<string, string> cpu, string name) => cpu.TryGetValue(name, out string value) ? value : null;

        static string Hex(string dir, string file) => Read(dir + "/" + file)?.Substring(2); // "0x8086"

        static Dictionary<string, object> Props() => new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        static string Read(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        static string RealPath(string path)
        {
            IntPtr resolved = realpath(path, IntPtr.Zero);
            if (resolved == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringAnsi(resolved);
            }
            finally
            {
                free(resolved);
            }
        }

        [DllImport("libc")]
        static extern IntPtr realpath(string path, IntPtr resolvedPath);

        [DllImport("libc")]
        static extern void free(IntPtr pointer);
    }
}
