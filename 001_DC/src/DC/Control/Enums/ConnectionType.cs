namespace DC.Control.Enums
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Перечисление типов подключения к подчиненному устройству. 
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Последовательного порта. 
        /// </summary>
        [Description("COM/USB")]
        [XmlEnum("COM")]
        COM,

        /// <summary>
        /// Ethernet. 
        /// </summary>
        [Description("Ethernet")]
        [XmlEnum("IP")]
        Ethernet
    }
}
