/*
 * Holds one license as an XML-serializable record: when it was created, the NodeKey of the
 * licensed machine, the time it is valid until and the names of licensed services.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NodeLockLib
{
    [XmlRoot("License", IsNullable = false)]
    public class License
    {
        [XmlElement]
        public DateTime dateCreatedUTC { get; set; }
        [XmlElement]
        public NodeKey nodeKey { get; set; }
        [XmlElement]
        public DateTime licenseUntilUTC { get; set; }
        [XmlElement]
        public List<string> licensedServices { get; set; }

        // Parameterless constructor required for XML serialization.
        public License()
        {

        }
    }
}
