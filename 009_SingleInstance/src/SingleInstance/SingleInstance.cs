/*
 * Keeps one copy of an application acting as the first instance, using named event wait handles
 * whose names all derive from one base name. Make looks for the running event: if it is absent,
 * this copy creates the show and running events and registers thread-pool callbacks on them. If it
 * exists, this copy keeps signalling it and waits on a command-line event for the first copy's
 * reply; a reply makes Make return false, optionally after signalling the show event. With no
 * reply, it kills other processes of the same name and takes over. Dispose unregisters the
 * callbacks and closes the handles.
 */
using LoggerLibrary;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace SingleInstance
{
    public class SingleInstance : IDisposable
    {
        private readonly ISingleInstanceApp siApp = null;
        private EventWaitHandle applicationRunningEvent = null; //used to check if we are the first instance of the application
        private RegisteredWaitHandle applicationRunningWait = null;
        private EventWaitHandle showFirstInstanceEvent = null; //used if we are the first instance to communicate with other instances of the application
        private RegisteredWaitHandle showFirstInstanceWait = null;
        private readonly Logger Logger = null;
        /// <summary>
        /// All three names are set once in the constructor and are how other processes find the
        /// same events.
        /// </summary>
        readonly string ApplicationRunningEventName = "";
        readonly string CommandlineEventName = "";
        readonly string ShowFirstInstanceEventName = "";
        /// <summary>
        /// For an eventName of "App" the names are "App", "App_CommandLine" and
        /// "App_ShowFirstInstance".
        /// </summary>
        public SingleInstance(ISingleInstanceApp siApp, string eventName, Logger logger)
        {
            this.siApp = siApp;
            Logger = logger;
            ApplicationRunningEventName = eventName;
            CommandlineEventName = string.Format("{0}_CommandLine", eventName);
            ShowFirstInstanceEventName = string.Format("{0}_ShowFirstInstance", eventName);
        }

        /// <returns>true if this is the first running instance.</returns>
        public bool Make(bool showFirstInstance = false)
        {
            // Exceptions not caught by the inner handlers, such as from TryOpenExisting, reach the
            // outer catch, which makes this copy the first instance.
            try
            {
                // With no running event, no copy is listening, so this copy becomes the first
                // directly.
                if (!EventWaitHandle.TryOpenExisting(ApplicationRunningEventName, out var alreadyRunning))
                {
                    return MakeSingleInstance();
                }

                // Becomes true only if the first copy sets the command-line event during the
                // waiting loop below.
                var answered = false;
                try
                {
                    try
                    {
                        var currentProcess = Process.GetCurrentProcess();
                        var securitySettings = new EventWaitHandleSecurity();
                        // The world SID gets Synchronize and Modify rights so processes under
                        // other accounts can wait on and set the event.
                        securitySettings.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));
                        EventWaitHandle commandLineHandle = null;
                        try
                        {
                            // AutoReset means one Set releases a single WaitOne and then resets;
                            // if another waiting copy already made the event, created is false and
                            // they share it.
                            commandLineHandle = new EventWaitHandle(false, EventResetMode.AutoReset, CommandlineEventName, out bool created, securitySettings);
                            if (!created)
                            {
                                Logger.LogInformation("Event created already.");
                            }
                            // Tests that this process appears among processes with its own name;
                            // the loop repeats on the same test.
                            if (Process.GetProcessesByName(currentProcess.ProcessName).Any(p => p.Id == currentProcess.Id))
                            {
                                // Each pass sets the running event and waits up to one second for
                                // a reply, ending on a reply or after ten minutes, so roughly 600
                                // passes at most.
                                var stopWatch = Stopwatch.StartNew();
                                do
                                {
                                    alreadyRunning.Set();
                                    answered = commandLineHandle.WaitOne(TimeSpan.FromSeconds(1));
                                    if (answered)
                                    {
                                        break;
                                    }
                                    if (stopWatch.Elapsed >= TimeSpan.FromMinutes(10))
                                    {
                                        break;
                                    }
                                } while (Process.GetProcessesByName(currentProcess.ProcessName).Any(p => p.Id == currentProcess.Id));
                            }
                        }
                        finally
                        {
                            if (commandLineHandle != null)
                            {
                                commandLineHandle.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogInformation("Error: " + ex.ToString());
                    }
                }
                finally
                {
                    // The handle opened by TryOpenExisting is closed whether the wait got a reply,
                    // timed out or threw.
                    if (alreadyRunning != null)
                    {
                        alreadyRunning.Close();
                    }
                }
                // A reply means a live first copy handled the signal, so this copy stands aside.
                if (answered)
                {
                    Logger.LogInformation("Running as the second instance of the application");
                    if (showFirstInstance)
                    {
                        try
                        {
                            Logger.LogInformation("Showing first instance.");
                            // Wakes the running copy's show callback, which calls siApp.ShowMainWindow.
                            // If that copy never made the show event, OpenExisting throws and the
                            // empty catch ignores it.
                            EventWaitHandle.OpenExisting(ShowFirstInstanceEventName).Set();
                        }
                        catch
                        {

                        }
                    }
                    // False tells the caller this is not the first instance.
                    return false;
                }
                // No reply within the loop, or an error in it, leads here: other processes with
                // this name are killed and this copy takes over.
                try
                {
                    {
                        var currentProcess = Process.GetCurrentProcess();
                        var killedAny = false;
                        // Processes are matched by name only, so every other process with the same
                        // name as this one is killed.
                        foreach (var p in Process.GetProcessesByName(currentProcess.ProcessName).Where(p => p.Id != currentProcess.Id))
                        {
                            Logger.LogInformation($"KILLING OTHER PROCESS id: {p.Id}");
                            killedAny = true;
                            p.Kill();
                            // A process still alive after 500 ms leads to the catch below, which
                            // reports to siApp.FatalError and registers no events for this copy,
                            // which is then not the first.
                            if (!p.WaitForExit(500))
                            {
                                throw new Exception("Failed to Exit");
                            }
                        }
                        if (killedAny)
                        {
                            Logger.LogInformation("Killed other instance of the application.");
                        }
                    }
                    // Runs only after every matched process has exited within its 500 ms wait.
                    return MakeSingleInstance();
                }
                catch (Exception ex)
                {
                    // Failures are handed to siApp.FatalError and this copy does not claim the
                    // first-instance role.
                    siApp.FatalError("Error in Make." + ex.ToString());
                    return false;
                }
            }
            catch (Exception)
            {
                // Treats an unexpected error as if no other copy were running.
                return MakeSingleInstance();
            }
        }


        /// <summary>
        /// The show event is made before the running event, so a later copy that finds the running
        /// event can also open the show event; the result comes only from the running event.
        /// </summary>
        private bool MakeSingleInstance()
        {
            Logger.LogInformation("Running as the first instance of the application.");
            CreateShowFirstInstanceEvent();
            return CreateApplicationRunningEvent();
        }

        bool CreateApplicationRunningEvent()
        {
            var securitySettings = new EventWaitHandleSecurity();
            securitySettings.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));

            applicationRunningEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ApplicationRunningEventName, out bool createdNew, securitySettings);
            // The running event already exists, so another copy owns it; this copy registers no
            // handler, answers no later copies and is not the first.
            if (!createdNew)
            {
                Logger.LogInformation("Event Wait Handle was not created.");
                applicationRunningEvent.Close();
                return false;
            }

            // Registered to run on every signal on the running event, so this copy answers each
            // later copy until Dispose unregisters it.
            applicationRunningWait = ThreadPool.RegisterWaitForSingleObject(
                applicationRunningEvent, ApplicationRunningEventSignaled, null, Timeout.Infinite, false
            );
            // applicationRunningEvent stays open until Dispose: under Mono a registered wait does
            // not keep the named event alive, and a later copy would not find it.
            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread each time a later copy sets the running event; the infinite
        /// timeout means timedOut is false here.
        /// </summary>
        private void ApplicationRunningEventSignaled(object state, bool timedOut)
        {
            // While exiting, no reply is sent, so the waiting copy keeps signalling until its loop
            // ends and then kills remaining processes with this name.
            if (siApp.IsExiting)
            {
                Logger.LogInformation("Closing Application.");
                siApp.ExitApp(this);

            }
            else
            {
                Logger.LogInformation("Not Closing Application: App may try to Show itself.");
                try
                {
                    // Setting the waiting copy's command-line event releases its WaitOne and makes
                    // its Make return false; if that event is gone, OpenExisting throws and the
                    // catch logs it.
                    EventWaitHandle.OpenExisting(CommandlineEventName).Set();
                }
                catch
                {
                    Logger.LogInformation("Issue Showing itself.");
                }
            }
        }

        private void CreateShowFirstInstanceEvent()
        {
            var securitySettings = new EventWaitHandleSecurity();
            securitySettings.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));
            // A callback is registered whether or not the event already existed.
            showFirstInstanceEvent = new EventWaitHandle(false, EventResetMode.AutoReset, this.ShowFirstInstanceEventName, out bool createdNew, securitySettings);
            showFirstInstanceWait = ThreadPool.RegisterWaitForSingleObject(
                showFirstInstanceEvent, this.ShowFirstInstanceEventSignaled, null, Timeout.Infinite, false
            );
        }

        /// <summary>
        /// Called on a thread-pool thread, not the thread that called Make.
        /// </summary>
        private void ShowFirstInstanceEventSignaled(object state, bool timedOut)
        {
            siApp.ShowMainWindow();
        }

        #region IDisposable Members

        /// <summary>
        /// Implement IDisposable to close the event wait handles and unregister the app events.
        /// </summary>
        public void Dispose()
        {
            // Each wait is unregistered before its event is closed, so no callback stays
            // registered on a closed handle.
            if (applicationRunningEvent != null)
            {
                if (applicationRunningWait != null)
                {
                    applicationRunningWait.Unregister(null);
                }
                applicationRunningEvent.Close();
            }
            if (showFirstInstanceEvent != null)
            {
                if (showFirstInstanceWait != null)
                {
                    showFirstInstanceWait.Unregister(null);
                }
                showFirstInstanceEvent.Close();

            }
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

    }
}
