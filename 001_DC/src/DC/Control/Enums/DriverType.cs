namespace DC.Control.Enums
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Тип файла драйвера устройства. 
    /// </summary>
    public enum DriverType
    {
        /// <summary>
        /// Файл с расширением *.msi.
        /// </summary>
        [Description("Msi")]
        [XmlEnum("Msi")]
        Msi,

        /// <summary>
        /// Файл с расширением *.exe.
        /// </summary>
        [Description("Exe")]
        [XmlEnum("Exe")]
        Exe,

        /// <summary>
        /// Файл с расширением *.inf.
        /// </summary>
        [Description("Inf")]
        [XmlEnum("Inf")]
        Inf
    }
}
