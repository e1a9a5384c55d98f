namespace DC.Control.Models
{
    using System;

    using System.Xml.Serialization;

    using Control.Enums;

    /// <summary>
    /// Модель конфигурации записи системных лог-файлов. 
    /// </summary>
    [Serializable]
    public class LogConfigModel
    {
        /// <summary>
        /// Тип записи лога. 
        /// </summary>
        [XmlElement("TYPE")]
        public LogType LogType { get; set; }

        /// <summary>
        /// Путь до папки для записи лога. 
        /// </summary>
        [XmlElement("PATH")]
        public string Path { get; set; }

        /// <summary>
        /// Количество дней хранения лога. 
        /// </summary>
        [XmlElement("CLEARTIME")]
        public string ClearTime { get; set; }
    }
}
