namespace DC.Control.Models
{
    using DC.Control.Enums;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Модель конфигурационного файла. 
    /// </summary>
    [Serializable]
    [XmlRoot("ROOT")]
    public class ConfigurationModel
    {
        /// <summary>
        /// Конструктор модели конфигурационного файла. 
        /// </summary>
        public ConfigurationModel()
        {
            // Default device list holds one device, so a fresh model has one DEVICE entry to edit
            // and save.
            this.Devices = new[] { new DeviceModel() };
            // Sub-objects are created here so they are never null when their element is absent
            // from the file.
            this.LogConfig = new LogConfigModel();
            // XmlSerializer calls this constructor before reading, so these defaults remain for
            // any missing element.
            this.Output = new OutputConfigModel();
        }

        /// <summary>
        /// Конфигурация логов. 
        /// </summary>
        [XmlElement("LOG")]
        public LogConfigModel LogConfig { get; set; }

        /// <summary>
        /// Состояние переключателя автоматического освобождения ресурсов DualConnector. 
        /// </summary>
        [XmlElement("FREERESOURCE_AUTO")]
        public SwitchState FreeResourceAuto { get; set; }

        /// <summary>
        /// Состояние переключателя подтверждения операций: подключения, освобождения ресурсов и т.д. 
        /// </summary>
        [XmlElement("CONFIRM_OPERATION")]
        public SwitchState ConfirmOperation { get; set; }

        /// <summary>
        /// Состояние переключателя трехкратного дублирования. 
        /// </summary>
        [XmlElement("TRIPLEACK")]
        public SwitchState TripleAck { get; set; }

        /// <summary>
        /// Массив подченных устройств. 
        /// </summary>
        [XmlArray("DEVICES")]
        [XmlArrayItem("DEVICE")]
        public DeviceModel[] Devices { get; set; }
        
        /// <summary>
        /// Конфигурация сообщений DualConnector.
        /// </summary>
        [XmlElement("OUTPUT")]
        public OutputConfigModel Output { get; set; }

        /// <summary>
        /// Обозначает если в конфигурационном файле переключатель подтверждения операций отмечен. 
        /// </summary>
        public bool ConfirmOperationSpecified { get { return this.ConfirmOperation == SwitchState.ON; } }
        
        /// <summary>
        /// Обозначает если в конфигурационном файле переключатель автоматического освобождения ресурсов DuaLConnector отмечен. 
        /// </summary>
        public bool FreeResourceAutoSpecified { get { return this.FreeResourceAuto == SwitchState.ON; } }
        
        /// <summary>
        /// Обозначает если в конфигурационном файле переключатель трехкратного дублирования отмечен. 
        /// </summary>
        public bool TripleAckSpecified { get { return this.TripleAck == SwitchState.ON; } }
    }
}
