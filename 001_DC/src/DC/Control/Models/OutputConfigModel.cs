namespace DC.Control.Models
{
    using DC.Control.Enums;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Модель конфигурации подключения к DualConnector. 
    /// </summary>
    [Serializable]
    public class OutputConfigModel
    {
        /// <summary>
        /// Таймаут подключения в секундах. 
        /// </summary>
        [XmlElement("CONNECT_TIMEOUT")]
        public int ConnectTimeOut { get; set; }

        /// <summary>
        /// Тип используемого протокола. 
        /// </summary>
        [XmlIgnore]
        public SslType SslType
        {
            // The stored string is the serialized value; this property is a typed view over it and
            // is skipped by XmlIgnore.
            get
            {
                // Enum.Parse throws on null, empty or unknown names, so a missing or bad SSLTYPE
                // element cannot break reading.
                try
                {
                    // Case-insensitive, so "ssl3" gives SSL3; numeric text also parses, so "1"
                    // gives SSL3 and an out-of-range number yields an undefined value without
                    // throwing.
                    return (SslType)Enum.Parse(typeof(SslType), this.SSLTypeString, true);
                }
                catch (Exception)
                {
                    // Any unparsable text falls back to TLS; the string itself is left unchanged
                    // until this property is set.
                    return SslType.TLS;
                }                
            }
            // Writes the enum name, so after a set the file holds "TLS" or "SSL3".
            set { SSLTypeString = value.ToString(); }
        }

        /// <summary>
        /// Состояние переключателя использования SSL (Secured Socket Layer) соединения. 
        /// </summary>
        [XmlElement("SSL")]
        public SwitchState Ssl { get; set; }

        /// <summary>
        /// Строка с типом используемого SSL протокола. 
        /// </summary>
        [XmlElement("SSLTYPE")]
        public string SSLTypeString { get; set; }
        
        /// <summary>
        /// Состояние переключателя, определяющего необходимо ли проверять по имени сертификата. 
        /// </summary>
        [XmlElement("CHECKNAME")]
        public SwitchState CheckName { get; set; }

        /// <summary>
        /// Имя сертификата. 
        /// </summary>
        [XmlElement("CERTNAME")]
        public string CertName { get; set; }
    }
}
