// Stand-in for the logging service (005 LoggerLibrary's ILoggerService):
// GET <base>ServerTime answers this machine's clock (local time, with its offset);
// POST <base>PostLog with a JSON body { accountID, playerID, time, type, application, values }
// stores the entry and prints it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    public static class LoggingService
    {
        /// <summary>
        /// The entries posted so far, in their order of arrival.
        /// </summary>
        static readonly List<JObject> Entries = new List<JObject>();

        public static void Handle(HttpListenerContext context, string path)
        {
            if (path == "ServerTime")
            {
                Program.Reply(context, 200, "application/json", JsonConvert.SerializeObject(DateTime.Now));
                return;
            }
            if (path != "PostLog" || context.Request.HttpMethod != "POST")
            {
                Program.Reply(context, 404, "text/plain", "No such method: " + path);
                return;
            }
            JObject entry;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                entry = JObject.Parse(reader.ReadToEnd());
            }
            Guid account;
            if (!Guid.TryParse((string)entry["accountID"], out account) || entry["time"]?.Type != JTokenType.Date
                || string.IsNullOrEmpty((string)entry["type"]) || string.IsNullOrEmpty((string)entry["application"]))
            {
                Program.Reply(context, 400, "text/plain", "accountID, time, type and application are required");
                return;
            }
            lock (Entries)
            {
                Entries.Add(entry);
                var values = entry["values"] as JObject;
                Console.WriteLine("PostLog #{0}: account {1}, time {2:o}, {3}, {4}: {5}", Entries.Count, account,
                    (DateTime)entry["time"], entry["type"], entry["application"],
                    values == null ? "" : string.Join(", ", values.Properties().Select(p => p.Name + "=" + p.Value)));
            }
            Program.Reply(context, 200, "application/json", "{}");
        }
    }
}
