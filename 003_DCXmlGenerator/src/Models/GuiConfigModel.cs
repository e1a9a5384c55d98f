/*
 * Holds the single IPADDR value of a device's optional GUI element.
 */
using System;
using System.Xml.Serialization;

namespace DC.XmlGenerator.Models
{
    [Serializable]
    public class GuiConfigModel
    {
        [XmlElement("IPADDR")]
        public string IpAddres { get; set; }
    }
}
