/*
 * Settings model that XmlSerializer writes as a ROOT element with one child element per property,
 * named as in the attributes. Enum values are written by their member names, and an absent element
 * leaves its property at the default, such as null for strings or 0 for the port.
 */
using System;
using System.Xml.Serialization;

namespace EmailPlugIn.Models
{
    [Serializable()]
    [XmlRoot(ElementName = "ROOT")]
    public class ConfigurationModel
    {
        [XmlElement("EMAIL")]
        public string Email { get; set; }
        [XmlElement("SUBJECT")]
        public string Subject { get; set; }
        [XmlElement("EMAILSEND")]
        public string EmailSender { get; set; }
        [XmlElement("SMTPSERV")]
        public string SMTPServer { get; set; }
        [XmlElement("SMTPPORT")]
        public int SMTPPort { get; set; }
        [XmlElement("USER")]
        public string UserName { get; set; }
        [XmlElement("PASSWORD")]
        public string UserPassword { get; set; }
        [XmlElement("FORMAT")]
        public EmailPlugIn.Enums.AttachmentFileType Format { get; set; }
        [XmlElement("EVENT")]
        public EmailPlugIn.Enums.EventType EventSend { get; set; }
        [XmlElement("CLEARSEND")]
        public EmailPlugIn.Enums.SwitchState ClearLog { get; set; }
    }
}
