using System.Xml.Serialization;

namespace DC.XmlGenerator.Enums
{
    /// <summary>
    /// Тип лога
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// No XmlEnum attributes, so XmlSerializer writes the names verbatim.
        /// </summary>
        SYSTEM, ADVANCED, DEBUG
    }
}
