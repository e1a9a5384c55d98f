namespace DC.Control.Models
{
    using DC.Control.Enums;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Модель конфигуации подключения к подчиненному устройству. 
    /// </summary>
    [Serializable]
    public class ConnectionModel
    {
        /// <summary>
        /// Тип подключения к подченному устройству. 
        /// </summary>
        [XmlElement("TYPE")]
        public ConnectionType Type { get; set; }

        /// <summary>
        /// Порт по которому происходит подключение к подченному устройству. 
        /// </summary>
        [XmlElement("PORT")]
        public string Port { get; set; }

        /// <summary>
        /// Скорость обмена через последовательный порт. 
        /// </summary>
        [XmlElement("BAUDRATE")]
        public PortBaudrate Baudrate { get; set; }

        /// <summary>
        /// Сетевой адрес подченного текрминала конфигуратора (устройства у которого конфигурируются подключаемые структуры). 
        /// </summary>
        [XmlElement("IPADDR")]
        public string IpAddres { get; set; }
        
        /// <summary>
        /// Обозначает что был указан сетевой адрес подченного текрминала конфигуратора (устройства у которого конфигурируются подключаемые структуры). 
        /// </summary>
        public bool IpAddresSpecified { get { return this.Type == ConnectionType.Ethernet; } }
    }
}
