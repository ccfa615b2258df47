// Stand-in for the media web service (003's PlayerWebSvc): player.php with action
// get_player_programs, remote_generate_list (p_id, duration) and remote_generate_list&template=1
// (p_id). It checks the Basic Authorization header against the accounts and answers from the
// "media" part of data.json: the user's programs, a program's playlist items (up to the duration
// asked for, when one is given) and its template, in the reply envelope the client trims.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStub
{
    public static class MediaService
    {
        // The client keeps the text from index 19 up to 29 characters before the end.
        const string Head = "successful\n<reply>\n";
        const string Tail = "\n</reply>\n<!-- media stub -->";

        public static void Handle(HttpListenerContext context, string path)
        {
            var query = context.Request.QueryString;
            var credentials = Program.BasicCredentials(context.Request);
            var player = Program.CheckCredentials(credentials.Item1, credentials.Item2) == null ? null :
                Program.Data["media"]["players"].Children<JObject>().FirstOrDefault(p =>
                    string.Equals((string)p["userName"], credentials.Item1, StringComparison.OrdinalIgnoreCase));
            if (path != "player.php")
            {
                Program.Reply(context, 404, "text/plain", "No such page: " + path);
            }
            else if (player == null)
            {
                Fail(context, "wrong user name or password");
            }
            else if (query["action"] == "get_player_programs")
            {
                var programs = UserPrograms(player).Select(p => p["program"]);
                Succeed(context, new JObject(
                    new JProperty("Successful", true),
                    new JProperty("PlayerPrograms", new JArray(programs)),
                    new JProperty("OfflineExpiryDate", player["offlineExpiryDate"]),
                    new JProperty("ProgramVersion", player["programVersion"])));
            }
            else if (query["action"] == "remote_generate_list")
            {
                var program = UserPrograms(player).FirstOrDefault(p => (string)p["program"]["ProgramID"] == query["p_id"]);
                if (program == null)
                {
                    Fail(context, "no such program: " + query["p_id"]);
                }
                else if (query["template"] == "1")
                {
                    Succeed(context, new JObject(
                        new JProperty("Successful", true),
                        new JProperty("PlaylistItems", program["template"]),
                        new JProperty("ValidationErrors", new JArray())));
                }
                else
                {
                    Succeed(context, new JObject(
                        new JProperty("Successful", true),
                        new JProperty("Message", ""),
                        new JProperty("PlaylistItems", new JArray(Playlist(program, int.Parse(query["duration"] ?? "0"))))));
                }
            }
            else
            {
                Fail(context, "unknown action: " + query["action"]);
            }
        }

        static JObject[] UserPrograms(JObject player) =>
            Program.Data["media"]["programs"].Children<JObject>()
                .Where(p => player["programIds"].Values<int>().Contains((int)p["program"]["ProgramID"])).ToArray();

        /// <summary>
        /// The program's items in order, as long as they fit in durationMins (all of them for 0);
        /// an item lasts from its audio in point to its audio out point, in seconds.
        /// </summary>
        static JObject[] Playlist(JObject program, int durationMins)
        {
            double total = 0;
            return program["items"].Children<JObject>().TakeWhile(item =>
            {
                total += double.Parse((string)item["audio_out_point"], CultureInfo.InvariantCulture) -
                    double.Parse((string)item["audio_in_point"], CultureInfo.InvariantCulture);
                return durationMins == 0 || total <= durationMins * 60;
            }).Select(item => new JObject(new JProperty("PlayableObject", item))).ToArray();
        }

        static void Succeed(HttpListenerContext context, JObject answer) =>
            Program.Reply(context, 200, "text/html", Head + answer.ToString(Formatting.None) + Tail);

        static void Fail(HttpListenerContext context, string message) =>
            Program.Reply(context, 200, "text/html", "failed: " + message);
    }
}
