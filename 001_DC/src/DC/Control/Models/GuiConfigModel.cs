namespace DC.Control.Models
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Модель конфигурации устройства с графическим интерфейсом, который выступает наместником DuaConnector. 
    /// </summary>
    [Serializable]
    public class GuiConfigModel
    {
        /// <summary>
        /// IP адрес устройства с графическим интерфейсом, который выступает наместником DuaConnector. 
        /// </summary>
        [XmlElement("IPADDR")]
        public string IpAddres { get; set; }
    }
}
