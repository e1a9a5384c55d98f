/*
 * Describes one driver as a flat set of attributes on a Driver element, read by XmlSerializer,
 * which needs the public parameterless constructor. Path and RegCheck each have a companion
 * attribute with a 64 suffix.
 */
using DC.Shared.Enums;
using System;
using System.Xml.Serialization;

namespace DC.Control.Models
{
    [Serializable]
    public class DriverInfo
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Version")]
        public string Version { get; set; }

        /// <summary>
        /// The attribute text must match a DriverType member name, and an unknown name makes
        /// deserialization fail.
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

        public DriverInfo()
        { }
    }
}
