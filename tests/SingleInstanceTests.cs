/*
 * Checks SingleInstance under one unique name. The first Make returns true. A later copy's Make
 * returns false and makes the first copy's app show its main window. Once the first copy is
 * disposed and the name is released, Make returns true again. App records the callbacks that
 * SingleInstance makes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LoggerLibrary;
using SingleInstance;
using Xunit;

namespace Tests
{
    public class SingleInstanceTests
    {
        /// <summary>
        /// ShowMainWindow sets Shown and FatalError keeps the message; ExitApp throws rather than
        /// exit the test process.
        /// </summary>
        class App : ISingleInstanceApp
        {
            public readonly ManualResetEventSlim Shown = new ManualResetEventSlim();
            public string Error;

            public bool IsExiting => false;
            public void FatalError(string errorMessage) => Error = errorMessage;
            public void ShowMainWindow() => Shown.Set();
            public void ExitApp(SingleInstance.SingleInstance singleInstance) => throw new InvalidOperationException("not exiting");
        }

        [Fact]
        public void MakeIsTrueForTheFirstCopy_FalseForALaterOneWhichShowsTheFirst_TrueAgainAfterDispose()
        {
            var logger = new Logger("SingleInstanceTests", false, LoggerTests.Account(9));
            // A fresh Guid, so no earlier run or other process holds the name.
            var name = "SingleInstanceTests." + Guid.NewGuid();
            var firstApp = new App();
            var laterApp = new App();
            using (var first = new SingleInstance.SingleInstance(firstApp, name, logger))
            {
                Assert.True(first.Make());
                using (var later = new SingleInstance.SingleInstance(laterApp, name, logger))
                {
                    Assert.False(later.Make(showFirstInstance: true));
                }
                // The first copy is shown asynchronously, so the test waits up to five seconds.
                Assert.True(firstApp.Shown.Wait(5000));
                Assert.False(laterApp.Shown.IsSet);
                Assert.Null(firstApp.Error ?? laterApp.Error);

                // A third copy is answered and shows the first too.
                firstApp.Shown.Reset();
                using (var third = new SingleInstance.SingleInstance(new App(), name, logger))
                {
                    // Run on a task with a ten-second limit, so a Make that never returns fails
                    // the test instead of hanging it.
                    var made = Task.Run(() => third.Make(showFirstInstance: true));
                    Assert.True(made.Wait(10000) && !made.Result);
                }
                Assert.True(firstApp.Shown.Wait(5000));
            }
            // Mono lets go of the name a moment after the registered waits end.
            Assert.True(LoggerTests.Eventually(() =>
            {
                // True once the name can no longer be opened. A handle that did open is closed, so
                // it does not itself keep the name alive.
                if (!EventWaitHandle.TryOpenExisting(name, out var open))
                    return true;
                open.Close();
                return false;
            }));
            using (var next = new SingleInstance.SingleInstance(new App(), name, logger))
            {
                Assert.True(next.Make());
            }
        }
    }
}
