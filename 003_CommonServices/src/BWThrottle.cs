using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CommonServices
{
    /// <summary>
    /// Samples recorded through NotifyBandwidthUsed are summed over a short trailing window to
    /// estimate the rate, and callers of RequestBandwidthAsync wait while that estimate is above
    /// BandwidthLimit_KBps.
    /// </summary>
    public class BWThrottle
    {
        private List<BandwidthSample> m_TransactionTimes;
        
        private const long k_HalfAssumedRTT_ms = 30;
        
        private bool m_bKBpsCacheInvalid, m_bCacheInvalidOverTime, m_ServerSupportsDownloadProgress;
        public bool OptionsCanSetLimit;
        private double m_BandwidthLimit_KBps;
        private PropertyChangedHandler handler_BandwidthLimitChanged;

        public BWThrottle()
        {
            m_TransactionTimes = new List<BandwidthSample>();
            m_bCacheInvalidOverTime = true;
            // Infinity means no limit, so RequestBandwidthAsync returns at once and
            // GetSuggestedChunkSize takes the capped branch.
            BandwidthLimit_KBps = double.PositiveInfinity;
            OptionsCanSetLimit = true;
            ServerSupportsDownloadProgress = false;
        }

        private bool HasTransactionEvents
        {
            get { return m_TransactionTimes.Count > 0; }
        }

        public double BandwidthLimit_KBps
        {
            get { return m_BandwidthLimit_KBps; }
            set
            {
                if (m_BandwidthLimit_KBps != value)
                {
                    // A zero limit is stored as 1 so that waiters are not blocked forever by any
                    // positive rate.
                    if (value == 0)
                    {
                        m_BandwidthLimit_KBps = 1;
                    }
                    else
                    {
                        // The sample history is discarded only when the limit moves away from
                        // exactly 20.
                        if (m_BandwidthLimit_KBps == 20)
                        {
                            lock (m_TransactionTimes)
                            {
                                m_TransactionTimes.Clear();
                            }
                        }
                        m_BandwidthLimit_KBps = value;
                    }
                    // Listeners are told only when the value differs from the stored one,
                    // including when 0 is stored as 1.
                    if (handler_BandwidthLimitChanged != null)
                    {
                        handler_BandwidthLimitChanged("BandwidthLimit_KBps");
                    }
                }
            }
        }
        public delegate void PropertyChangedHandler(string propertyName);

        public event PropertyChangedHandler PropertyChanged
        {
            add
            {
                PropertyChangedHandler handler_local;
                PropertyChangedHandler handler_local_copy;
                // Lock-free update: retry until no other thread has swapped the delegate between
                // the read and the CompareExchange.
                do
                {
                    handler_local = handler_BandwidthLimitChanged;
                    // We want to update the value if it is still equal to the one we located above.
                    handler_local_copy = System.Threading.Interlocked.CompareExchange(ref handler_BandwidthLimitChanged, handler_local + value, handler_local);
                    // Keep repeating until we're sucessful.
                } while (handler_local != handler_local_copy);
            }
            remove
            {
                PropertyChangedHandler handler_local;
                PropertyChangedHandler handler_local_copy;
                do
                {
                    handler_local = handler_BandwidthLimitChanged;
                    // We want to update the value if it is still equal to the one we located above.
                    handler_local_copy = System.Threading.Interlocked.CompareExchange(ref handler_BandwidthLimitChanged, handler_local - value, handler_local);
                    // Keep repeating until we're sucessful.
                } while (handler_local != handler_local_copy);
            }
        }
        
        private struct BandwidthSample
        {
            public long Timestamp;
            public double KBTransferred;
        };

        private double m_CurrentBandwidth_KBps;
        //Estimates the current bandwidth being consumed as a global value (KBps)
        public double CurrentBandwidth_KBps
        {
            get
            {
                // Pruning first keeps expired samples out of the sum below.
                DeleteOldEvents();
                //calculate here
                if (m_bKBpsCacheInvalid || m_bCacheInvalidOverTime || HasTransactionEvents)
                {
                    double BandwidthAccumulation = 0;
                    long EarliestTimestamp = DateTime.MaxValue.Ticks;
                    lock (m_TransactionTimes)
                    {
                        foreach (BandwidthSample TransactionEvent in m_TransactionTimes)
                        {
                            BandwidthAccumulation += TransactionEvent.KBTransferred;
                            if (TransactionEvent.Timestamp < EarliestTimestamp) { EarliestTimestamp = TransactionEvent.Timestamp; }
                        }
                    }
                    // The elapsed time is at least one tick, so a sample taken in the same tick gives
                    // a finite rate; with no samples the start stays at DateTime.MaxValue, and the
                    // result is 0.
                    TimeSpan TempTimeSpan = new TimeSpan(Math.Max(1, DateTime.Now.Ticks - EarliestTimestamp));
                    double assumedTransferTime_s = TempTimeSpan.TotalSeconds;
                    // Dividing by seconds gives KB per second, so 5 KB over 2 ms gives 2500.
                    m_CurrentBandwidth_KBps = BandwidthAccumulation / assumedTransferTime_s;
                    m_bKBpsCacheInvalid = false;
                }
                return m_CurrentBandwidth_KBps;
            }
        }
        public int GetSuggestedChunkSize()
        {
            double KBPerMS = CurrentBandwidth_KBps / 1000.0;
            // Chunk size grows with the base-20 logarithm of the rate. For example, 400000 gives
            // 400 per ms, log20(400) = 2, and 2 * 128 = 256. Below 20 per ms it stays 128.
            int SuggestedSize = (int)Math.Max(1, Math.Min(1024 * 1024 * 10, Math.Floor(Math.Log(KBPerMS) / Math.Log(20.0)))) * 128;
            if (double.IsInfinity(BandwidthLimit_KBps))
            {
                return Math.Min(50 * 256, SuggestedSize);
            }
            else
            {
                // With a limit set, the size is a fixed share of it. A limit of 100 gives 100 *
                // 256 * 1024 / 100 = 262144.
                return (int)(BandwidthLimit_KBps * 256 * 1024 / 100);
            }
        }
        public async Task RequestBandwidthAsync(double kBRequested, CancellationToken cancellationToken)
        {
            while (CurrentBandwidth_KBps > BandwidthLimit_KBps)
            {
                // Polls every 250 ms. Cancelling the token throws TaskCanceledException out of the
                // wait.
                await Task.Delay(250, cancellationToken);
            }
        }
        public void NotifyBandwidthUsed(double kBTransferred)
        {
            lock (m_TransactionTimes)
            {
                m_TransactionTimes.Add(new BandwidthSample { Timestamp = DateTime.Now.Ticks, KBTransferred = kBTransferred });
            }
        }
        public bool ServerSupportsDownloadProgress
        {
            get { return m_ServerSupportsDownloadProgress; }
            set { m_ServerSupportsDownloadProgress = value; }
        }
        private void DeleteOldEvents()
        {
            // The constant is in milliseconds and the timestamps in ticks (100 ns), so it is
            // converted: samples older than 30 ms fall out of the window.
            long CutoffTimestamp = DateTime.Now.Ticks - k_HalfAssumedRTT_ms * TimeSpan.TicksPerMillisecond;
            int NumberDeleted = 0;
            lock (m_TransactionTimes)
            {
                NumberDeleted = m_TransactionTimes.RemoveAll(TransactionEvent => CutoffTimestamp >= TransactionEvent.Timestamp);
            }
            // Removing samples marks both caches stale. When nothing is removed, only the per-call
            // flag is cleared, and the over-time flag keeps its value.
            if (NumberDeleted > 0)
            {
                m_bKBpsCacheInvalid = true;
                m_bCacheInvalidOverTime = true;
            }
            else
            {
                m_bKBpsCacheInvalid = false;
            }
        }
    }
}
