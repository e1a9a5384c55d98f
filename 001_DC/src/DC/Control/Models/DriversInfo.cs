/*
 * Root element of the drivers XML, carrying Version and Signature attributes and a DriverGroups
 * list whose DriverGroup entries become DriverGroupInfo objects.
 */
using System;
using System.Xml.Serialization;

namespace DC.Control.Models
{
    [Serializable]
    [XmlRoot("Root")]
    public class DriversInfo
    {
        [XmlArray("DriverGroups")]
        [XmlArrayItem("DriverGroup")]
        public DriverGroupInfo[] DriverGroups { get; set; }

        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlAttribute("Signature")]
        public string Signature { get; set; }

        public DriversInfo()
        {}
    }
}
