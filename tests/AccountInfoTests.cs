/*
 * Tests the static AccountInfo store and its WinForms dialogs. Store wipes the stored key from
 * both the current-user and local-machine registry hives, then writes a user name, raw password
 * and account id through AccountInfo's setters, so each test starts from known values. The service
 * tests rely on the "stub" collection's server to answer for the stored credentials. WithWindow
 * runs a dialog on its own STA thread and drives it from a timer on that thread, and Find looks
 * controls up by name, so dialog tests can type, click and read message boxes without a user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AccountInfoLibrary;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Being in the collection also keeps these tests, which change the registry and static state,
    /// from running in parallel with the other stub tests.
    /// </summary>
    [Collection("stub")]
    public class AccountInfoTests
    {
        const string InfoKey = @"SOFTWARE\Northwind Signage\Account Info";
        const string PlayerGuid = "3c5e7a9b-1d2f-4b6a-8c0e-2f4a6b8c0d1e";

        public AccountInfoTests(ServiceStubFixture stub)
        {
        }

        /// <summary>
        /// Deleting the tree in both hives first means no value from an earlier test survives; the
        /// false argument lets the delete pass when the key is missing.
        /// </summary>
        static void Store(string user, string password, Guid accountId)
        {
            Registry.CurrentUser.DeleteSubKeyTree(InfoKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(InfoKey, false);
            AccountInfo.UserName = user;
            AccountInfo.Password_RawText = password;
            AccountInfo.AccountID = accountId;
        }

        [Fact]
        public void StoredCredentialsAreReadBack()
        {
            var id = Guid.NewGuid();
            Store("someone@example.com", "secret-1", id);

            Assert.Equal("someone@example.com", AccountInfo.UserName);
            Assert.Equal("secret-1", AccountInfo.Password_RawText);
            // One password is kept in three forms: the raw text, an encrypted form that decrypts
            // back, and a hash.
            Assert.Equal(AccountInfo.EncryptPassword("secret-1"), AccountInfo.Password_Encrypted);
            Assert.Equal(AccountInfo.ComputeHash("secret-1"), AccountInfo.Password);
            Assert.Equal(id, AccountInfo.AccountID);
            Assert.True(AccountInfo.HasAccountID && AccountInfo.HasPassword && AccountInfo.HasUserName);
        }

        [Fact]
        public void EncryptionRoundTripsAndHashDependsOnText()
        {
            var encrypted = AccountInfo.EncryptPassword("pass word 123");
            Assert.NotEqual("pass word 123", encrypted);
            Assert.Equal("pass word 123", AccountInfo.DecryptPassword(encrypted));

            Assert.Equal(AccountInfo.ComputeHash("a"), AccountInfo.ComputeHash("a"));
            Assert.NotEqual(AccountInfo.ComputeHash("a"), AccountInfo.ComputeHash("b"));
            // The hash is repeatable and differs from the encrypted form, so the two cannot stand
            // in for each other.
            Assert.NotEqual(AccountInfo.ComputeHash("a"), AccountInfo.EncryptPassword("a"));
        }

        [Fact]
        public void HasCompleteInfoCases()
        {
            // An empty account id still counts as complete info.
            Store("someone@example.com", "secret-1", Guid.Empty);
            Assert.True(AccountInfo.HasCompleteInfo);

            Registry.LocalMachine.OpenSubKey(InfoKey, true).DeleteValue("Password");
            Registry.CurrentUser.OpenSubKey(InfoKey, true).DeleteValue("Password");
            // With the password gone from both hives the info is incomplete, even though the user
            // name is still stored.
            Assert.False(AccountInfo.HasCompleteInfo);

            Registry.CurrentUser.DeleteSubKeyTree(InfoKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(InfoKey, false);
            Assert.False(AccountInfo.HasCompleteInfo);
        }

        [Fact]
        public async Task AccountServicesAnswerForStoredCredentials()
        {
            Store("player@example.com", "player-pass", Guid.Empty);

            // With an empty stored id, TryAutoUpdate fills it from the service, so the stub's
            // player GUID becomes the stored AccountID.
            Assert.True(AccountInfo.TryAutoUpdate());
            Assert.Equal(new Guid(PlayerGuid), AccountInfo.AccountID);
            Assert.Equal(new Guid(PlayerGuid), AccountInfo.GetAccountID());
            Assert.Equal("Corner Cafe", (await AccountInfo.GetAccountInfo()).Data.BusinessName);
            // The time zone is looked up from the id the account reports.
            Assert.Equal("Europe/Berlin", AccountInfo.CustomerTimeZone.Id);
            var options = AccountInfo.GetAccountOptions();
            // 270 minutes, that is 4.5 hours, of player reload time from the account options.
            Assert.Equal(TimeSpan.FromMinutes(270), options.PlayerReloadTime);
            Assert.Equal("BMC-0043 offline", options.bmcs[1].BMC_ID + " " + options.bmcs[1].status);
            Assert.False(AccountInfo.IsActiveStaff);
            // The staff image URL is built from the account GUID and ends in
            // webimages/<guid>/logo.png.
            Assert.EndsWith("webimages/" + PlayerGuid + "/logo.png", AccountInfo.GetStaffImageURL());
        }

        [Fact]
        public async Task RefusedCredentialsGiveNoAnswers()
        {
            Store("player@example.com", "wrong-pass", new Guid(PlayerGuid));

            // TryAutoUpdate still returns true for refused credentials and the stored id is kept,
            // while the service calls below give null or an unsuccessful result.
            Assert.True(AccountInfo.TryAutoUpdate());
            Assert.Equal(new Guid(PlayerGuid), AccountInfo.AccountID);
            Assert.Null(AccountInfo.GetAccountID());
            Assert.Null(AccountInfo.GetAccountOptions());
            Assert.False((await AccountInfo.GetAccountInfo()).Success);
            Assert.Null(AccountInfo.CustomerTimeZone);
        }

        /// <summary>
        /// A password that this library cannot decrypt reads as empty, which TryAutoUpdate takes
        /// as the sign to replace it.
        /// </summary>
        [Fact]
        public void PasswordSavedInAnOlderFormReadsEmpty()
        {
            Store("player@example.com", "player-pass", Guid.Empty);
            // Overwrites the local-machine password with a hash made by another login library,
            // which this library cannot decrypt.
            Registry.LocalMachine.OpenSubKey(InfoKey, true).SetValue("Password", SolnelorEyeLoginSDK.SolnelorEyeLogin.Md5Encode("player-pass"));

            // The unreadable stored password reads as empty rather than throwing.
            Assert.Equal("", AccountInfo.Password_RawText);
        }

        [Fact]
        public void NodeInfoOfThisMachine()
        {
            var info = NodeInfo.GetNodeInfo();
            Assert.Equal(Dns.GetHostName(), info.MachineName);
            Assert.Equal(Environment.UserName, info.UserName);
            Assert.False(string.IsNullOrWhiteSpace(info.DomainName));
            // Only checked for presence, since the addresses depend on the machine.
            Assert.NotNull(info.IpAddresses);

            info = new NodeInfo { MachineName = "vm", UserName = "root", DomainName = "(none)", IpAddresses = new[] { "192.0.2.1", "192.0.2.2" } };
            // ToString lists the fields in order and joins the addresses with ", ".
            Assert.Equal("{ MachineName = vm, UserName = root, DomainName = (none), IpAddresses = 192.0.2.1, 192.0.2.2 }", info.ToString());
        }

        /// <summary>
        /// Opens a window with <paramref name="open"/> on a UI thread of its own, and calls
        /// <paramref name="drive"/> every 100 ms with the topmost open form (a MessageBox among
        /// them) until the window is closed.
        /// </summary>
        static T WithWindow<T>(Func<T> open, Action<Form> drive)
        {
            // Written on the UI thread and read after Join, which orders the write before the
            // read.
            T result = default(T);
            // Holds the first failure, from drive or from open, with its stack trace so it can be
            // rethrown on the test thread.
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                // A WinForms timer ticks through the message loop of the thread that created it,
                // which the dialog opened by open keeps running, so drive touches the form on its
                // own UI thread.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // The last visible open form is the topmost one: the dialog, or a message box
                    // it opened.
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    // After one failure nothing more is driven, so a broken step is not repeated
                    // every 100 ms.
                    if (form != null && error == null)
                    {
                        // Closing the form on failure ends the dialog, so open returns and the
                        // thread can finish.
                        try { drive(form); }
                        catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); form.Close(); }
                    }
                };
                timer.Start();
                // An error from drive wins over one from open, since the forced close may itself
                // make open fail.
                try { result = open(); }
                catch (Exception ex) { error = error ?? ExceptionDispatchInfo.Capture(ex); }
                timer.Dispose();
            });
            // WinForms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A window that never closes fails the test after 60 seconds instead of hanging it.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the window did not close");
            // Rethrows on the test thread, keeping the original stack trace.
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Searches child controls at every depth; Single fails unless exactly one control has that
        /// name.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// While the stored user is an active staff member (one of the users of the stored account)
        /// only OK counts.
        /// </summary>
        [Fact]
        public void PromptForInfoStoresWhatIsTyped()
        {
            Store("staff@example.com", "staff-pass", new Guid(PlayerGuid));

            // Cancel gives false; OK with typed values gives true and saves both.
            Assert.False(WithWindow(() => AccountInfo.PromptForInfo(null), form => Find<Button>(form, "_cancelButton").PerformClick()));
            Assert.True(WithWindow(() => AccountInfo.PromptForInfo(null), form =>
            {
                Find<TextBox>(form, "_userNameTextBox").Text = "player@example.com";
                Find<TextBox>(form, "_passwordTextBox").Text = "typed-pass";
                Find<Button>(form, "_okButton").PerformClick();
            }));
            Assert.Equal("player@example.com", AccountInfo.UserName);
            Assert.Equal("typed-pass", AccountInfo.Password_RawText);
        }

        /// <summary>
        /// Picks a user from the staff list and types a password, once for each step, each after
        /// the messages of the steps before it were shown and closed.
        /// </summary>
        [Fact]
        public void StaffLoginChecksPasswordAndStaffFlag()
        {
            Store("player@example.com", "player-pass", new Guid(PlayerGuid));
            var steps = new[]
            {
                Tuple.Create("staff@example.com", ""),
                Tuple.Create("staff@example.com", "wrong-pass"),
                Tuple.Create("alice@example.com", "alice-pass"),
                Tuple.Create("staff@example.com", "staff-pass"),
            };
            // Text of each message box shown, in order.
            var messages = new List<string>();
            // Number of steps begun; each step but the last should end in one message.
            var started = 0;
            // User name text shown after each pick from the list.
            var filled = new List<string>();

            string userName = null;
            var result = WithWindow(() => AccountInfo.ShowStaffLogin(null, "Tests", out userName), form =>
            {
                // A message box is recognised by its form's type name, and its text is read from
                // the form's private msgbox_text field by reflection.
                if (form.GetType().Name == "MessageBoxForm")
                {
                    messages.Add((string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form));
                    // Closing it lets the dialog go on, so the next step can start.
                    form.Close();
                    return;
                }
                var login = Find<Button>(form, "_loginButton");
                // A new step starts only once every earlier step's message was seen and the login
                // button is enabled; e.g. after the first step started is 1, so it waits until
                // messages holds one entry.
                if (started == messages.Count && started < steps.Length && login.Enabled)
                {
                    var step = steps[started++];
                    // Picking a value in the list should copy that user name into the text box,
                    // which filled records.
                    Find<ComboBox>(form, "_usernameConstant").SelectedValue = step.Item1;
                    filled.Add(Find<TextBox>(form, "_usernameTextBox").Text);
                    Find<TextBox>(form, "_passwordTextBox").Text = step.Item2;
                    // The click is posted, so it runs after this tick returns rather than inside
                    // it, where its message box would run a loop within the timer handler.
                    form.BeginInvoke((Action)login.PerformClick);
                }
            });

            Assert.Equal(steps.Select(s => s.Item1), filled);
            // An empty password, a wrong password and a user who is not staff each gave one
            // message; the staff login gave none and closed the dialog with true.
            Assert.Equal(3, messages.Count);
            Assert.Equal("Введите пароль.", messages[0]);
            Assert.StartsWith("Ошибка авторизации.", messages[1]);
            Assert.StartsWith("Доступ ограничен.", messages[2]);
            Assert.True(result);
            // The out parameter names the user who logged in.
            Assert.Equal("staff@example.com", userName);
        }
    }
}
