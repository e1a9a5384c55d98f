namespace DC.Control.Models
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Модель конфигурации соединения Security Association подчиненного устройства.  
    /// </summary>
    [Serializable]
    public class SaConfigModel
    {
        /// <summary>
        /// Таймаут ожидания ответа. 
        /// </summary>
        [XmlElement("WAITACK")]
        public int WaitAck { get; set; }
        
        /// <summary>
        /// Время ожидания нового пакета. 
        /// </summary>
        [XmlElement("WAITPACKET")]
        public int WaitPacket { get; set; }
    }
}
