/*
 * Describes one DEVICE element with its connection and SA settings, plus an optional GUI block.
 */
using System;
using System.Xml.Serialization;
using DC.XmlGenerator.Enums;

namespace DC.XmlGenerator.Models
{
    [Serializable]
    public class DeviceModel
    {
        public DeviceModel()
        {
            Sa = new SaConfigModel();
            Connection = new ConnectionModel();
        }

        [XmlElement("TYPE")]
        public DeviceType Type { get; set; }

        [XmlElement("CONNECTION")]
        public ConnectionModel Connection { get; set; }

        [XmlElement("SA")]
        public SaConfigModel Sa { get; set; }

        [XmlElement("GUI")]
        public GuiConfigModel GuiConfig { get; set; }

        /// <summary>
        /// The constructor does not create GuiConfig, so GUI is omitted unless GuiConfig is set and
        /// has a non-empty address.
        /// </summary>
        public bool GuiConfigSpecified => GuiConfig != null && !string.IsNullOrEmpty(GuiConfig.IpAddres);
    }
}
