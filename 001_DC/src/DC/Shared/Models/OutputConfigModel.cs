/*
 * XML shape of the output connection settings, in which the SSL type is stored as text and exposed
 * as an enum.
 */
using System;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Shared.Models
{
    [Serializable]
    public class OutputConfigModel
    {
        #region Properties

        [XmlElement("CONNECT_TIMEOUT")]
        public int ConnectTimeOut { get; set; }

        /// <summary>
        /// Not serialized. It parses SSLTypeString ignoring case and falls back to TLS when parsing
        /// fails, for example on null or unknown text, as after ResetToDefault. Setting it stores
        /// the member name.
        /// </summary>
        [XmlIgnore]
        public SslType SslType
        {
            get
            {
                try
                {
                    return (SslType)Enum.Parse(typeof(SslType), SSLTypeString, true);
                }
                catch (Exception)
                {
                    return SslType.TLS;                    
                }
            }
            set
            {
                SSLTypeString = value.ToString();
            }

        }
        [XmlElement("SSL")]
        public SwitchState Ssl { get; set; }

        [XmlElement("SSLTYPE")]
        public string SSLTypeString { get; set; }

        [XmlElement("CHECKNAME")]
        public SwitchState CheckName { get; set; }

        [XmlElement("CERTNAME")]
        public string CertName { get; set; }

        #endregion
    }
}
