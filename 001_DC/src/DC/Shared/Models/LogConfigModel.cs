/*
 * XML shape of the log settings: log type, path and clear time, with the clear time kept as text.
 */
using System;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Shared.Models
{
    [Serializable]
    public class LogConfigModel
    {
        #region Properties

        [XmlElement("TYPE")]
        public LogType LogType { get; set; }

        [XmlElement("PATH")]
        public string Path { get; set; }

        [XmlElement("CLEARTIME")]
        public string ClearTime { get; set; }

        #endregion
    }
}
