using System;
using System.Collections.Generic;
using AccountInfoLibrary;
using LoggerLibrary;
using Updater.LoggerExtensions;

namespace Updater
{
    /// <summary>
    /// The application's name, its loggers, its version and the account's settings.
    /// </summary>
    public static class Core
    {
        public const string ApplicationName = "Updater";

        private static readonly Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();

        /// <summary>
        /// The running application's logger.
        /// </summary>
        public static Logger Logger
        {
            get { return GetLogger(ApplicationName); }
        }

        /// <summary>
        /// The account's options, as the account service gives them now. PlayerReloadTime is the
        /// player's daily reload time.
        /// </summary>
        public static AccountInfo.AccountOptions Settings
        {
            get { return AccountInfo.GetAccountOptions(); }
        }

        private static Logger GetLogger(string application)
        {
            lock (loggers)
            {
                Logger logger;
                if (!loggers.TryGetValue(application, out logger))
                {
                    logger = new Logger(application);
                    loggers.Add(application, logger);
                }
                return logger;
            }
        }

        public static void Log(string application, string text)
        {
            GetLogger(application).LogInformation(text);
        }

        public static void ExceptionLog(string application, string operation, Exception ex, Guid? productGuid, Guid? productVersionGuid, string details)
        {
            GetLogger(application).LogException(operation, ex, productGuid, productVersionGuid, details);
        }

        public static void ExceptionLog(string application, string operation, string error)
        {
            LoggerExtensions.LoggerExtensions.LogError(GetLogger(application), operation, error);
        }

        /// <summary>
        /// Writes every logger's entries to its file, with numRetries attempts each.
        /// </summary>
        public static void Shutdown(int numRetries)
        {
            lock (loggers)
            {
                foreach (Logger logger in loggers.Values)
                {
                    logger.FlushToDisk(numRetries);
                }
            }
        }

        public static class CurrentApplication
        {
            public static Version ApplicationVersion
            {
                get { return typeof(Core).Assembly.GetName().Version; }
            }
        }
    }
}
