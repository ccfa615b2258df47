/*
 * Identifies a machine by its network adapter MACs, disk keys and motherboard key, serialized as
 * XML within a License. IsEqualTo checks a candidate key field by field, using CompareStringLists
 * for both lists, and ToString renders the fields as text lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using NodeLockLib;

namespace NodeLockLib
{
    [XmlRoot("Class_NodeKey", IsNullable = false)]
    public class NodeKey
    {
        [XmlElement("NIC_MACs")]
        public List<string> NIC_MACs { get; set; }

        [XmlElement("HDD_Keys")]
        public List<string> HDD_Keys { get; set; }

        [XmlElement("Motherboard_Key")]
        public string Motherboard_Key { get; set; }

        /// <summary>
        /// True only when the motherboard key is null or empty and both lists are null or have no
        /// items.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (!string.IsNullOrEmpty(Motherboard_Key)) return false;
                if (NIC_MACs != null && NIC_MACs.Count > 0) return false;
                if (HDD_Keys != null && HDD_Keys.Count > 0) return false;
                return true;
            }
        }

        public bool IsEqualTo(NodeKey other)
        {
            if (other == null) return false;
            // Two blank keys are reported unequal, so an empty key never matches another empty
            // key.
            if (other.IsEmpty && this.IsEmpty) return false;
            if (Motherboard_Key != other.Motherboard_Key) return false;
            if (!CompareStringLists(NIC_MACs, other.NIC_MACs)) return false;
            if (!CompareStringLists(HDD_Keys, other.HDD_Keys)) return false;
            return true;
        }

        public static bool CompareStringLists(List<string> listA, List<string> listB)
        {
            // A null list on either side fails the comparison, including when both are null.
            if (listA == null && listB == null) return false;
            if (listA == null && listB != null) return false;
            if (listA != null && listB == null) return false;
            if (listA.Count != listB.Count) return false;
            // Order is ignored: [a, b] against [b, a] passes because the counts match and each
            // item of listA is found in listB.
            foreach (string itemA in listA)
            {
                if (!listB.Contains(itemA)) return false;
            }
            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("Motherboard: {0}", Motherboard_Key);
            sb.AppendLine();

            if (HDD_Keys != null)
            {
                sb.Append("HDDs: ");
                foreach (string item in HDD_Keys)
                {
                    sb.AppendFormat(" {0} ", item);
                }
                sb.AppendLine();
            }

            if (NIC_MACs != null)
            {
                sb.Append("NICs: ");
                foreach (string item in NIC_MACs)
                {
                    sb.AppendFormat(" {0} ", item);
                }
            }

            return sb.ToString();
        }
    }
}
