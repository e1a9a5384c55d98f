/*
 * XML shapes of a request and a response, each a list of field elements. The request also carries
 * port, baud rate, address and timeout.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DC.Shared.Models
{
    /// <summary>
    /// One field element, in which id and hex are attributes and the element text is the value.
    /// </summary>
    public class SAField
    {
        [XmlAttribute("id")]
        public string id { get; set; }
        [XmlAttribute("hex")]
        public string hex { get; set; }
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    [XmlRoot("request")]
    public class SaXmlFormatRequest
    {
        public SaXmlFormatRequest()
        {
           // The list starts empty, so a request with no field elements comes back as an empty
           // list, not null.
           SAFields = new List<SAField>();
        }

        #region Properties

        [XmlElement("field")]
        public List<SAField> SAFields { get; set; }

        [XmlElement("ncom")]
        public string Port { get; set; }

        [XmlElement("baudrate")]
        public string Baudrate { get; set; }

        [XmlElement("ipaddr")]
        public string IpAddres { get; set; }

        [XmlElement("timeout")]
        public int Timeout { get; set; }

        #endregion   
    }

	[Serializable]
	[XmlRoot("response")]
	public class SaXmlFormatResponse
	{
		public SaXmlFormatResponse()
		{
			SAFields = new List<SAField>();
		}

		#region Properties

		[XmlElement("field")]
		public List<SAField> SAFields { get; set; }

		#endregion
	}
}
