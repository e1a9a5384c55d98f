/*
 * Describes a device's CONNECTION element: the connection type, COM port, baudrate and an address
 * used for Ethernet.
 */
using System;
using System.Xml.Serialization;
using DC.XmlGenerator.Enums;

namespace DC.XmlGenerator.Models
{
    [Serializable]
    public class ConnectionModel
    {
        [XmlElement("TYPE")]
        public ConnectionType Type { get; set; }

        [XmlElement("PORT")]
        public string Port { get; set; }

        [XmlElement("BAUDRATE")]
        public PortBaudrate Baudrate { get; set; }

        [XmlElement("IPADDR")]
        public string IpAddres { get; set; }

        /// <summary>
        /// IPADDR is serialized only for the Ethernet type.
        /// </summary>
        public bool IpAddresSpecified => Type == ConnectionType.Ethernet;
    }
}
