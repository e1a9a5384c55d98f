/*
 * Lists three serial speeds whose numeric values equal the rate, with XML and display text set to
 * the same digits.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace DC.Shared.Enums
{
    public enum PortBaudrate
    {
        [XmlEnum("9600")]
        [Description("9600")]
        Br9600 = 9600,

        [XmlEnum("19200")]
        [Description("19200")]
        Br19200 = 19200,

        [XmlEnum("115200")]
        [Description("115200")]
        Br115200 = 115200
    }
}
