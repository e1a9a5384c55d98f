namespace DC.Shared.Enums
{
    using System.ComponentModel;
    using System.Xml.Serialization;
    

    /// <summary>
    /// Value for the baud rate of a port
    /// </summary>
    public enum PortBaudrate
    {
        /// <summary>
		/// 9600
		/// </summary>
        [XmlEnum("9600")]
        [Description("9600")]
        Br9600 = 9600,
		
        /// <summary>
		/// 19200
		/// </summary>
        [XmlEnum("19200")]
        [Description("19200")]
        Br19200 = 19200,
		
        /// <summary>
		/// 115200
		/// </summary>
        [XmlEnum("115200")]
        [Description("115200")]
        Br115200 = 115200
    }
}
