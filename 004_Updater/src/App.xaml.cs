/*
 * Sets up and starts the updater's WPF process through a hand-written entry point. Main hooks
 * exception logging first, derives three flags from stored defaults and the command-line switches,
 * and registers scheduled tasks. It then builds the App and asks SingleInstance whether this copy
 * may go on. If another copy already runs, it shuts the services down and returns; otherwise it
 * enters the WPF message loop. App opens MainWindow, logs every unhandled exception, and answers
 * SingleInstance's requests to show the window or exit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using App.Instances;
using UAC_Library;

namespace Updater
{
    public class WPFApp
    {
        /// <summary>
        /// WPF windows need a single-threaded apartment, and Main runs the whole UI on this thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // These handlers are hooked before anything else, so a failure while reading settings
            // or registering tasks is still logged.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(App.OnUnhandledException);
            Dispatcher.CurrentDispatcher.UnhandledExceptionFilter += new DispatcherUnhandledExceptionFilterEventHandler(App.OnUnhandledExceptionFilter);
            Dispatcher.CurrentDispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(App.OnDispatcherUnhandledException);

            Core.Log(Core.ApplicationName, ResourceStringTable.ReadString(7725));

            // These stored values are only defaults. The switch checks below may replace them, and
            // a failure there keeps whatever was read here.
            bool preventInstall = ResourceBlob.ReadInt32(916) != 0;
            bool allowAdminReload = ResourceBlob.ReadInt32(920) != 0;
            bool allowSimpleRestart = ResourceBlob.ReadInt32(924) != 0;
            try
            {
                // Contains is LINQ's exact, case-sensitive match on whole arguments, so "-Install"
                // or "/install" do not match.
                if (args.Contains("-install"))
                {
                    UpdaterCore.InstallStarted = ResourceBlob.ReadInt32(928) != 0;
                }
                // Both -install and -preinstall take the same replacement value for
                // preventInstall.
                if (args.Contains("-install") || args.Contains("-preinstall"))
                {
                    preventInstall = ResourceBlob.ReadInt32(932) != 0;
                }
                if (args.Contains("-preinstall"))
                {
                    allowSimpleRestart = ResourceBlob.ReadInt32(936) != 0;
                }
                if (args.Contains("-nonadmin"))
                {
                    allowAdminReload = ResourceBlob.ReadInt32(940) != 0;
                }
            }
            catch
            {
            }
            Trace.WriteLine("App Main args: ");
            try
            {
                // The Highest-level task is only considered when this process is already elevated.
                // Its decision gets true when allowAdminReload equals the stored flag and false
                // when they differ.
                if (UACManager.IsRunAsAdmin())
                {
                    if (UACManager.ShouldCreateScheduledTask(allowAdminReload == (ResourceBlob.ReadInt32(944) != 0)))
                    {
                        UACManager.CreateScheduledTask(Core.ApplicationName, UACManager.ScheduledTasksRunLevel.Highest, allowSimpleRestart);
                    }
                }
            }
            catch (Exception ex)
            {
                Core.ExceptionLog(Core.ApplicationName, ResourceStringTable.ReadString(7875), ex, null, null, null);
            }
            try
            {
                // The Limited-level task is tried on every start, elevated or not. A failure is
                // logged and startup goes on.
                UACManager.CreateScheduledTask(Core.ApplicationName, UACManager.ScheduledTasksRunLevel.Limited, ResourceBlob.ReadInt32(956) != 0);
            }
            catch (Exception ex)
            {
                Core.ExceptionLog(Core.ApplicationName, ResourceStringTable.ReadString(7902), ex, null, null, null);
            }
            // The App must exist before the next line, because Application.Current is set by the
            // Application constructor and is null until then.
            App app = new App();
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App.OnDispatcherUnhandledException);
            App.args = args;
            // SingleInstance gets the app itself as its callback target, so it can call
            // ShowMainWindow and ExitApp on this copy.
            App._singleInstance = new SingleInstance.SingleInstance(app, "{4604D6A5-673F-4366-946C-D895CE61F43B}", Core.Logger);
            // When Make returns false (another copy runs), this process shuts down its services and
            // returns before the WPF loop ever starts.
            if (App._singleInstance.Make(preventInstall))
            {
                Exception ex = UpdaterSettings.GetLastError();
                if (ex != null)
                {
                    Core.ExceptionLog(Core.ApplicationName, "UAC_Request", ex.ToString());
                }
                try
                {
                    // If the version can't be read or formatted, CurrentVersion keeps its previous
                    // value and startup continues.
                    UpdaterCore.CurrentVersion = VersionHelpers.Ver(Core.CurrentApplication.ApplicationVersion).ToString();
                }
                catch { }
            }
            else
            {
                Core.Log(Core.ApplicationName, ResourceStringTable.ReadString(8073));
                // The services are closed in this order: updater core, then Discord presence, then
                // Core with a stored exit value.
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                UpdaterCore.Shutdown(ResourceBlob.ReadInt32(964) != 0);
                DiscordRpc.Shutdown();
                Core.Shutdown(ResourceBlob.ReadInt32(968));
                return;
            }
            // Run blocks until the application shuts down, and its exit code is discarded.
            app.InitializeComponent();
            _ = app.Run();
        }
    }

    /// <summary>
    /// The WPF application: it opens MainWindow, logs what fails unhandled, and is the copy that
    /// SingleInstance asks to show itself when another copy starts.
    /// </summary>
    public partial class App : Application, SingleInstance.ISingleInstanceApp
    {
        /// <summary>
        /// Main sets this before Run, so it holds the raw command line for the whole run.
        /// </summary>
        internal static string[] args;
        /// <summary>
        /// This is kept in a static so the single-instance link lives as long as the process.
        /// </summary>
        internal static SingleInstance.SingleInstance _singleInstance;

        /// <summary>
        /// Set by MainWindow: true once it has started in the tray, false when another copy asked
        /// for it before it was shown.
        /// </summary>
        internal static bool IsInitialized;

        /// <summary>
        /// OnExit sets this to true before the updater core is shut down.
        /// </summary>
        public bool IsExiting { get; private set; }

        /// <summary>
        /// True when the main window starts in the tray, i.e. when it isn't to be shown on startup.
        /// </summary>
        internal static bool GetTaskbarIconState()
        {
            return !UpdaterSettings.ShowOnStartup;
        }

        void App_Startup(object sender, StartupEventArgs e)
        {
            // Even a tray start still creates and shows the window, only minimized.
            MainWindow = new MainWindow { WindowState = GetTaskbarIconState() ? WindowState.Minimized : WindowState.Normal };
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The flag is raised first, so code running during UpdaterCore.Shutdown already sees
            // the app as exiting.
            IsExiting = true;
            UpdaterCore.Shutdown(true);
            base.OnExit(e);
        }

        /// <summary>
        /// Called from SingleInstance's thread when another copy starts while this one is exiting.
        /// </summary>
        public void ExitApp(SingleInstance.SingleInstance singleInstance)
        {
            // Application.Shutdown must run on the UI thread, so it is queued rather than called
            // on the caller's thread.
            Dispatcher.BeginInvoke(new Action(Shutdown));
        }

        public void FatalError(string errorMessage)
        {
            // The message is only logged; this does not end the process.
            Core.ExceptionLog(Core.ApplicationName, "FatalError", errorMessage);
        }

        public void ShowMainWindow()
        {
            // When no main window exists yet, the null check makes this do nothing.
            Updater.MainWindow.GetMainWindow()?.ShowFromOtherInstance();
        }

        internal static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Core.ExceptionLog(Core.ApplicationName, "UnhandledException", (Exception)e.ExceptionObject, null, null, null);
        }

        internal static void OnUnhandledExceptionFilter(object sender, DispatcherUnhandledExceptionFilterEventArgs e)
        {
            Core.ExceptionLog(Core.ApplicationName, "UnhandledExceptionFilter", e.Exception, null, null, null);
        }

        internal static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left unset, so after logging the exception still ends the application.
            Core.ExceptionLog(Core.ApplicationName, "DispatcherUnhandledException", e.Exception, null, null, null);
        }
    }
}
