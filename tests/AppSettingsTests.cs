/*
 * Tests AppSettingsCore, which stores each setting under the current user's registry key
 * Software\<company>\App, named after the property that reads or writes it. Each test instance
 * gets a fresh company name, so tests share no stored values, and Dispose removes both that key
 * and the folder of the legacy settings file. Store mimics a settings class, and Raw reads a
 * stored value straight from the registry to check its format.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using AppSettingsLibrary;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class AppSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own name.
        /// </summary>
        readonly string company = "SecurityTests" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Settings whose properties call GetSetting/SetSetting, as the product's settings classes do.
        /// </summary>
        class Store
        {
            /// <summary>
            /// Exposed so tests can reach ReadOnlyMode, ResetIfInvalid and SetSetting directly.
            /// </summary>
            public readonly AppSettingsCore Core;

            public Store(string company)
            {
                Core = new AppSettingsCore("App", company);
            }

            public string Name
            {
                // NoInlining keeps each accessor a call frame of its own, since the setting takes
                // its name from the calling property; the argument to GetSetting is the default
                // when nothing is stored.
                [MethodImpl(MethodImplOptions.NoInlining)] get { return Core.GetSetting("none"); }
                [MethodImpl(MethodImplOptions.NoInlining)] set { Core.SetSetting(value); }
            }

            public string Other
            {
                [MethodImpl(MethodImplOptions.NoInlining)] get { return Core.GetSetting("none"); }
                [MethodImpl(MethodImplOptions.NoInlining)] set { Core.SetSetting(value); }
            }

            public TimeSpan Interval
            {
                [MethodImpl(MethodImplOptions.NoInlining)] get { return Core.GetSetting(TimeSpan.Zero); }
                [MethodImpl(MethodImplOptions.NoInlining)] set { Core.SetSetting(value); }
            }
        }

        string Raw(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey($@"Software\{company}\App"))
                return (string)key.GetValue(name);
        }

        /// <summary>
        /// The legacy file sits in a folder named after the company under the roaming application
        /// data folder.
        /// </summary>
        string LegacyFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company, "App.settings");

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + company, false);
            if (Directory.Exists(Path.GetDirectoryName(LegacyFile)))
                Directory.Delete(Path.GetDirectoryName(LegacyFile), true);
        }

        [Fact]
        public void SettingsAreStoredAndReadBackByAnotherInstance()
        {
            var store = new Store(company);
            // Nothing is stored yet, so the default comes back.
            Assert.Equal("none", store.Name);
            store.Name = "first";
            store.Other = "second";
            store.Interval = TimeSpan.FromSeconds(1.5);

            // A second instance reads what the first wrote, so values reach the registry and not
            // only memory.
            var again = new Store(company);
            Assert.Equal("first", again.Name);
            Assert.Equal("second", again.Other);
            Assert.Equal(TimeSpan.FromSeconds(1.5), again.Interval);
        }

        [Fact]
        public void ValueIsNamedAfterTheCallingPropertyAndTimeSpanKeptAsTicks()
        {
            var store = new Store(company);
            store.Other = "x";
            store.Interval = TimeSpan.FromSeconds(1.5);
            // Strings are stored as XML text; Name was never set in this test, so nothing is
            // stored under it.
            Assert.Contains(">x<", Raw("Other"));
            Assert.Null(Raw("Name"));
            // 1.5 s is 15,000,000 ticks of 100 ns, stored as a long.
            Assert.Equal("<long>15000000</long>", Raw("Interval"));
            // Outside a property setter there is no name to store under.
            Assert.Throws<IOException>(() => store.Core.SetSetting("y"));
        }

        [Fact]
        public void ReadOnlyModeMakesSetSettingThrow()
        {
            var store = new Store(company);
            store.Name = "kept";
            // ReadOnlyMode stops writes with an IOException and leaves the stored value as it was.
            store.Core.ReadOnlyMode = true;
            Assert.Throws<IOException>(() => store.Name = "changed");
            Assert.Equal("kept", store.Name);
        }

        [Fact]
        public void ConstructorImportsLegacySettingsFileOrKeepsItsFailure()
        {
            // The legacy file holds a string and a TimeSpan of 20,000,000 ticks, which is 2
            // seconds.
            Directory.CreateDirectory(Path.GetDirectoryName(LegacyFile));
            File.WriteAllText(LegacyFile, "<Settings><Name type=\"System.String\"><string>legacy</string></Name>"
                + "<Interval type=\"System.TimeSpan\"><long>20000000</long></Interval></Settings>");
            var store = new Store(company);
            // A readable file is imported and then deleted.
            Assert.False(File.Exists(LegacyFile));
            Assert.Equal("legacy", store.Name);
            Assert.Equal(TimeSpan.FromSeconds(2), store.Interval);
#pragma warning disable CS0618
            // Null means the import raised no error.
            Assert.Null(store.Core.ResetIfInvalid());

            // Truncated XML cannot be parsed.
            File.WriteAllText(LegacyFile, "<Settings><Name type=\"System.String\">");
            var broken = new Store(company);
            // The failed import is kept and reported by ResetIfInvalid, and the file is left in
            // place.
            Assert.NotNull(broken.Core.ResetIfInvalid());
#pragma warning restore CS0618
            Assert.True(File.Exists(LegacyFile));
        }
    }
}
