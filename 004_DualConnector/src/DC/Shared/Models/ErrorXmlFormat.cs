/*
 * Read and written with XmlSerializer. An absent errorcode leaves 0 and an absent errordescription
 * leaves null, while non-numeric errorcode text makes deserialization throw.
 */
using System;
using System.Xml.Serialization;

namespace DC.Shared.Models
{
    /// <summary>
    /// Ответ службы DC с ошибкой: &lt;response&gt;&lt;errorcode/&gt;&lt;errordescription/&gt;&lt;/response&gt;
    /// </summary>
    [Serializable]
    [XmlRoot("response")]
    public class ErrorXmlFormat
    {
        [XmlElement("errorcode")]
        public int ErrorCode { get; set; }

        [XmlElement("errordescription")]
        public string ErrorDescription { get; set; }
    }
}
