/*
 * Root of a driver list document: a Root element with Version and Signature attributes, and the
 * groups under DriverGroups.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DC.Shared.Models
{
    [Serializable]
    [XmlRoot("Root")]
    public class DriversInfo
    {
        #region Public properties

        [XmlArray("DriverGroups")]
        [XmlArrayItem("DriverGroup")]
        public DriverGroupInfo[] DriverGroups { get; set; }

        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlAttribute("Signature")]
        public string Signature { get; set; }

        #endregion
    }
}
