/*
 * Models a program catalogue that serializes to XML as a Programs root, holding ProgramItem
 * entries alongside an offline expiry date and a version number. Each ProgramItem carries
 * descriptive fields, kind and disabled flags, and its own Playlist.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CommonServices.Models
{
    [Serializable]
    [XmlRoot("Programs")]
    public class Programs
    {
        [XmlArray("Items"), XmlArrayItem("Item", typeof(ProgramItem))]
        public List<ProgramItem> Items = new List<ProgramItem>();
        public DateTime OfflineExpiryDate { get; set; }
        public int ProgramVersion { get; set; }
    }
    [Serializable]
    public class ProgramItem
    {
        public ProgramItem()
        {

        }

        public int ProgramID { get; set; }
        public string ProgramName { get; set; }
        public string ProgramGroup { get; set; }
        public float ProgramRating { get; set; }
        public string ProgramMedia { get; set; }
        public string ProgramDescription { get; set; }
        public bool IsUser { get; set; }
        public bool IsUserGroup { get; set; }
        public bool IsService { get; set; }
        public bool IsDisabled { get; set; }
        public int ProgramVersion { get; set; }
        /// <summary>
        /// Each new item starts with its own empty Playlist, so items can be added to it right
        /// away.
        /// </summary>
        public Playlist Playlist = new Playlist();
    }
}
