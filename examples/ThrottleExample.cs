/*
 * Measures BWThrottle by pushing a number of equal chunks through it. Each chunk first waits on
 * RequestBandwidthAsync and then reports the same amount as used, so the total time shows how the
 * throttle paces requests at the chosen limit. The run prints change notices, elapsed time, the
 * achieved rate and the suggested chunk size.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using CommonServices;

namespace Examples
{
    /// <summary>
    /// throttle &lt;limitKBps&gt; &lt;chunkKB&gt; &lt;chunks&gt;: sends the chunks through BWThrottle and prints the
    /// elapsed time and the measured rate.
    /// </summary>
    public static class ThrottleExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: throttle <limitKBps> <chunkKB> <chunks>");
                return 2;
            }
            // The limit and chunk size are parsed with the invariant culture, so a dot is the
            // decimal separator. The chunk count uses the current culture.
            double limit = double.Parse(args[0], CultureInfo.InvariantCulture);
            double chunkKB = double.Parse(args[1], CultureInfo.InvariantCulture);
            int chunks = int.Parse(args[2]);

            var throttle = new BWThrottle();
            // The handler is subscribed before the limit is set, so any notice raised by that
            // assignment is printed.
            throttle.PropertyChanged += name => Console.WriteLine("changed: " + name);
            throttle.BandwidthLimit_KBps = limit;
            Console.WriteLine("limit: " + throttle.BandwidthLimit_KBps + " KB/s");
            var watch = Stopwatch.StartNew();
            for (int i = 0; i < chunks; i++)
            {
                // Wait blocks this thread. For every chunk, the request comes before the report of
                // use, and both carry the same amount.
                throttle.RequestBandwidthAsync(chunkKB, CancellationToken.None).Wait();
                throttle.NotifyBandwidthUsed(chunkKB);
            }
            watch.Stop();
            Console.WriteLine("sent: " + chunks * chunkKB + " KB in " + chunks + " chunks");
            Console.WriteLine("elapsed: " + watch.Elapsed.TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture) + " s");
            // The rate is total KB over elapsed seconds: 10 chunks of 64 KB in 6.4 s gives 100.0
            // KB/s. Zero chunks give NaN.
            Console.WriteLine("rate: " + (chunks * chunkKB / watch.Elapsed.TotalSeconds).ToString("0.0", CultureInfo.InvariantCulture) + " KB/s");
            Console.WriteLine("suggested chunk size: " + throttle.GetSuggestedChunkSize());
            return 0;
        }
    }
}
