/*
 * The extern alias updater reaches the updater program's assembly, whose product model,
 * conditions, settings, logger extensions and view models are tested here. Before any test runs,
 * the static constructor writes Products.xml with eight products built by P and V, each set up for
 * one outcome. The product list and the conditions that look up installed versions by Guid then
 * depend on that file. Registry tests write under a key unique to the instance, and the class
 * joins the stub collection, so the service URLs the fixture sets are in place.
 */
extern alias updater;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AccountInfoLibrary;
using updater::App.Instances;
using LoggerLibrary;
using Microsoft.Win32;
using SerializeDictionary;
using updater::Updater;
using updater::Updater.LoggerExtensions;
using updater::Updater.Model.ProductManager;
using updater::Updater.ViewModels;
using Xunit;

namespace Tests
{
    [Collection("stub")]
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own key, which Dispose
        /// removes from both hives.
        /// </summary>
        readonly string key = @"Software\UpdaterTests" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// A Guid with n as its first field and zeros elsewhere; for example, G(11) is
        /// 0000000b-0000-0000-0000-000000000000.
        /// </summary>
        static string G(int n) => new Guid(n, 0, 0, new byte[8]).ToString();

        /// <summary>
        /// Builds one ProductVersion element. A negative major leaves out VersionNumber, as
        /// Numberless needs, and a null installed leaves out DateInstalled, which leaves the
        /// version not installed. Minor, Build and Tertiary are fixed at 2, 9 and 3, and the view
        /// model shows Major.Minor.Tertiary, so V(22, 2, null) appears as 2.2.3.
        /// </summary>
        static string V(int guid, int major, string installed, string conditions = "") =>
            $"<ProductVersion><ProductVersionGUID>{G(guid)}</ProductVersionGUID>" +
            (major < 0 ? "" : $"<VersionNumber><Major>{major}</Major><Minor>2</Minor><Build>9</Build><Tertiary>3</Tertiary></VersionNumber>") +
            $"<Conditions>{conditions}</Conditions>" + (installed == null ? "" : $"<DateInstalled>{installed}</DateInstalled>") + "</ProductVersion>";

        /// <summary>
        /// SupportsVersioning is false only for product 7, Unversioned.
        /// </summary>
        static string P(int guid, string name, params string[] versions) =>
            $"<Product><ProductGUID>{G(guid)}</ProductGUID><ProductName>{name}</ProductName><SupportsVersioning>{(guid == 7 ? "false" : "true")}</SupportsVersioning>" +
            $"<Versions>{string.Concat(versions)}</Versions></Product>";

        /// <summary>
        /// Old is a past install time. Future lies after any boot, so version 51 counts as not
        /// rebooted since install.
        /// </summary>
        const string Old = "2000-01-01T00:00:00", Future = "2999-01-01T00:00:00";
        /// <summary>
        /// Names a key that the tests never create, so every version carrying it has an unmet
        /// condition.
        /// </summary>
        const string MissingKey = @"<RegistryRequiredKeyCondition><KeyName>Software\UpdaterTestsMissing</KeyName></RegistryRequiredKeyCondition>";

        // The products file the updater reads beside the program.
        static UpdaterTests()
        {
            // Current is installed at its only version. Behind is installed at 1 and offers 2,
            // plus 3, which MissingKey holds back. Absent has no install date, and Revoked is
            // installed but fails its own condition. Windowed's empty day list never matches.
            // Unversioned does not support versioning, and Numberless has no version number.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Products.xml"), "<Products>" +
                P(1, "Current", V(11, 1, Old)) +
                P(2, "Behind", V(21, 1, Old), V(22, 2, null), V(23, 3, null, MissingKey)) +
                P(3, "Absent", V(31, 1, null)) +
                P(4, "Revoked", V(41, 1, Old, MissingKey)) +
                P(5, "Rebooting", V(51, 1, Future, $"<RebootedSinceInstallCondition><ProductVersionGUID>{G(51)}</ProductVersionGUID></RebootedSinceInstallCondition>")) +
                P(6, "Windowed", V(61, 1, Old, "<InstallTimeWindowCondition><DaysToSync /></InstallTimeWindowCondition>")) +
                P(7, "Unversioned", V(71, 1, Old)) +
                P(8, "Numberless", V(81, -1, Old)) +
                "</Products>");
        }

        public UpdaterTests(ServiceStubFixture stub)
        {
        }

        public void Dispose()
        {
            // With false as the argument, a key that is missing, as it is in most tests, is not an
            // error.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void ProductViewModelShowsEachProductsStatusAndVersions()
        {
            var models = Product.ProductManager.GetInstance().Products.ToDictionary(p => p.ProductName, p => new ProductViewModel(p));
            Assert.Equal("Up to date", models["Current"].Status);
            Assert.Equal("1.2.3", models["Current"].CurrentVersion);
            // LatestVersion is empty when the installed version is already the newest.
            Assert.Equal("", models["Current"].LatestVersion);
            Assert.Equal("Upgrade needed", models["Behind"].Status);
            // The latest is 2.2.3, not 3.2.3, because version 23's unmet MissingKey condition
            // keeps it out.
            Assert.Equal("2.2.3", models["Behind"].LatestVersion);
            Assert.Equal("Not installed", models["Absent"].Status);
            Assert.False(models["Absent"].IsInstalled);
            Assert.Equal("Uninstall needed", models["Revoked"].Status);
            Assert.Equal("Reboot needed", models["Rebooting"].Status);
            Assert.Equal("Installed outside window", models["Windowed"].Status);
            // Installed without a number: CurrentVersion is empty, yet the install date still
            // makes the product installed.
            Assert.Equal("", models["Numberless"].CurrentVersion);
            Assert.True(models["Numberless"].IsInstalled);

            // Refreshed after the product lost its installed version.
            var changed = new List<string>();
            models["Rebooting"].PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // SetDefaults with an empty Product resets the view model to not installed and raises
            // PropertyChanged for, among others, Status and CurrentVersion.
            models["Rebooting"].SetDefaults(new Product());
            Assert.Equal("Not installed", models["Rebooting"].Status);
            Assert.False(models["Rebooting"].IsInstalled || models["Rebooting"].IsPendingReboot);
            Assert.Contains("Status", changed);
            Assert.Contains("CurrentVersion", changed);
        }

        [Fact]
        public void ProductConditionComparesTheInstalledVersionOrFallsBackToTrueIfMissing()
        {
            bool Met(int product, bool trueIfMissing) =>
                new ProductCondition { ProductGUID = Guid.Parse(G(product)), TrueIfMissing = trueIfMissing }.IsMet;
            // Current, installed at its newest version, meets the condition. Behind, installed at
            // 1 while 2 is offered, fails even with TrueIfMissing set. Absent, Unversioned,
            // Numberless and a product not in the file all count as missing, so each of them
            // returns TrueIfMissing.
            Assert.True(Met(1, false));
            Assert.False(Met(2, true));
            foreach (int missing in new[] { 3, 7, 8, 99 })
            {
                Assert.True(Met(missing, true));
                Assert.False(Met(missing, false));
            }
        }

        [Fact]
        public void RebootedSinceInstallComparesTheInstallDateWithTheBootTime()
        {
            // The boot time must be later than Old. Version 11, installed at Old, then counts as
            // rebooted since install, and 51, installed at Future, does not. A version that is not
            // in the file counts as met.
            Assert.True(RebootedSinceInstallCondition.GetLastBootUpTime() > new DateTime(2000, 1, 1));
            Assert.True(new RebootedSinceInstallCondition { ProductVersionGUID = Guid.Parse(G(11)) }.IsMet);
            Assert.False(new RebootedSinceInstallCondition { ProductVersionGUID = Guid.Parse(G(51)) }.IsMet);
            Assert.True(new RebootedSinceInstallCondition { ProductVersionGUID = Guid.NewGuid() }.IsMet);
        }

        [Fact]
        public void RegistryConditionsReadTheirHiveKindAndCase()
        {
            // The same key is created in both hives, so the checks below show what each condition
            // finds.
            using (var lm = Registry.LocalMachine.CreateSubKey(key))
            using (var cu = Registry.CurrentUser.CreateSubKey(key))
            {
                lm.SetValue("Text", "Value");
                lm.SetValue("Expand", "Value", RegistryValueKind.ExpandString);
                cu.SetValue("", "default");
                cu.SetValue("Text", "abc");
                cu.SetValue("Version", "2.5.0");
            }
            // Value names and data match case-sensitively. The ExpandString value holding the same
            // text does not match, and a missing subkey gives false.
            bool Find(string values, string required) =>
                new RegistryFindLocalMachineValueCondition { SubKeyToSearch = key, ValuesToSearch = values, RequiredValue = required }.IsMet;
            Assert.True(Find("Text", "Value"));
            Assert.False(Find("Text", "value"));
            Assert.False(Find("text", "Value"));
            Assert.False(Find("Expand", "Value"));
            Assert.False(new RegistryFindLocalMachineValueCondition { SubKeyToSearch = key + "x", ValuesToSearch = "Text", RequiredValue = "Value" }.IsMet);

            Assert.True(new RegistryRequiredKeyCondition { KeyName = key }.IsMet);
            Assert.False(new RegistryRequiredKeyCondition { KeyName = key + "x" }.IsMet);

            bool Text(string value, string required) =>
                new RegistryRequiredStringValueCondition { KeyName = key, ValueName = value, RequiredValue = required }.IsMet;
            // Met by the current user's 'abc' with a case-sensitive comparison; a missing value
            // fails.
            Assert.True(Text("Text", "abc"));
            Assert.False(Text("Text", "ABC"));
            Assert.False(Text("Missing", "abc"));

            // The hive isn't named: the local machine's is searched, then the current user's.
            bool AtLeast(string value, int major, int minor, int tertiary) => new RegistryMinimumVersionCondition
            {
                KeyName = key, ValueName = value,
                MinimumRequiredVersion = new Product.VersionNumber { Major = major, Minor = minor, Tertiary = tertiary },
            }.IsMet;
            // Version exists only under the current user, as 2.5.0. It meets 2.5.0 and 2.4.9 but
            // not 2.5.1, with the third part compared as Tertiary. A missing value fails.
            Assert.True(AtLeast("Version", 2, 5, 0));
            Assert.True(AtLeast("Version", 2, 4, 9));
            Assert.False(AtLeast("Version", 2, 5, 1));
            Assert.False(AtLeast("Missing", 1, 0, 0));
        }

        [Fact]
        public void VersionComparisonsTakeTertiaryBeforeBuildAndMissingPartsAsZero()
        {
            // Missing parts count as zero, so Version(1, 2) equals 1.2.0.0.
            Assert.Equal(0, UpdaterCore.CompareVersionNumbers(new Version(1, 2), "1.2.0.0"));
            // Parts compare as numbers, and minor 2 is below minor 10.
            Assert.True(UpdaterCore.CompareVersionNumbers(new Version(1, 2, 3), "1.10") < 0);
            var number = new Product.VersionNumber { Major = 1, Minor = 2, Tertiary = 3, Build = 4 };
            Assert.Equal(0, UpdaterCore.CompareVersionNumbers(new Version(1, 2, 3, 4), number));
            Assert.True(UpdaterCore.CompareVersionNumbers(new Version(1, 2, 4, 0), number) > 0);
            Assert.True(UpdaterCore.CompareVersionNumbers(new Version(1, 2, 3, 3), number) < 0);
        }

        [Fact]
        public void RequiredFileConditionChecksPathAndVersion()
        {
            string dll = typeof(Newtonsoft.Json.JsonConvert).Assembly.Location;
            var info = FileVersionInfo.GetVersionInfo(dll);
            Environment.SetEnvironmentVariable("UPDATER_TEST_DIR", Path.GetDirectoryName(dll));
            // Builds the required version from the file's own version: Tertiary from
            // ProductBuildPart and Build from ProductPrivatePart. Raising either by one puts the
            // requirement above the file, so the condition fails. A null build checks the path
            // only, with environment variables in it expanded.
            bool Met(string path, int? build, int tertiary = 0) => new RequiredFileCondition
            {
                RequiredFilePath = path,
                RequiredVersion = build == null ? null : new Product.VersionNumber { Major = info.ProductMajorPart, Minor = info.ProductMinorPart, Tertiary = info.ProductBuildPart + tertiary, Build = build.Value },
            }.IsMet;
            Assert.True(Met("%UPDATER_TEST_DIR%/" + Path.GetFileName(dll), null));
            Assert.False(Met(dll + ".missing", null));
            Assert.True(Met(dll, info.ProductPrivatePart));
            Assert.False(Met(dll, info.ProductPrivatePart + 1));
            Assert.False(Met(dll, info.ProductPrivatePart, 1));
        }

        [Fact]
        public void InstallTimeWindowChecksPacificDayAndTime()
        {
            var pst = TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles");
            DateTime now = TimeZoneInfo.ConvertTime(DateTime.Now, pst);
            // Keeps the windows below within one Pacific day.
            TimeSpan margin = TimeSpan.FromMinutes(3);
            // Near Pacific midnight, the test sleeps until three minutes past it, so now plus or
            // minus two minutes stays on one day. At 23:58 it sleeps 2 + 3 = 5 minutes and wakes
            // at 00:03.
            if (now.TimeOfDay < margin || now.TimeOfDay > TimeSpan.FromDays(1) - margin)
            {
                System.Threading.Thread.Sleep(now.TimeOfDay < margin ? margin - now.TimeOfDay : TimeSpan.FromDays(1) - now.TimeOfDay + margin);
                now = TimeZoneInfo.ConvertTime(DateTime.Now, pst);
            }
            // A one-day window from now plus fromMinutes to now plus toMinutes, written as
            // xs:duration strings by XmlConvert.
            bool Met(DayOfWeek day, int fromMinutes, int toMinutes) => new InstallTimeWindowCondition
            {
                DaysToSync = new List<DayOfWeek> { day },
                WindowStartTimeString = System.Xml.XmlConvert.ToString(now.TimeOfDay + TimeSpan.FromMinutes(fromMinutes)),
                WindowEndTimeString = System.Xml.XmlConvert.ToString(now.TimeOfDay + TimeSpan.FromMinutes(toMinutes)),
            }.IsMet;
            // A window around now on today's weekday is met. The same window on the next weekday
            // is not, and neither is one that ended a minute ago or one that starts in a minute.
            Assert.True(Met(now.DayOfWeek, -1, 1));
            Assert.False(Met((DayOfWeek)(((int)now.DayOfWeek + 1) % 7), -1, 1));
            Assert.False(Met(now.DayOfWeek, -2, -1));
            Assert.False(Met(now.DayOfWeek, 1, 2));
            // A null day list means any day, and an empty list means none.
            Assert.True(new InstallTimeWindowCondition().IsMet);
            Assert.False(new InstallTimeWindowCondition { DaysToSync = new List<DayOfWeek>() }.IsMet);
        }

        [Fact]
        public void RunningProcessConditionLooksForTheProcessByName()
        {
            Assert.True(new RunningProcessCondition { ProcessName = Process.GetCurrentProcess().ProcessName }.IsMet);
            Assert.False(new RunningProcessCondition { ProcessName = "no-such-process-" + Guid.NewGuid().ToString("N") }.IsMet);
        }

        [Fact]
        public void AccountConditionsWithoutAndWithAnAccount()
        {
            const string info = @"SOFTWARE\Northwind Signage\Account Info";
            Registry.LocalMachine.DeleteSubKeyTree(info, false);
            Registry.CurrentUser.DeleteSubKeyTree(info, false);
            var conditions = new ICondition[]
            {
                new ValidAccountCondition(), new PlayerVersionCondition { RequiredVersion = "3.1" },
                new FeatureBitCondition { RequiredFeatureBit = "MusicLibrary" },
                new SubscriberGroupsCondition { RequiredGroups = "Owners;Subscribers" },
                new SubscriberSubscriptionCondition { RequiredSubscription = "MUSIC-BASIC" },
            };
            // In order: with no account, ValidAccount and PlayerVersion are met, while the feature
            // bit, groups and subscription conditions are not.
            Assert.Equal(new[] { true, true, false, false, false }, conditions.Select(c => c.IsMet));

            try
            {
                AccountInfo.UserName = "alice@example.com";
                AccountInfo.Password_RawText = "alice-pass";
                AccountInfo.AccountID = Guid.Parse("6f1c2a7e-3b4d-4e5f-8a9b-0c1d2e3f4a5b");
                using (var settings = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Northwind Signage\AppSettings"))
                    settings.SetValue("POKEMOTION_PLAYER_VERSION_VERSIONEXE", "3.1.0.0");
                Assert.Equal(new[] { true, true, true, true, true }, conditions.Select(c => c.IsMet));

                Assert.False(new PlayerVersionCondition { RequiredVersion = "3.2" }.IsMet);
                Assert.False(new FeatureBitCondition { RequiredFeatureBit = "VideoLibrary" }.IsMet);
                Assert.False(new FeatureBitCondition { RequiredFeatureBit = "RemoteManagement" }.IsMet);
                Assert.False(new FeatureBitCondition { RequiredFeatureBit = "NoSuchBit" }.IsMet);
                Assert.False(new SubscriberGroupsCondition { RequiredGroups = "Owners;Staff" }.IsMet);
                Assert.False(new SubscriberGroupsCondition { RequiredGroups = "owners" }.IsMet);
                Assert.False(new SubscriberSubscriptionCondition { RequiredSubscription = "VIDEO-PRO" }.IsMet);

                // With no start the window is the 15 minutes from the account's player reload time.
                AccountInfo.UserName = "player@example.com";
                AccountInfo.Password_RawText = "player-pass";
                AccountInfo.AccountID = Guid.Parse("3c5e7a9b-1d2f-4b6a-8c0e-2f4a6b8c0d1e");
                // A reload time of 4.5 hours is 04:30 and 285 minutes is 04:45, so the window is
                // met only from 04:30 to 04:45 Pacific time, bounds included.
                Assert.Equal(TimeSpan.FromHours(4.5), Core.Settings.PlayerReloadTime);
                var window = new InstallTimeWindowCondition { DaysToSync = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToList() };
                TimeSpan now = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles")).TimeOfDay;
                Assert.Equal(now >= TimeSpan.FromHours(4.5) && now <= TimeSpan.FromMinutes(285), window.IsMet);
            }
            finally
            {
                // Cleanup runs in finally, so later tests start without these keys even when an
                // assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(info, false);
                Registry.CurrentUser.DeleteSubKeyTree(info, false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Northwind Signage\AppSettings", false);
            }
        }

        [Fact]
        public void UpdaterSettingsArePersisted()
        {
            var when = new DateTime(2024, 5, 6, 7, 8, 9);
            var guid = Guid.NewGuid();
            // Each static property is written and then read back; ShowOnStartup is set true again
            // at the end.
            UpdaterSettings.ShowOnStartup = false;
            UpdaterSettings.LastFullUpdate = when;
            UpdaterSettings.LastVersion = new Version(4, 5, 6);
            UpdaterSettings.LastStartedInstall_ProductVersionGUID = guid;
            Assert.False(UpdaterSettings.ShowOnStartup);
            Assert.Equal(when, UpdaterSettings.LastFullUpdate);
            Assert.Equal(new Version(4, 5, 6), UpdaterSettings.LastVersion);
            Assert.Equal(guid, UpdaterSettings.LastStartedInstall_ProductVersionGUID);
            UpdaterSettings.ShowOnStartup = true;
            Assert.True(UpdaterSettings.ShowOnStartup);
        }

        /// <summary>
        /// Replaces Log so that entries are captured rather than written. Each keeps its type and a
        /// copy of the values in a new Dictionary, so the tests see exactly the fields that the
        /// extension methods built.
        /// </summary>
        class CapturingLogger : Logger
        {
            public readonly List<Tuple<LogType, Dictionary<string, string>>> Entries = new List<Tuple<LogType, Dictionary<string, string>>>();

            public CapturingLogger() : base("UpdaterTests", false, Guid.Empty)
            {
            }

            protected override void Log(LogType type, SerializableDictionary<string, string> values, DateTime logTime)
            {
                Entries.Add(Tuple.Create(type, new Dictionary<string, string>(values)));
            }
        }

        [Fact]
        public void LoggerExtensionsWriteTheirEntries()
        {
            var logger = new CapturingLogger();
            var product = Guid.NewGuid();
            var version = Guid.NewGuid();
            var ex = new InvalidOperationException("broken");
            // With guids and a detail, LogException writes an Error whose Action is '[Error]
            // Install'. Its Errors holds the exception's text, then '. ', then the detail, and it
            // carries both guid keys.
            logger.LogException("Install", ex, product, version, "disk full");
            logger.LogException("Install", ex);
            logger.LogProgress("Download", version, "half");
            logger.LogError("Verify", "", version);

            Assert.Equal(new[] { Logger.LogType.Error, Logger.LogType.Error, Logger.LogType.Information, Logger.LogType.Error }, logger.Entries.Select(e => e.Item1).ToArray());
            var full = logger.Entries[0].Item2;
            Assert.Equal("[Error] Install", full["Action"]);
            Assert.Equal(ex + ". disk full", full["Errors"]);
            Assert.Equal(product.ToString(), full["ProductGuid"]);
            Assert.Equal(version.ToString(), full["ProductVersionGuid"]);
            // Without guids, only Action and Errors are written.
            Assert.Equal(new[] { "Action", "Errors" }, logger.Entries[1].Item2.Keys);
            // LogProgress writes an Information entry with its text under Errors.
            Assert.Equal("half", logger.Entries[2].Item2["Errors"]);
            Assert.Equal("Download", logger.Entries[2].Item2["Action"]);
            // LogError with an empty text writes Action and ProductVersionGuid, but no Errors.
            Assert.Equal(new[] { "Action", "ProductVersionGuid" }, logger.Entries[3].Item2.Keys);
        }

        [Fact]
        public void MD5HashIsHyphenatedUppercaseHex()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            // The expected value is the digest of the three bytes written, in the hyphenated
            // uppercase form that BitConverter.ToString produces.
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", new FileInfo(path).MD5Hash());
            File.Delete(path);
        }

        /// <summary>
        /// A do-nothing ICommand whose CanExecuteChanged accessors are empty, so handlers are never
        /// stored.
        /// </summary>
        class NoCommand : ICommand
        {
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) { }
        }

        [Fact]
        public void CommandViewModelKeepsItsCaptionAndTag()
        {
            // Built from a label, a tag and a command; Label and Tag read back as given.
            var command = new CommandViewModel("Update", "now", new NoCommand());
            var changed = new List<string>();
            command.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Equal("Update", command.Label);
            Assert.Equal("now", command.Tag);
            command.Text = "Check";
            command.Tag = "later";
            Assert.Equal("Check", command.DisplayName);
            // Setting Text raised Label, Content and Text in that order, and DisplayName then
            // gives the new text. Setting Tag raised Tag alone.
            Assert.Equal(new[] { "Label", "Content", "Text", "Tag" }, changed);
        }
    }
}
