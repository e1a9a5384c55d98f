/*
 * Gives the XML shape of the service configuration: root ROOT, one element per setting. The
 * get-only *Specified properties follow the XmlSerializer convention, so an element is written
 * only when its matching property is true. Because OFF is the enum default, leaving out
 * CONFIRM_OPERATION or TRIPLEACK when they are OFF still reads back as OFF.
 */
using System;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Shared.Models
{
    [Serializable]
    [XmlRoot("ROOT")]
    public class ServiceConfigurationModel
    {
        /// <summary>
        /// XmlSerializer runs this constructor, so a file without SERVERPORT loads as 9015.
        /// </summary>
        public ServiceConfigurationModel()
        {
            ServerPort = 9015;
        }

        //server config
        [XmlElement("SERVERPORT")]
        public int ServerPort { get; set; }
        //log config
        [XmlElement("LOG_TYPE")]
        public LogType LogType { get; set; }
        /// <summary>
        /// An XmlElement with a null string is left out of the output.
        /// </summary>
        [XmlElement("LOG_PATH")]
        public string Path { get; set; }
        /// <summary>
        /// Held as text: ResetToDefault sets "30" and nothing here checks that it is numeric.
        /// </summary>
        [XmlElement("LOG_CLEARTIME")]
        public string ClearTime { get; set; }
        //parse config
        [XmlElement("CONFIRM_OPERATION")]
        public SwitchState ConfirmOperation { get; set; }
        [XmlElement("TRIPLEACK")]
        public SwitchState TripleAck { get; set; }
        //device config
        [XmlElement("DEVICES_TYPE")]
        public DeviceType Type { get; set; }
        /// <summary>
        /// Decides whether IPADDRESS is written, through IpAddresSpecified.
        /// </summary>
        [XmlElement("CONNECTION_TYPE")]
        public ConnectionType connectionType { get; set; }
        [XmlElement("CONNECTION_PORT")]
        public string Port { get; set; }
        [XmlElement("CONNECTION_BAUDRATE")]
        public PortBaudrate Baudrate { get; set; }
        //Eth config
        [XmlElement("IPADDRESS")]
        public string IpAddres { get; set; }
        [XmlElement("IPADDRESSGUI")]
        public string IpAddresGui { get; set; }
        /// <summary>
        /// IPADDRESS is written only for Ethernet. With COM it is dropped even if it holds a value.
        /// </summary>
        public bool IpAddresSpecified
        {
            get { return connectionType == ConnectionType.Ethernet; }
        }
        /// <summary>
        /// IPADDRESSGUI is dropped when it is null or empty.
        /// </summary>
        public bool IpAddresGuiSpecified
        {
            get { return !String.IsNullOrEmpty(IpAddresGui); }
        }
        //timeout config
        [XmlElement("WAITACK")]
        public int WaitAck { get; set; }
        [XmlElement("WAITPACKET")]
        public int WaitPacket { get; set; }
        [XmlElement("CONNECT_TIMEOUT")]
        public int ConnectTimeOut { get; set; }
        /// <summary>
        /// CONFIRM_OPERATION is written only when the value is ON.
        /// </summary>
        public bool ConfirmOperationSpecified
        {
            get { return ConfirmOperation == SwitchState.ON; }
        }
        public bool TripleAckSpecified
        {
            get { return TripleAck == SwitchState.ON; }
        }
    }
}
