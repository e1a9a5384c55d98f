namespace DC.Shared.Enums
{
    using System.ComponentModel;
    using System.Xml.Serialization;
    

    /// <summary>
    /// Перечислитель для определения types подключения
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Последовательный порт
        /// </summary>
        [XmlEnum("COM")]
        [Description("COM/USB")]
        COM,

        /// <summary>
        /// Ethernet подключение
        /// </summary>
        [XmlEnum("IP")]
        [Description("Ethernet")]
        Ethernet
    }
}
