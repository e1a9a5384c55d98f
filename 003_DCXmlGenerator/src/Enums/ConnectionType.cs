/*
 * Connection kinds: XmlEnum sets the serialized names COM and IP, while Description holds display
 * text.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace DC.XmlGenerator.Enums
{
    /// <summary>
    /// Тип соединения
    /// </summary>
    public enum ConnectionType
    {
        [XmlEnum("COM")]
        [Description("COM/USB")]
        COM,

        [XmlEnum("IP")]
        [Description("Ethernet")]
        Ethernet,
    }
}
