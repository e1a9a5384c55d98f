/*
 * Enumerations for the service configuration. On enum members, XmlEnum sets the text written to
 * and read from the XML file, and Description holds separate display text, so the two can differ,
 * as with ConnectionType.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace DC.Shared.Enums
{
    public enum LogType
    {
        [Description("SYSTEM")]
        SYSTEM,
        [Description("ADVANCED")]
        ADVANCED,
        [Description("DEBUG")]
        DEBUG,
        [Description("VERBOSE")]
        VERBOSE
    }

    /// <summary>
    /// OFF is 0, the default value, so a SwitchState that is never set reads as OFF.
    /// </summary>
    public enum SwitchState
    {
        OFF,
        ON
    }
    
    public enum DeviceType
    {
        TERMINAL,
    }

    /// <summary>
    /// In XML, COM is stored as "COM" and Ethernet as "IP".
    /// </summary>
    public enum ConnectionType
    {
        [XmlEnum("COM")]
        [Description("COM/USB")]
        COM,
        [Description("Ethernet")]
        [XmlEnum("IP")]
        Ethernet
    }

    /// <summary>
    /// Each numeric value equals its rate, so (int)Br115200 is 115200. XmlSerializer accepts only
    /// these three rates: writing an undefined value such as 57600 throws, and reading "57600" from
    /// the file throws too.
    /// </summary>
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
