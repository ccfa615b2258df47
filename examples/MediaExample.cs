/*
 * Calls three PlayerWebSvc methods in turn with one set of credentials: the user's program list, a
 * generated playlist for one program, and that program's template, printing each result. A failed
 * playlist ends the run with exit code 1 and prints the returned JSON text. A failed template is
 * only reported. Usage errors return 2.
 */
using System;
using CommonServices;

namespace Examples
{
    /// <summary>
    /// media &lt;user&gt; &lt;password&gt; &lt;programId&gt; [durationMins]: the user's programs, the playlist
    /// generated for the program and its template, from the media web service (MediaServiceUrl).
    /// </summary>
    public static class MediaExample
    {
        public static int Run(string[] args)
        {
            // Three or four arguments are accepted; any other count is a usage error.
            if (args.Length < 3 || args.Length > 4)
            {
                Console.Error.WriteLine("usage: media <user> <password> <programId> [durationMins]");
                return 2;
            }
            string user = args[0], password = args[1];
            // int.Parse throws FormatException on text that is not a number. That exception is not
            // caught here, so a bad programId or duration ends the program.
            int programId = int.Parse(args[2]);
            // Without a fourth argument, 0 is passed as the duration.
            int duration = args.Length > 3 ? int.Parse(args[3]) : 0;

            var programs = PlayerWebSvc.GetPlayerPrograms(user, password);
            // The yyyy-MM-dd format shows only the date part of the offline expiry.
            Console.WriteLine("programs: " + programs.Items.Count + ", version " + programs.ProgramVersion + ", offline until " + programs.OfflineExpiryDate.ToString("yyyy-MM-dd"));
            foreach (var program in programs.Items)
                Console.WriteLine("  " + program.ProgramID + " " + program.ProgramName + " (" + program.ProgramGroup + ", " + program.ProgramMedia + ", version " + program.ProgramVersion + ")");

            string json;
            // json receives the reply text, which is printed only when the playlist is
            // unsuccessful.
            var playlist = PlayerWebSvc.GeneratePlaylistFromServer(programId, user, password, out json, duration);
            if (!playlist.Successful)
            {
                Console.WriteLine("playlist failed: " + json);
                return 1;
            }
            Console.WriteLine("playlist of " + programId + ": " + playlist.PlaylistItems.Length + " items");
            // PlaylistItems is read only after Successful has been checked. The audio in and out
            // points are shown as a bracketed range.
            foreach (var item in playlist.PlaylistItems)
                Console.WriteLine("  " + item.PlayableObject.type + " " + item.PlayableObject.name + " - " + item.PlayableObject.artist + " [" + item.PlayableObject.audio_in_point + ".." + item.PlayableObject.audio_out_point + "]");

            var template = PlayerWebSvc.GetTemplateFromServer(programId, user, password);
            Console.WriteLine("template of " + programId + ": " + (template.Successful ? template.PlaylistItems.Length + " items" : "failed"));
            // Items are listed only when the template call succeeded.
            if (template.Successful)
                foreach (var item in template.PlaylistItems)
                    Console.WriteLine("  " + item.id + " " + item.GeneratableObject);
            return 0;
        }
    }
}
