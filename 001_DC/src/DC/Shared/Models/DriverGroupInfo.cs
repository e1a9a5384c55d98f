/*
 * A named group of drivers in XML, with Name as an attribute and the drivers listed under a
 * Drivers element.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DC.Shared.Models
{
    public class DriverGroupInfo
    {
        #region Public properties

        [XmlArray("Drivers")]
        [XmlArrayItem("Driver")]
        public DriverInfo[] Drivers { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        #endregion
    }
}
