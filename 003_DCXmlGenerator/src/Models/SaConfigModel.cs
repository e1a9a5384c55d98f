using System;
using System.Xml.Serialization;

namespace DC.XmlGenerator.Models
{
    /// <summary>
    /// Element names as every reader of DualConnector.xml expects them.
    /// </summary>
    [Serializable]
    public class SaConfigModel
    {
        [XmlElement("WAITACK")]
        public int WaitAck { get; set; }
        [XmlElement("WAITPACKET")]
        public int WaitPacket { get; set; }
    }
}
