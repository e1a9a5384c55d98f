/*
 * XML shape of a device's GUI settings, holding only an address in an IPADDR element.
 */
using System;
using System.Xml.Serialization;

namespace DC.Shared.Models
{
    [Serializable]
    public class GuiConfigModel
    {
        #region Properties

        [XmlElement("IPADDR")]
        public string IpAddres { get; set; }

        #endregion
    }
}
