/*
 * Each test builds a Logger for its own account Guid after emptying that account's folder, logs,
 * calls FlushToDisk, then reads the account's single XML file back as a LogEntryList to check
 * types, fields and order. Entries and Eventually retry because the Logger's timer may be
 * rewriting or uploading that file at the same moment. The upload test joins the stub collection,
 * whose fixture sets LoggingServiceUrl, and clears that variable for a while so that posts fail.
 * Other test classes reuse the internal helpers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using LoggerLibrary;
using SerializeDictionary;
using Xunit;
using static LoggerLibrary.Logger;

namespace Tests
{
    public class LoggerTests
    {
        // Each test logs under its own account, so each has its own folder and file. A Logger's
        // timer keeps flushing its entries until the test process ends.
        internal static Guid Account(int n) => new Guid($"00000005-0000-0000-0000-{n:D12}");

        static string Folder(Guid account) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), account + "\\Logger");

        /// <summary>
        /// The folder is deleted first because a new Logger reloads entries left on disk, and those
        /// would add to every count.
        /// </summary>
        internal static Logger Fresh(Guid account, bool allowUpload = false)
        {
            if (Directory.Exists(Folder(account)))
                Directory.Delete(Folder(account), true);
            return new Logger("LoggerTests", allowUpload, account);
        }

        /// <summary>
        /// The entries in the account's log file, read again while a timer is writing it.
        /// </summary>
        internal static LogEntryList Entries(Guid account)
        {
            // At most 21 attempts, 50 ms apart: the filter lets the exception escape once i
            // reaches 20. A half-written file, or Single finding no file or several files, counts
            // as a failed attempt.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (var reader = File.OpenText(Directory.GetFiles(Folder(account)).Single()))
                        return (LogEntryList)new XmlSerializer(typeof(LogEntryList)).Deserialize(reader);
                }
                catch (Exception) when (i < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// About five seconds of polling. An exception from the condition counts as false, so a
        /// file read mid-write is simply tried again.
        /// </summary>
        internal static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
            {
                try { if (condition()) return true; } catch (Exception) { }
            }
            return false;
        }

        [Fact]
        public void EntriesOfEachLevelAreFlushedToTheAccountsFile_DebugGoesToTheTrace()
        {
            var account = Account(1);
            var logger = Fresh(account);
            logger.LogError("error");
            logger.LogWarning("warning", "details");
            // An explicit UTC time, so the check below shows that the given time is stored rather
            // than the moment of logging.
            logger.LogInformation("information", null, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            logger.LogVerbose(new SerializableDictionary<string, string> { { "key", "value" } });
            logger.LogError(new InvalidOperationException("thrown"));
            logger.LogError("while testing", new Exception("inner"));
            // The listener is attached only around LogDebug, so the trace holds that call's
            // output; it is flushed before it is read.
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            logger.LogDebug("debug text");
            Trace.Listeners.Remove(listener);
            listener.Flush();
            logger.FlushToDisk();

            var entries = Entries(account);
            // Six entries, not seven: the Debug call reaches only the trace.
            Assert.Equal(new[] { LogType.Error, LogType.Warning, LogType.Information, LogType.Verbose, LogType.Error, LogType.Error }, entries.Select(e => e.type).ToArray());
            Assert.Equal("details", entries[1].details);
            // DateTime equality compares ticks only, so converting to UTC is what makes this check
            // work; the expected value's unspecified kind does not matter.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), entries[2].time.ToUniversalTime());
            Assert.Equal("value", entries[3].kvpParams["key"]);
            // An exception on its own is stored as exactly its message. With a text as well, the
            // entry holds both the text and the inner exception's message.
            Assert.Equal("thrown", entries[4].entry);
            Assert.Contains("while testing", entries[5].entry);
            Assert.Contains("inner", entries[5].entry);
            Assert.Contains("debug text", trace.ToString());
            Assert.DoesNotContain(entries, e => e.entry == "debug text");
        }

        [Fact]
        public void EntriesAboveTheLogLevelAreDropped()
        {
            var account = Account(2);
            var logger = Fresh(account);
            // At Warning, the Verbose and Information calls are dropped before they reach the
            // file.
            logger.LogLevel = LogType.Warning;
            logger.LogVerbose("verbose");
            logger.LogInformation("information");
            logger.LogWarning("warning");
            logger.LogError("error");
            logger.FlushToDisk();

            Assert.Equal(new[] { "warning", "error" }, Entries(account).Select(e => e.entry));
        }

        [Fact]
        public void RapidDuplicatesAreCompressedUnlessSwitchedOff()
        {
            var account = Account(3);
            var logger = Fresh(account);
            // Of 12 within a second, the first three and every fifth after the second are kept.
            for (int i = 0; i < 12; i++)
                logger.LogInformation("same");
            logger.CompressDuplicates = false;
            for (int i = 0; i < 12; i++)
                logger.LogInformation("other");
            logger.FlushToDisk();

            var entries = Entries(account);
            // Counting calls from 1, the calls kept are 1, 2, 3, 7 and 12. The 'other' loop ran
            // uncompressed, so all 12 of its calls are kept.
            Assert.Equal(5, entries.Count(e => e.entry == "same"));
            Assert.Equal(new string[] { null, null, null }, entries.Take(3).Select(e => e.details));
            // Call 7, the fourth kept entry, carries details; the first three have none.
            Assert.NotNull(entries[3].details);
            Assert.Equal(12, entries.Count(e => e.entry == "other"));

            // After a second without it, the entry's count starts again: of 7, the first three
            // and the seventh.
            logger.CompressDuplicates = true;
            // More than one second passes, so the count below starts again.
            Thread.Sleep(1100);
            for (int i = 0; i < 7; i++)
                logger.LogInformation("same");
            logger.FlushToDisk();
            // Five from before, plus calls 1, 2, 3 and 7 of this run.
            Assert.Equal(9, Entries(account).Count(e => e.entry == "same"));
        }

        [Fact]
        public void ANewLoggerReloadsTheEntriesLeftOnDisk()
        {
            var account = Account(4);
            var first = Fresh(account);
            first.LogError("before");
            first.FlushToDisk();
            // Built without Fresh, so the first Logger's file stays; this Logger starts from
            // 'before' and adds 'after'.
            var second = new Logger("LoggerTests", false, account);
            second.LogError("after");
            second.FlushToDisk();

            // The first Logger's timer rewrites its own entries; the second's file holds both.
            Assert.True(Eventually(() => Entries(account).Select(e => e.entry).SequenceEqual(new[] { "before", "after" })));
        }
    }

    [Collection("stub")]
    public class LoggerUploadTests
    {
        /// <summary>
        /// Takes the fixture only so that the stub is running and the service URLs are set before
        /// the test starts.
        /// </summary>
        public LoggerUploadTests(ServiceStubFixture stub)
        {
        }

        [Fact]
        public void TheTimerUploadsEntriesWithTheServerOffset_AndKeepsWhatFailedToPost()
        {
            var account = LoggerTests.Account(5);
            var logger = LoggerTests.Fresh(account, allowUpload: true);
            logger.LogError("posted");
            // With upload allowed, the timer posts the entry and the file empties. The post also
            // sets ServerTimeDifference, which is near zero because the stub runs on the same
            // machine.
            Assert.True(LoggerTests.Eventually(() => LoggerTests.Entries(account).Count == 0));
            Assert.InRange(logger.ServerTimeDifference.Value.TotalSeconds, -5, 5);

            var url = Environment.GetEnvironmentVariable("LoggingServiceUrl");
            // Without the URL the post cannot be made, so after the timer has had 1.5 s the entry
            // must still be on disk.
            Environment.SetEnvironmentVariable("LoggingServiceUrl", null);
            try
            {
                logger.LogError("kept");
                Thread.Sleep(1500);
                Assert.Equal("kept", Assert.Single(LoggerTests.Entries(account)).entry);
            }
            finally
            {
                // Restored in finally so that later tests in the stub collection still reach the
                // logging endpoint. The kept entry is then posted on a later tick.
                Environment.SetEnvironmentVariable("LoggingServiceUrl", url);
            }
            Assert.True(LoggerTests.Eventually(() => LoggerTests.Entries(account).Count == 0));
        }
    }
}
