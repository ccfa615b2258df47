/*
 * The entry point hands the remaining arguments to the Run of the example named by the first
 * argument and returns that Run's exit code. A missing or unknown part name prints to standard
 * error and returns 2, the same usage code the examples use.
 */
using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// Runs one library's example: Examples.exe &lt;part&gt; &lt;args…&gt;.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Examples.exe <part> <args...>");
                return 2;
            }
            // Skip(1) drops the part name, so each example sees its own arguments from index 0. A
            // lone part name gives an empty array.
            var rest = args.Skip(1).ToArray();
            // A string switch matches ordinally and case-sensitively, so Logger with a capital
            // letter counts as unknown.
            switch (args[0])
            {
                case "settings": return SettingsExample.Run(rest);
                case "account-info": return AccountInfoExample.Run(rest);
                case "account": return AccountExample.Run(rest);
                case "nodeinfo": return NodeInfoExample.Run(rest);
                case "logger": return LoggerExample.Run(rest);
                case "single": return SingleInstanceExample.Run(rest);
                case "install": return InstallExample.Run(rest);
                case "nodelock": return NodeLockExample.Run(rest);
                case "throttle": return ThrottleExample.Run(rest);
                case "media": return MediaExample.Run(rest);
                case "unc": return UncExample.Run(rest);
                default:
                    Console.Error.WriteLine("unknown part: " + args[0]);
                    return 2;
            }
        }
    }
}
