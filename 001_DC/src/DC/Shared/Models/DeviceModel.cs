/*
 * XML shape of one device, holding its type, connection, SA timing and optional GUI settings.
 */
using System;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Shared.Models
{
    [Serializable]
    public class DeviceModel
    {
        public DeviceModel()
        {
            // Sa and Connection start non-null, while GuiConfig stays null unless it is set.
            Sa = new SaConfigModel();
            Connection = new ConnectionModel();
        }

        #region Properties

        [XmlElement("TYPE")]
        public DeviceType Type { get; set; }

        [XmlElement("CONNECTION")]
        public ConnectionModel Connection { get; set; }

        [XmlElement("SA")]
        public SaConfigModel Sa { get; set; }

        [XmlElement("GUI")]
        public GuiConfigModel GuiConfig { get; set; }

        #endregion

        #region Specified Properties

        public bool GuiConfigSpecified
        {
            // GUI is written only when it exists and has a non-empty IpAddres.
            get { return GuiConfig != null && !string.IsNullOrEmpty(GuiConfig.IpAddres); }
        }

        #endregion
    }
}
