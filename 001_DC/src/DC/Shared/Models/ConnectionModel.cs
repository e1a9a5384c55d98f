/*
 * XML shape of one device connection: type, port, baud rate and IP address.
 */
using System;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Shared.Models
{
    [Serializable]
    public class ConnectionModel
    {
        #region Properties

        [XmlElement("TYPE")]
        public ConnectionType Type { get; set; }

        [XmlElement("PORT")]
        public string Port { get; set; }

        [XmlElement("BAUDRATE")]
        public PortBaudrate Baudrate { get; set; }

        [XmlElement("IPADDR")]
        public string IpAddres { get; set; }

        #endregion

        #region Specified Properties

        /// <summary>
        /// IPADDR is written only for Ethernet connections, so an address set on a COM connection
        /// is not saved.
        /// </summary>
        public bool IpAddresSpecified
        {
            get { return Type == ConnectionType.Ethernet; }
        }

        #endregion
    }
}
