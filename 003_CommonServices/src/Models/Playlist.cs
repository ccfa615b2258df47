/*
 * Models a playlist that serializes to XML as a Playlist root with an Items list of Item elements,
 * each a PlaylistItem holding track or program data and optional in and out points. Playlist.Clone
 * clones every item, so the copy shares no item objects with its source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CommonServices.Models
{
    [Serializable]
    [XmlRoot("Playlist")]
    public class Playlist : ICloneable
    {
        [XmlArray("Items"), XmlArrayItem("Item", typeof(PlaylistItem))]
        public List<PlaylistItem> Items = new List<PlaylistItem>();

        public Playlist()
        {

        }

        public DateTime DateCreated { get; set; }

        public object Clone()
        {
            var clone = new Playlist();
            // Each item is cloned rather than added by reference, so editing an item in the copy
            // leaves the original playlist unchanged.
            foreach (var item in this.Items)
                clone.Items.Add((PlaylistItem)item.Clone());
            clone.DateCreated = this.DateCreated;
            return clone;
        }
    }
    [Serializable]
    public class PlaylistItem : ICloneable
    {
        public PlaylistItem()
        {

        }

        public Guid ID { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Artist/Program
        /// </summary>
        public string Artist { get; set; }
        public string Feat { get; set; }
        public string Song { get; set; }
        public int MMSerial { get; set; }
        public float Rating { get; set; }
        public int? BPM { get; set; }
        public double? InPoint { get; set; }
        public double? OutPoint { get; set; }
        public double? VideoInPoint { get; set; }
        public double? VideoOutPoint { get; set; }
        public double? AudioInPoint { get; set; }
        public double? AudioOutPoint { get; set; }
        public string LegacyFile { get; set; }
        public double LegacyInPoint { get; set; }
        public double LegacyOutPoint { get; set; }
        /*Utility Properties*/
        [XmlIgnore]
        public string Name
        {
            get
            {
                // A program item is named by Artist alone. Any other item is named
                // "Song[.LegacyFile],Artist": Song "A", LegacyFile "mp3" and Artist "B" give
                // "A.mp3,B", and a blank LegacyFile gives "A,B".
                if (this.Type == Resources.ProgramType)
                    return this.Artist;

                string ext = "";
                if (!string.IsNullOrWhiteSpace(this.LegacyFile))
                    ext = "." + this.LegacyFile;

                return this.Song + ext + "," + this.Artist;
            }
        }
        public string AudioFileHash { get; set; }
        public object Clone()
        {
            // A shallow copy is enough here because every property is a value type, a nullable
            // value or an immutable string.
            return this.MemberwiseClone();
        }
    }
}
