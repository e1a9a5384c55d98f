using System;
using System.Xml.Serialization;

namespace DC.XmlGenerator.Models
{
    /// <summary>
    /// The properties carry no XmlElement names, so they serialize under their C# names.
    /// </summary>
    [Serializable]
    public class SaConfigModel
    {
        public int WaitAck { get; set; }
        public int WaitPacket { get; set; }
    }
}
