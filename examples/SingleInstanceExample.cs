using System;
using System.Threading;
using LoggerLibrary;
using SingleInstance;

namespace Examples
{
    /// <summary>
    /// single: Make on a first and a second SingleInstance with one name (Mono sees named events
    /// within one process only), printing what each returned and what each app was told.
    /// </summary>
    public static class SingleInstanceExample
    {
        public static int Run(string[] args)
        {
            var logger = new Logger("SingleInstanceExample");
            using (var first = new SingleInstance.SingleInstance(new ExampleApp("first"), "SecurityExamples.single", logger))
            using (var second = new SingleInstance.SingleInstance(new ExampleApp("second"), "SecurityExamples.single", logger))
            {
                Console.WriteLine("first Make(): " + first.Make());
                Console.WriteLine("second Make(showFirstInstance: true): " + second.Make(true));
                // The first copy's show callback runs on a thread pool thread.
                Thread.Sleep(500);
            }
            return 0;
        }

        class ExampleApp : ISingleInstanceApp
        {
            readonly string name;

            public ExampleApp(string name)
            {
                this.name = name;
            }

            public bool IsExiting => false;

            public void FatalError(string errorMessage) => Console.WriteLine(name + " told FatalError: " + errorMessage);

            public void ShowMainWindow() => Console.WriteLine(name + " told ShowMainWindow");

            public void ExitApp(SingleInstance.SingleInstance singleInstance) => Console.WriteLine(name + " told ExitApp");
        }
    }
}
