/*
 * Tests the common services. It covers BWThrottle's holding back of requests and its chunk-size
 * suggestions, UNCAccess copying and listing files as another user in throwaway temp folders, and
 * XML round trips and cloning of the playlist models. MediaServiceTests calls PlayerWebSvc against
 * the stub service of the "stub" collection. TimeRequest reports some usage, waits, then times how
 * long a 1 KB request is held. NewFolder and Names give each file test a fresh folder tree and a
 * sorted list of file names to compare.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CommonServices;
using CommonServices.Models;
using Xunit;

namespace Tests
{
    public class CommonServicesTests
    {
        /// <summary>
        /// Usage of sentKB reported ageMs before the request sets the rate the throttle sees.
        /// </summary>
        static TimeSpan TimeRequest(BWThrottle throttle, double sentKB, int ageMs)
        {
            throttle.NotifyBandwidthUsed(sentKB);
            Thread.Sleep(ageMs);
            var watch = Stopwatch.StartNew();
            // Wait blocks until the throttle lets the request through.
            throttle.RequestBandwidthAsync(1, CancellationToken.None).Wait();
            return watch.Elapsed;
        }

        [Fact]
        public void ThrottleHoldsBackAboveItsLimitAndNotBelowIt()
        {
            // 10 KB sent 5 ms ago is 2000 KB/s: above 100 KB/s, so the request waits for a poll.
            Assert.True(TimeRequest(new BWThrottle { BandwidthLimit_KBps = 100 }, 10, 5) >= TimeSpan.FromMilliseconds(200));
            // 0.1 KB sent 5 ms ago is 20 KB/s: below the limit, so it goes at once.
            Assert.True(TimeRequest(new BWThrottle { BandwidthLimit_KBps = 100 }, 0.1, 5) < TimeSpan.FromMilliseconds(200));

            // 100 KB against a 1 KB/s limit is far over it, so the request would wait; the
            // already-cancelled token ends that wait, and ThrowsAny also accepts derived
            // exceptions such as TaskCanceledException.
            var held = new BWThrottle { BandwidthLimit_KBps = 1 };
            held.NotifyBandwidthUsed(100);
            Assert.ThrowsAny<OperationCanceledException>(() =>
                held.RequestBandwidthAsync(1, new CancellationToken(true)).GetAwaiter().GetResult());
        }

        [Fact]
        public void ZeroLimitIsStoredAsOneAndReported()
        {
            var throttle = new BWThrottle();
            var changes = new List<string>();
            // PropertyChanged takes a string handler, here given the name of each changed
            // property.
            throttle.PropertyChanged += changes.Add;
            // 0 is stored as 1, so the following set to 1 changes nothing and raises no event.
            throttle.BandwidthLimit_KBps = 0;
            throttle.BandwidthLimit_KBps = 1;
            Assert.Equal(1, throttle.BandwidthLimit_KBps);
            Assert.Equal(new[] { "BandwidthLimit_KBps" }, changes);
            // 256 × 1024 / 100 in integer arithmetic is 2621 bytes for a 1 KB/s limit.
            Assert.Equal(256 * 1024 / 100, throttle.GetSuggestedChunkSize());
        }

        [Fact]
        public void SuggestedChunkSizeIsAShareOfTheLimitOrGrowsWithTheRate()
        {
            // The expected values fit limit × 256 × 1024 / 100: 10000 KB/s gives 26,214,400 bytes,
            // as 1 KB/s gives 2621.
            Assert.Equal(26214400, new BWThrottle { BandwidthLimit_KBps = 10000 }.GetSuggestedChunkSize());
            // No limit and nothing sent yet: the smallest size.
            Assert.Equal(128, new BWThrottle().GetSuggestedChunkSize());
        }

        static string NewFolder()
        {
            // Each call makes a new folder holding two .mp3 files, one of them in a subfolder, and
            // one .txt file.
            var folder = Path.Combine(Path.GetTempPath(), "CommonServicesTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.mp3"), "a");
            File.WriteAllText(Path.Combine(folder, "sub", "b.mp3"), "b");
            File.WriteAllText(Path.Combine(folder, "c.txt"), "c");
            return folder;
        }

        /// <summary>
        /// Sorted so the listing order does not matter.
        /// </summary>
        static string[] Names(IEnumerable<FileInfo> files) => files.Select(f => f.Name).OrderBy(n => n).ToArray();

        [Fact]
        public void CopiesAndListsAsAnotherUser()
        {
            var share = NewFolder();
            var dest = Path.Combine(NewFolder(), "copy.mp3");
            // "any" and "WORKGROUP" are passed as password and domain for the current user.
            UNCAccess.CopyFile(Environment.UserName, "any", "WORKGROUP", Path.Combine(share, "a.mp3"), dest);
            Assert.Equal("a", File.ReadAllText(dest));
            // The static listing matched *.mp3 in the subfolder as well, so b.mp3 appears and
            // c.txt does not.
            Assert.Equal(new[] { "a.mp3", "b.mp3" },
                Names(UNCAccess.GetFileListing(share, new List<string> { "*.mp3" }, Environment.UserName, "any", "WORKGROUP")));
        }

        [Fact]
        public void LoginListsUntilLogoutAndRefusesASecondLogin()
        {
            var share = NewFolder();
            var access = new UNCAccess();
            access.Login(Environment.UserName, "any", "WORKGROUP");
            // A second Login on the same instance throws until Logout is called.
            Assert.Throws<Exception>(() => access.Login(Environment.UserName, "any", "WORKGROUP"));
            // Passing false keeps the listing to the top folder, so b.mp3 is left out while both
            // patterns apply.
            Assert.Equal(new[] { "a.mp3", "c.txt" }, Names(access.GetFileListing(share, new List<string> { "*.mp3", "*.txt" }, false)));
            access.Logout();
            // After Logout the same instance can log in again.
            access.Login(Environment.UserName, "any", "WORKGROUP");
            access.Logout();
        }

        [Fact]
        public void UnknownUserFailsWithTheSystemsMessage()
        {
            var share = NewFolder();
            var ex = Assert.Throws<Exception>(() =>
                UNCAccess.CopyFile("no-such-user-here", "any", "WORKGROUP", Path.Combine(share, "a.mp3"), Path.Combine(share, "x.mp3")));
            // The failure message is the lookup's text for the code asserted here, and the failed
            // copy leaves no file behind.
            Assert.Equal(UNCAccess.GetErrorMessage(13), ex.Message);
            Assert.Equal("Permission denied", ex.Message);
            Assert.False(File.Exists(Path.Combine(share, "x.mp3")));
            // An unknown code throws, with the code in its message.
            Assert.Contains("123456", Assert.Throws<Exception>(() => UNCAccess.GetErrorMessage(123456)).Message);
        }

        /// <summary>
        /// Serializes to a string and reads it back with the same serializer, so only what the XML
        /// carries survives.
        /// </summary>
        static T RoundTrip<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void ModelsRoundTripThroughXmlAndNameTheirItems()
        {
            // A song's Name is built from Song, LegacyFile and Artist: "Blue" + ".mp3" + ",Ann"
            // gives "Blue.mp3,Ann".
            var song = new PlaylistItem { ID = Guid.NewGuid(), Type = "Song", Song = "Blue", LegacyFile = "mp3", Artist = "Ann", BPM = 90, InPoint = 1.5 };
            // A program's Name is its Artist; Song plays no part in it.
            var program = new PlaylistItem { Type = "Program", Artist = "Morning Jazz", Song = "ignored" };
            var programs = new Programs { OfflineExpiryDate = new DateTime(2030, 6, 30), ProgramVersion = 7 };
            programs.Items.Add(new ProgramItem { ProgramID = 101, ProgramName = "Morning Jazz", Playlist = new Playlist { Items = { song, program } } });

            var read = RoundTrip(programs);
            Assert.Equal(new DateTime(2030, 6, 30), read.OfflineExpiryDate);
            Assert.Equal(7, read.ProgramVersion);
            var items = read.Items.Single().Playlist.Items;
            Assert.Equal(song.ID, items[0].ID);
            Assert.Equal(90, items[0].BPM);
            // An OutPoint that was never set stays null after the round trip.
            Assert.Null(items[0].OutPoint);
            Assert.Equal("Blue.mp3,Ann", items[0].Name);
            Assert.Equal("Morning Jazz", items[1].Name);
            // A Playlist also round-trips on its own.
            Assert.Equal(2, RoundTrip(read.Items[0].Playlist).Items.Count);
        }

        [Fact]
        public void PlaylistCloneIsDeep()
        {
            var playlist = new Playlist { DateCreated = new DateTime(2024, 1, 2), Items = { new PlaylistItem { Song = "Blue" } } };
            var clone = (Playlist)playlist.Clone();
            // Changing the clone's item and list leaves the original's as they were, so items are
            // copied too, not shared.
            clone.Items[0].Song = "Red";
            clone.Items.Add(new PlaylistItem());
            Assert.Equal("Blue", playlist.Items.Single().Song);
            // The creation date is copied across.
            Assert.Equal(playlist.DateCreated, clone.DateCreated);
        }
    }

    /// <summary>
    /// Uses the same collection as the other stub tests, so they do not run at the same time.
    /// </summary>
    [Collection("stub")]
    public class MediaServiceTests
    {
        public MediaServiceTests(ServiceStubFixture stub)
        {
        }

        [Fact]
        public void ProgramsPlaylistAndTemplateFromTheMediaService()
        {
            var programs = PlayerWebSvc.GetPlayerPrograms("alice@example.com", "alice-pass");
            Assert.Equal(new[] { 101, 102 }, programs.Items.Select(p => p.ProgramID));
            Assert.Equal("Morning Jazz", programs.Items[0].ProgramName);
            // The date is compared in UTC, so the machine's time zone cannot change the result.
            Assert.Equal(new DateTime(2030, 6, 30), programs.OfflineExpiryDate.ToUniversalTime().Date);
            Assert.Equal(7, programs.ProgramVersion);

            string json;
            var all = PlayerWebSvc.GeneratePlaylistFromServer(101, "alice@example.com", "alice-pass", out json);
            Assert.True(all.Successful);
            // The raw reply comes back through the out parameter, starting with "successful".
            Assert.StartsWith("successful", json);
            Assert.Equal(new[] { "Blue Dawn", "Slow Steam", "Last Call" }, all.PlaylistItems.Select(i => i.PlayableObject.name));
            // A value the reply leaves out is null.
            Assert.Null(all.PlaylistItems[1].PlayableObject.bpm);
            // The optional last argument, 7 here, keeps only two of the three items.
            var sevenMinutes = PlayerWebSvc.GeneratePlaylistFromServer(101, "alice@example.com", "alice-pass", out json, 7);
            Assert.Equal(2, sevenMinutes.PlaylistItems.Length);

            var template = PlayerWebSvc.GetTemplateFromServer(101, "alice@example.com", "alice-pass");
            Assert.True(template.Successful);
            Assert.Equal("Jazz", template.PlaylistItems[0].GeneratableObject.name);
            Assert.Null(template.PlaylistItems[1].GeneratableObject.rating_min);
        }

        [Fact]
        public void ReplyNotStartingWithSuccessfulGivesEmptyResults()
        {
            // A reply that does not start with "successful" gives an empty program list, and an
            // unsuccessful playlist with null items and the raw "failed" reply in json.
            Assert.Empty(PlayerWebSvc.GetPlayerPrograms("alice@example.com", "wrong").Items);
            string json;
            var playlist = PlayerWebSvc.GeneratePlaylistFromServer(101, "alice@example.com", "wrong", out json);
            Assert.False(playlist.Successful);
            Assert.Null(playlist.PlaylistItems);
            Assert.StartsWith("failed", json);
            // Program 103 gives an unsuccessful template even with the right credentials.
            Assert.False(PlayerWebSvc.GetTemplateFromServer(103, "alice@example.com", "alice-pass").Successful);
        }
    }
}
