/*
 * Fetches player data from a remote media web service over HTTP and turns the JSON replies into
 * typed objects. Each of the three static calls builds a query URL on the shared base address and
 * attaches headers from JSONAPI.AddAuthHeaders. It then downloads the reply as one string, cuts a
 * fixed number of characters off both ends and deserializes the rest with JavaScriptSerializer.
 * When the reply lacks the expected marker text, the call returns an empty result object instead
 * of parsing. The nested classes are the shapes the serializer fills, so their property names are
 * tied to the JSON member names.
 */
using System;
using System.Linq;

using System.Net;
using System.Web.Script.Serialization;

using CommonServices.Models;


namespace CommonServices
{
    public static class PlayerWebSvc
    {
        // The base URL of the media web service, from the environment variable MediaServiceUrl
        // when it is set.
        static string _wsbaseurl => Environment.GetEnvironmentVariable("MediaServiceUrl") ?? "https://lb.mediaservice.example/login/v10/websvc/";

        /// <summary>
        /// Downloads the program list for the given credentials and returns it as a Programs
        /// object. When the text "Programs" is absent from the reply, the returned object is new
        /// and unfilled.
        /// </summary>
        public static Programs GetPlayerPrograms(string user, string password)
        {
            // A new WebClient is made for each call, so the headers set here apply only to this
            // request.
            WebClient wc = new WebClient();
            wc.Headers = JSONAPI.AddAuthHeaders(user, password);

            // Because _wsbaseurl is a property, the environment variable is read again on every
            // call, so a change to it affects the next request.
            string url = _wsbaseurl + "player.php?action=get_player_programs";
            // DownloadString blocks until the whole reply has arrived. It throws WebException on a
            // connection or HTTP error, and that exception reaches the caller.
            string str = wc.DownloadString(url);

            Programs programs = new Programs();

            // This is a substring test, not the prefix test the other two calls use, so the marker
            // may appear anywhere in the reply.
            if (str.Contains("Programs"))
            {
                // Drops the first 19 and the last 29 characters, because the length argument is
                // the total minus 48. A 100-character reply keeps characters 19 through 70, 52 in
                // all. A reply shorter than 48 characters makes the length negative, and Substring
                // throws ArgumentOutOfRangeException.
                str = str.Substring(19, str.Length - 48);

                // Deserialize fills PlayerProgramData by matching JSON member names to its public
                // properties. Successful is parsed but not checked here.
                PlayerProgramData player = new JavaScriptSerializer().Deserialize<PlayerProgramData>(str);
                // If the parsed JSON has no PlayerPrograms member, the property stays null and
                // ToList throws ArgumentNullException.
                programs.Items = player.PlayerPrograms.ToList<ProgramItem>();
                // The expiry date and version are copied only on this branch, so an unfilled
                // Programs keeps their default values.
                programs.OfflineExpiryDate = player.OfflineExpiryDate;
                programs.ProgramVersion = player.ProgramVersion;
            }

            return programs;
        }

        /// <summary>
        /// Asks the server to generate a playlist for the program, optionally limited by
        /// durationMins. It returns the parsed result and also hands back the raw reply through
        /// json. With the default of 0, the query carries duration=0.
        /// </summary>
        public static PlaylistData GeneratePlaylistFromServer(int programID, string user, string password, out string json, int durationMins = 0)
        {
            WebClient wc = new WebClient();
            wc.Headers = JSONAPI.AddAuthHeaders(user, password);

            // programID and durationMins are integers, so they are joined into the query without
            // escaping.
            string url = _wsbaseurl + "player.php?action=remote_generate_list&p_id=" + programID + "&duration=" + durationMins;
            string str = wc.DownloadString(url);
            
            // json is set before the success check, so the caller gets the raw reply on both
            // branches, including when an empty PlaylistData is returned.
            json = str;

            // IndexOf(...) == 0 requires the reply to begin with "successful". If that text
            // appears anywhere else, the call takes the failure branch.
            if (str.IndexOf("successful") == 0)
            {
                // This is the same fixed trim as in GetPlayerPrograms: 19 characters off the front
                // and 29 off the end.
                str = str.Substring(19, str.Length - 48);

                JavaScriptSerializer jss = new JavaScriptSerializer();
                // Raises the serializer's default input length limit, above which Deserialize
                // throws, so large playlists can be parsed.
                jss.MaxJsonLength = Int32.MaxValue;

                return jss.Deserialize<PlaylistData>(str);
            }
            else
            {
                // The empty object has null PlaylistItems, a null Message and Successful false, so
                // callers need to check it before iterating.
                return new PlaylistData();
            }
        }

        /// <summary>
        /// Sends the same action as GeneratePlaylistFromServer, adding template=1 and no duration,
        /// and parses the reply into TemplateData. Here programID is a long rather than an int.
        /// </summary>
        public static TemplateData GetTemplateFromServer(long programID, string user, string password)
        {
            WebClient wc = new WebClient();
            wc.Headers = JSONAPI.AddAuthHeaders(user, password);

            string url = _wsbaseurl + "player.php?action=remote_generate_list&template=1&p_id=" + programID;
            string str = wc.DownloadString(url);

            if (str.IndexOf("successful") == 0)
            {
                // MaxJsonLength is not raised here, so a reply over the default limit throws,
                // unlike in the playlist call.
                str = str.Substring(19, str.Length - 48);

                return new JavaScriptSerializer().Deserialize<TemplateData>(str);
            }
            else
            {
                // The empty TemplateData has null arrays and Successful false.
                return new TemplateData();
            }
        }

        /// <summary>
        /// Describes the program-list reply. GetPlayerPrograms copies PlayerPrograms,
        /// OfflineExpiryDate and ProgramVersion from it into a Programs object.
        /// </summary>
        public class PlayerProgramData
        {
            bool _success;
            public bool Successful
            {
                get { return _success; }
                set { _success = value; }
            }

            ProgramItem[] _programs;
            public ProgramItem[] PlayerPrograms
            {
                get { return _programs; }
                set { _programs = value; }
            }

            DateTime _expires;
            public DateTime OfflineExpiryDate
            {
                get { return _expires; }
                set { _expires = value; }
            }

            int _version;
            public int ProgramVersion
            {
                get { return _version; }
                set { _version = value; }
            }
        }

        /// <summary>
        /// Describes the playlist reply, and is also the empty object returned when the prefix
        /// check fails.
        /// </summary>
        public class PlaylistData
        {
            PlayableObjectInfo[] _items;
            public PlayableObjectInfo[] PlaylistItems
            {
                get { return _items; }
                set { _items = value; }
            }

            bool _success;
            public bool Successful
            {
                get { return _success; }
                set { _success = value; }
            }
            
            string _message;
            public string Message
            {
                get { return _message; }
                set { _message = value; }
            }
            
            /// <summary>
            /// Wraps one PlayableObject, so each array element matches a JSON object that holds a
            /// PlayableObject member.
            /// </summary>
            public class PlayableObjectInfo
            {
                PlayableObject _playableObject;
                public PlayableObject PlayableObject
                {
                    get { return _playableObject; }
                    set { _playableObject = value; }
                }
            }

            /// <summary>
            /// These auto-properties are named exactly as the JSON members, so renaming one stops
            /// the serializer from filling it. bpm is nullable and stays null when absent, while
            /// mmserial, rating and on_disk fall back to 0 or false.
            /// </summary>
            public class PlayableObject
            {
                public string audio_file_hash { get; set; }
                public string explicit_audio_file_hash { get; set; }
                public string video_file_hash { get; set; }
                public string explicit_video_file_hash { get; set; }
                public string legacy_in_point { get; set; }
                public string explicit_audio_out_point { get; set; }
                public string video_out_point { get; set; }
                public float rating { get; set; }
                public string explicit_video_out_point { get; set; }
                public int? bpm { get; set; }
                public string feat { get; set; }
                public int mmserial { get; set; }
                public string[] all_cats { get; set; }
                public string audio_in_point { get; set; }
                public string video_in_point { get; set; }
                public string name { get; set; }
                public string audio_out_point { get; set; }
                public string regen_mode { get; set; }
                public string legacy_out_point { get; set; }
                public string explicit_audio_in_point { get; set; }
                public string artist { get; set; }
                public string legacy_file { get; set; }
                public string date_added { get; set; }
                public string explicit_video_in_point { get; set; }
                public string type { get; set; }
                public string explicit_mmserial { get; set; }
                public bool on_disk { get; set; }
                public string content_type { get; set; }
                public string media { get; set; }
                public string description { get; set; }
            }
        }

        /// <summary>
        /// Describes the template reply. Validation errors can appear both in the top-level array
        /// and on each list entry.
        /// </summary>
        public class TemplateData
        {
            PlaylistItemArray[] _items;
            public PlaylistItemArray[] PlaylistItems
            {
                get { return _items; }
                set { _items = value; }
            }

            ValidationError[] _errors;
            public ValidationError[] ValidationErrors
            {
                get { return _errors; }
                set { _errors = value; }
            }

            bool _success;
            public bool Successful
            {
                get { return _success; }
                set { _success = value; }
            }

            /// <summary>
            /// One entry in the template list: a GeneratableObject paired with an optional
            /// ValidationError and its own regen_mode string.
            /// </summary>
            public class PlaylistItemArray
            {
                int _id;
                public int id
                {
                    get { return _id; }
                    set { _id = value; }
                }

                GeneratableObject _generatableObject;
                public GeneratableObject GeneratableObject
                {
                    get { return _generatableObject; }
                    set { _generatableObject = value; }
                }

                ValidationError _validation;
                public ValidationError ValidationError
                {
                    get { return _validation; }
                    set { _validation = value; }
                }

                string _regen;
                public string regen_mode
                {
                    get { return _regen; }
                    set { _regen = value; }
                }
            }

            /// <summary>
            /// All numeric properties are plain ints except rating_min and rating_max. Those two
            /// are nullable, so an absent rating bound stays null instead of becoming 0.
            /// </summary>
            public class GeneratableObject
            {
                int _id;
                public int id
                {
                    get { return _id; }
                    set { _id = value; }
                }
                string _name;
                public string name
                {
                    get { return _name; }
                    set { _name = value; }
                }
                string _type;
                public string type
                {
                    get { return _type; }
                    set { _type = value; }
                }
                int _bpmMin;
                public int bpm_min
                {
                    get { return _bpmMin; }
                    set { _bpmMin = value; }
                }
                int _bpmMax;
                public int bpm_max
                {
                    get { return _bpmMax; }
                    set { _bpmMax = value; }
                }
                int? _ratingMin;
                public int? rating_min
                {
                    get { return _ratingMin; }
                    set { _ratingMin = value; }
                }
                int? _ratingMax;
                public int? rating_max
                {
                    get { return _ratingMax; }
                    set { _ratingMax = value; }
                }
                int _catRpt;
                public int cat_rpt
                {
                    get { return _catRpt; }
                    set { _catRpt = value; }
                }
                int _artistRpt;
                public int artist_rpt
                {
                    get { return _artistRpt; }
                    set { _artistRpt = value; }
                }
                string _regen;
                public string regen_mode
                {
                    get { return _regen; }
                    set { _regen = value; }
                }
                /// <summary>
                /// Joins nine fields into a single line of text and leaves out regen_mode. A null
                /// rating bound formats as empty text, for example "rating_min: , rating_max: 5".
                /// </summary>
                public override string ToString()
                {
                    return String.Format("id: {0}; name: {1}; type: {2}; bpm_min: {3}; bpm_max: {4}; rating_min: {5}, rating_max: {6}; cat_rpt: {7}; artist_rpt: {8}",
                    id, name, type, bpm_min, bpm_max, rating_min, rating_max, cat_rpt, artist_rpt);
                }
            }

            /// <summary>
            /// count is held as a string, so any numeric use needs parsing by the caller.
            /// </summary>
            public class ValidationError
            {
                int _id;
                public int id
                {
                    get { return _id; }
                    set { _id = value; }
                }
                string _name;
                public string name
                {
                    get { return _name; }
                    set { _name = value; }
                }
                string _description;
                public string description
                {
                    get { return _description; }
                    set { _description = value; }
                }
                string _count;
                public string count
                {
                    get { return _count; }
                    set { _count = value; }
                }
            }
        }
    }
}
