/*
 * XML shape of the SA timing settings, in which WaitAck and WaitPacket keep 5 and 45 when the file
 * does not set them.
 */
using System;
using System.Xml.Serialization;

namespace DC.Shared.Models
{
    [Serializable]
    public class SaConfigModel
    {
        public SaConfigModel()
        {
            WaitAck = 5;
            WaitPacket = 45;
        }

        #region Properties

        [XmlElement("WAITACK")]
        public int WaitAck { get; set; }

        [XmlElement("WAITPACKET")]
        public int WaitPacket { get; set; }
        
        #endregion
    }
}
