using System;
using System.Xml.Serialization;

namespace DC.Shared.Models
{
    /// <summary>
    /// Состоит из списка функций терминала
    /// </summary>
    [Serializable]
    [XmlRoot("ROOT")]
    public class TerminalFunctionality
    {
        /// <summary>
        /// Serialises as a FUNCTIONALS element with one FUNCTIONALITY child per string.
        /// </summary>
        [XmlArray("FUNCTIONALS")]
        [XmlArrayItem("FUNCTIONALITY")]
        public string[] Func { get; set; }

    }
}
