/*
 * XML shape of one driver entry, in which every property is stored as an attribute of the Driver
 * element.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Shared.Models
{
    [Serializable]
    public class DriverInfo
    {
        #region Public properties

        /// <summary>
        /// Properties left null are not written as attributes.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Version")]
        public string Version { get; set; }

        /// <summary>
        /// Type is an enum, so an attribute value that XmlSerializer cannot map to a DriverType
        /// member makes deserialization fail.
        /// </summary>
        [XmlAttribute("Type")]
        public DriverType Type { get; set; }

        [XmlAttribute("Path")]
        public string Path { get; set; }

        [XmlAttribute("Path64")]
        public string Path64 { get; set; }

        [XmlAttribute("RegCheck")]
        public string RegCheck { get; set; }

        [XmlAttribute("RegCheck64")]
        public string RegCheck64 { get; set; }

        [XmlAttribute("FindCheck")]
        public string FindCheck { get; set; }

        [XmlAttribute("UninstPath")]
        public string UninstPath { get; set; }

        [XmlAttribute("DriverVer")]
        public string DriverVer { get; set; }

        [XmlAttribute("InfFile")]
        public string InfFile { get; set; }

        #endregion
    }
}
