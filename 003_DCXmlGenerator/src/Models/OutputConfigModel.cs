/*
 * Maps the OUTPUT element: the SSL switch and type, the name-check switch and the certificate
 * name.
 */
using System;
using System.Xml.Serialization;
using DC.XmlGenerator.Enums;

namespace DC.XmlGenerator.Models
{
    [Serializable]
    public class OutputConfigModel
    {
        [XmlElement("SSL")]
        public SwitchState Ssl { get; set; }

        [XmlElement("SSLTYPE")]
        public SslType SslType { get; set; }

        [XmlElement("CHECKNAME")]
        public SwitchState CheckName { get; set; }

        [XmlElement("CERTNAME")]
        public string CertName { get; set; }
    }
}
