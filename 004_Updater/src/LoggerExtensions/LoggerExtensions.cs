/*
 * Builds a string-keyed summary dictionary for each log call and hands it to the Logger's own
 * LogError or LogInformation. All three methods share the keys Action, Errors, ProductGuid and
 * ProductVersionGuid, adding the optional ones only when a value is given.
 */
using SerializeDictionary;
using System;

namespace Updater.LoggerExtensions
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Logs exception details including action, exception, product guid, product version guid, and any additional exception details
        /// </summary>
        public static void LogException(this LoggerLibrary.Logger logger ,string operation, Exception ex, Nullable<Guid> ProductGUID = null, Nullable<Guid> ProductVersionGUID = null, string details = null)
        {
            SerializableDictionary<string, string> summary = new SerializableDictionary<string, string>();
            summary.Add("Action", "[Error] " + operation);
            // ex must not be null, since ToString is called on it directly.
            summary.Add("Errors", ex.ToString());

            // A Guid? compared to null is false only when it holds a value, so unset ids add no
            // key.
            if(ProductGUID != null)
            {
                summary.Add("ProductGuid", ProductGUID.ToString());
            }

            if(ProductVersionGUID != null)
            {
                summary.Add("ProductVersionGuid", ProductVersionGUID.ToString());
            }

            // With details "retry", Errors becomes the exception text followed by ". retry"; a
            // null or empty details leaves it unchanged.
            if (details != null && details != "")
            {
                summary["Errors"] = summary["Errors"] + ". " + details;
            }

            // This binds to the Logger's dictionary-taking method. No extension here takes a
            // single dictionary, so it does not recurse.
            logger.LogError(summary);
        }

        /// <summary>
        /// Logs the given operation and details as a progress update.
        /// </summary>
        public static void LogProgress(this LoggerLibrary.Logger logger ,string operation, Nullable<Guid> ProductVersionGUID = null, string details = "")
        {
            SerializableDictionary<string, string> summary = new SerializableDictionary<string, string>();
            summary.Add("Action", operation);

            if (ProductVersionGUID != null)
            {
                summary.Add("ProductVersionGuid", ProductVersionGUID.ToString());
            }
            
            if (details != null && details != "")
            {
                // Progress details go under the Errors key, the same key the error methods fill.
                summary.Add("Errors", details);
            }

            logger.LogInformation(summary);
        }

        /// <summary>
        /// Logs the given error and operation. Specify component guids later in the process if they're known.
        /// </summary>
        public static void LogError(this LoggerLibrary.Logger logger, string operation, string error, Nullable<Guid> ProductVersionGUID = null)
        {
            SerializableDictionary<string, string> summary = new SerializableDictionary<string, string>();
            summary.Add("Action", operation);

            // Unlike LogException, a null or empty error omits the Errors key entirely.
            if (error != null && error != "")
            {
                summary.Add("Errors", error);
            }

            if (ProductVersionGUID != null)
            {
                summary.Add("ProductVersionGuid", ProductVersionGUID.ToString());
            }
            
            logger.LogError(summary);
        }
    }
}
