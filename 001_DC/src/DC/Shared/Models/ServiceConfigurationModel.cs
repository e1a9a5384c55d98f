/*
 * XML shape of the service configuration under ROOT, with the server port, logging, switches, one
 * device connection and timeouts as flat elements. Read-only Specified properties decide which
 * optional elements XmlSerializer writes.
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
        public ServiceConfigurationModel()
        {
            // This is the only default; every other value keeps its type default unless the file
            // sets it.
            ServerPort = 9015;
        }

        #region Properties

        [XmlElement("SERVERPORT")]
        public int ServerPort { get; set; }

        [XmlElement("LOG_TYPE")]
        public LogType LogType { get; set; }

        [XmlElement("LOG_PATH")]
        public string Path { get; set; }

        [XmlElement("LOG_CLEARTIME")]
        public string ClearTime { get; set; }

        [XmlElement("CONFIRM_OPERATION")]
        public SwitchState ConfirmOperation { get; set; }

        [XmlElement("CONTROL_SEND_DATA")]
        public SwitchState SendingDataControl { get; set; }

        /// <summary>
        /// Kept as text, and written only when SendingDataControl is ON.
        /// </summary>
        [XmlElement("CONTROL_SEND_DATA_TIMEOUT")]
        public string SendingDataControlTimeOut { get; set; }

        [XmlElement("TRIPLEACK")]
        public SwitchState TripleAck { get; set; }

        [XmlElement("HEX_STRING_FORMAT")]
        public string HexStringFormat { get; set; }

        [XmlElement("DEVICES_TYPE")]
        public DeviceType Type { get; set; }

        [XmlElement("CONNECTION_TYPE")]
        public ConnectionType connectionType { get; set; }

        [XmlElement("CONNECTION_PORT")]
        public string Port { get; set; }

        [XmlElement("CONNECTION_BAUDRATE")]
        public PortBaudrate Baudrate { get; set; }

        [XmlElement("IPADDRESS")]
        public string IpAddres { get; set; }

        [XmlElement("IPADDRESSGUI")]
        public string IpAddresGui { get; set; }

        [XmlElement("WAITACK")]
        public int WaitAck { get; set; }

        [XmlElement("WAITPACKET")]
        public int WaitPacket { get; set; }

        [XmlElement("CONNECT_TIMEOUT")]
        public int ConnectTimeOut { get; set; }

        [XmlElement("EXCHANGE_TIMEOUT")]
        public int ExchangeTimeout { get; set; }

        [XmlElement("RECONNECTION_DELAY")]
        public int ReconnectionDelay { get; set; }

        [XmlElement("CONFIG_WATCHER")]
        public SwitchState ConfigWatcher { get; set; }
        
        #endregion

        #region Specified Properties

        /// <summary>
        /// A switch is written only when it is ON. An OFF switch is absent from the file and reads
        /// back as the enum's default value.
        /// </summary>
        public bool ConfigWatcherSpecified
        {
            get { return ConfigWatcher == SwitchState.ON; }
        }

        public bool ConfirmOperationSpecified
        {
            get { return ConfirmOperation == SwitchState.ON; }
        }

        public bool TripleAckSpecified
        {
            get { return TripleAck == SwitchState.ON; }
        }

        public bool HexStringFormatSpecified
        {
            // Written unless the text compares equal to OFF.
            get { return SwitchState.OFF.ToString().CompareTo(HexStringFormat) != 0; }
        }

        public bool SendingDataControlSpecified
        {
            get { return SendingDataControl == SwitchState.ON; }
        }

        public bool SendingDataControlTimeOutSpecified
        {
            // This depends on the switch, not on the timeout value, so the timeout is written when
            // the switch is ON and dropped when it is OFF.
            get { return SendingDataControl == SwitchState.ON; }
        }

        public bool IpAddresSpecified
        {
            // IPADDRESS is written only for Ethernet connections.
            get { return connectionType == ConnectionType.Ethernet; }
        }

        public bool IpAddresGuiSpecified
        {
            // IPADDRESSGUI is written only when it is non-empty.
            get { return !string.IsNullOrEmpty(IpAddresGui); }
        }
        #endregion
    }
}
