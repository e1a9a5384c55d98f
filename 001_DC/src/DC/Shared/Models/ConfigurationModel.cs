/*
 * XML shape of the client configuration under a ROOT element, holding the device list and the log,
 * output and switch settings. Read-only properties ending in Specified tell XmlSerializer whether
 * to write the matching element.
 */
using System;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Shared.Models
{
    [Serializable]
    [XmlRoot("ROOT")]
    public class ConfigurationModel
    {
        private string serviceIpAddres;

        public ConfigurationModel()
        {
            Devices = new[] { new DeviceModel() };
            LogConfig = new LogConfigModel();
            Output = new OutputConfigModel();
            ServiceIpAddres = "9015";
        }

        #region Properties

        [XmlArray("DEVICES")]
        [XmlArrayItem("DEVICE")]
        public DeviceModel[] Devices { get; set; }

        [XmlElement("LOG")]
        public LogConfigModel LogConfig { get; set; }

        [XmlElement("FREERESOURCE_AUTO")]
        public SwitchState FreeResourceAuto { get; set; }

        [XmlElement("CONFIRM_OPERATION")]
        public SwitchState ConfirmOperation { get; set; }

        [XmlElement("TRIPLEACK")]
        public SwitchState TripleAck { get; set; }

        [XmlElement("HEX_STRING_FORMAT")]
        public string HexStringFormat { get; set; }

        [XmlElement("OUTPUT")]
        public OutputConfigModel Output { get; set; }

        [XmlElement("SERVERPORT")]
        public string ServiceIpAddres { get { return serviceIpAddres; } set { serviceIpAddres = value != null && value.Contains(":") ? value : "127.0.0.1:" + value; } }

        #endregion

        #region Specified Properties

        /// <summary>
        /// These have no setter, so they only decide whether an element is written. Each switch
        /// element appears only when it is ON.
        /// </summary>
        public bool ConfirmOperationSpecified
        {
            get { return ConfirmOperation == SwitchState.ON; }
        }

        public bool FreeResourceAutoSpecified
        {
            get { return FreeResourceAuto == SwitchState.ON; }
        }

        public bool TripleAckSpecified
        {
            get { return TripleAck == SwitchState.ON; }
        }

        public bool HexStringFormatSpecified
        {
            // The element is left out only when the text compares equal to OFF.
            get { return SwitchState.OFF.ToString().CompareTo(HexStringFormat) != 0; }
        }

        #endregion
    }
}
