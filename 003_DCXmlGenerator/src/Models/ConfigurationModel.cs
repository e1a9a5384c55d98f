/*
 * Maps the ROOT element of the configuration file onto properties for XmlSerializer. The
 * serializer's XSpecified convention leaves out switch elements that are not ON.
 */
using System;
using System.Xml.Serialization;
using DC.XmlGenerator.Enums;

namespace DC.XmlGenerator.Models
{
    [XmlRoot("ROOT")]
    [Serializable]
    public class ConfigurationModel
    {
        public ConfigurationModel()
        {
            // Creating one device and the sub-models here lets a new model be filled in directly.
            // Deserialization replaces them wherever the file contains those elements.
            Devices = new DeviceModel[1] { new DeviceModel() };
            LogConfig = new LogConfigModel();
            Output = new OutputConfigModel();
        }

        [XmlElement("LOG")]
        public LogConfigModel LogConfig { get; set; }

        [XmlElement("FREERESOURCE_AUTO")]
        public SwitchState FreeResourceAuto { get; set; }

        [XmlElement("CONFIRM_OPERATION")]
        public SwitchState ConfirmOperation { get; set; }

        [XmlElement("TRIPLEACK")]
        public SwitchState TripleAck { get; set; }

        [XmlArray("DEVICES")]
        [XmlArrayItem("DEVICE")]
        public DeviceModel[] Devices { get; set; }

        [XmlElement("OUTPUT")]
        public OutputConfigModel Output { get; set; }

        /// <summary>
        /// These are get-only, so they are never written as elements. The serializer reads them to
        /// write each switch only when it is ON, which matches ConfigGenerator.
        /// </summary>
        public bool ConfirmOperationSpecified => ConfirmOperation == SwitchState.ON;
        public bool FreeResourceAutoSpecified => FreeResourceAuto == SwitchState.ON;
        public bool TripleAckSpecified => TripleAck == SwitchState.ON;
    }
}
