/*
 * Maps the LOG element: the log type, an optional folder path and the clear time, which is kept as
 * text rather than as a number.
 */
using System;
using System.Xml.Serialization;
using DC.XmlGenerator.Enums;

namespace DC.XmlGenerator.Models
{
    [Serializable]
    public class LogConfigModel
    {
        [XmlElement("TYPE")]
        public LogType LogType { get; set; }

        [XmlElement("PATH")]
        public string Path { get; set; }

        [XmlElement("CLEARTIME")]
        public string ClearTime { get; set; }
    }
}
