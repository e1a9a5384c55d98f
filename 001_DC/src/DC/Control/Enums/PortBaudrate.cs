namespace DC.Control.Enums
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Скорость обмена для последовательного порта. 
    /// </summary>
    public enum PortBaudrate
    {
        /// <summary>
        /// 9600 бод. 
        /// </summary>
        [XmlEnum("9600")]
        [Description("9600")]
        Br9600 = 9600,

        /// <summary>
        /// 19200 бод. 
        /// </summary>
        [XmlEnum("19200")]
        [Description("19200")]
        Br19200 = 19200,

        /// <summary>
        /// 115200 бод. 
        /// </summary>
        [Description("115200")]
        [XmlEnum("115200")]
        Br115200 = 115200,
    }
}
