/*
 * Carries settings as plain properties that XmlSerializer reads from, or writes to, an XML
 * document whose root element is named root, with each property bound to its own lowercase child
 * element.
 */
using System.Windows.Controls;
using DC.PosGui2.Enums;

namespace DC.PosGui2.Models
{
    /// <summary>
    /// XmlSerializer creates instances through the implicit public parameterless constructor, so
    /// adding only a constructor with parameters would stop deserialization.
    /// </summary>
    [System.Serializable, System.Xml.Serialization.XmlRootAttribute("root")]
    public class PosGUIModel
    {
        [System.Xml.Serialization.XmlElement("listen")]
        public string Listen { get; set; }

        [System.Xml.Serialization.XmlElement("codepage")]
        public int CodePage { get; set; }

        [System.Xml.Serialization.XmlElement("readtimeoutms")]
        public int ReadTimeoutms { get; set; }

        [System.Xml.Serialization.XmlElement("closeable")]
        public bool Closeable { get; set; }

        [System.Xml.Serialization.XmlElement("fontsize")]
        public int FontSize { get; set; }

        [System.Xml.Serialization.XmlElement("width")]
        public int Width { get; set; }

        [System.Xml.Serialization.XmlElement("height")]
        public int Height { get; set; }

        [System.Xml.Serialization.XmlElement("maxwidth")]
        public int MaxWidth { get; set; }

        [System.Xml.Serialization.XmlElement("maxheight")]
        public int MaxHeight { get; set; }

        [System.Xml.Serialization.XmlElement("autosize")]
        public bool AutoSize { get; set; }
    }
}
