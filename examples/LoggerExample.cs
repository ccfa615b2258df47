using System;
using System.IO;
using System.Linq;
using System.Threading;
using AccountInfoLibrary;
using LoggerLibrary;

namespace Examples
{
    /// <summary>
    /// logger &lt;application&gt; &lt;message&gt;…: logs each message (the first one six more times within a
    /// second) under the stored account, flushes, and prints the log file. With LoggingServiceUrl
    /// set and upload allowed it waits for the timed upload and prints the file again.
    /// </summary>
    public static class LoggerExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: logger <application> <message>...");
                return 2;
            }
            var logger = new Logger(args[0]);
            foreach (var message in args.Skip(1))
            {
                logger.LogInformation(message);
            }
            for (int i = 0; i < 6; i++)
            {
                logger.LogInformation(args[1]);
            }
            logger.FlushToDisk();
            // The Logger keeps its files in <CommonApplicationData>\<account>\Logger.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AccountInfo.AccountID + "\\Logger");
            Print(folder, args[0]);
            if (logger.AllowUpload && Environment.GetEnvironmentVariable("LoggingServiceUrl") != null)
            {
                for (int i = 0; i < 100 && !IsEmpty(folder, args[0]); i++)
                {
                    Thread.Sleep(200);
                }
                Console.WriteLine("After the upload (server time offset " + logger.ServerTimeDifference + "):");
                Print(folder, args[0]);
            }
            return 0;
        }

        static void Print(string folder, string application)
        {
            foreach (var file in Directory.GetFiles(folder, application + "*"))
            {
                Console.WriteLine(file);
                Console.WriteLine(File.ReadAllText(file));
            }
        }

        static bool IsEmpty(string folder, string application)
        {
            try
            {
                return Directory.GetFiles(folder, application + "*").All(f => !File.ReadAllText(f).Contains("<LogEntry>"));
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
