namespace DC.Control.Models
{
    using System;
    using System.Xml.Serialization;
    using DC.Control.Enums;
    using DC.Control.Helpers;

    /// <summary>
    /// Модель с конфигурацией подключенного Dual Connector. 
    /// </summary>
    [Serializable]
    public class DeviceModel
    {
        /// <summary>
        /// Конструктор модели с конфигурацией подключенного Dual Connector. 
        /// </summary>
        public DeviceModel()
        {
            // Default timeouts are written back unless the file supplies WAITACK and WAITPACKET.
            this.Sa = new SaConfigModel { WaitAck = 5, WaitPacket = 45 };
            // Connection starts non-null; GuiConfig is left null and is written only when
            // GuiConfigSpecified holds.
            this.Connection = new ConnectionModel();
        }

        /// <summary>
        /// Тип подчиненного устройства. 
        /// </summary>
        [XmlElement("TYPE")]
        public DeviceType Type { get; set; }
        
        /// <summary>
        /// Конфигурация соединения между подчиненным устройством. 
        /// </summary>
        [XmlElement("CONNECTION")]
        public ConnectionModel Connection { get; set; }

        /// <summary>
        /// Конфигурация соединения Security Association подчиненного устройства. 
        /// </summary>
        [XmlElement("SA")]
        public SaConfigModel Sa { get; set; }
        
        /// <summary>
        /// Конфигурация устройства с графическим интерфейсом, который выступает наместником DuaConnector. 
        /// </summary>
        [XmlElement("GUI")]
        public GuiConfigModel GuiConfig { get; set; }

        /// <summary>
        /// Обозначает что указан IP адрес устройства с графическим интерфейсом, который выступает наместником DuaConnector. 
        /// </summary>
        public bool GuiConfigSpecified { get { return this.GuiConfig != null && !string.IsNullOrEmpty(this.GuiConfig.IpAddres); } }
    }
}
