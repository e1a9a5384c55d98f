/*
 * XML shape of a named driver group: a Name attribute plus a Drivers element that holds Driver
 * entries.
 */
using System.Xml.Serialization;

namespace DC.Control.Models
{
    public class DriverGroupInfo
    {
        public DriverGroupInfo()
        { }

        [XmlArray("Drivers")]
        [XmlArrayItem("Driver")]
        public DriverInfo[] Drivers { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
