namespace DC.Shared.Enums
{
    using System.ComponentModel;
    using System.Xml.Serialization;
    

    /// <summary>
    /// Перечислитель типов драйверов 
    /// </summary>
    public enum DriverType
    {
        /// <summary>
        /// Msi файл
        /// </summary>
        [XmlEnum("Msi")]
        [Description("Msi")]
        Msi,

        /// <summary>
        /// Exe файл
        /// </summary>
        [XmlEnum("Exe")]
        [Description("Exe")]
        Exe,

        /// <summary>
        /// Inf файл
        /// </summary>
        [XmlEnum("Inf")]
        [Description("Inf")]
        Inf
    }
}
