using System;
using System.Xml.Serialization;
using DC.Shared.Enums;

namespace DC.Updater.Models
{
    /// <summary>
    /// Настройки обновления и выгрузки логов (updater\DCUpdater.xml).
    /// </summary>
    [Serializable]
    [XmlRoot("ROOT")]
    public class ConfigurationModel
    {
        [XmlElement("ORGNAME")]
        public string OrgName { get; set; }

        [XmlElement("ORGGUID")]
        public string OrgGUID { get; set; }

        /// <summary>
        /// Folder URL of the update server holding version.xml, oldVersion.xml and the packages.
        /// </summary>
        [XmlElement("INFOURL")]
        public string InfoUrl { get; set; }

        [XmlElement("USERNAME")]
        public string UserName { get; set; }

        [XmlElement("PASSWORD")]
        public string Password { get; set; }

        /// <summary>
        /// Index in UploadLogsViewModel.Periodicity: 0 never, 1 every 24 hours, 2 every 48 hours.
        /// </summary>
        [XmlElement("UPLOAD_PERIODICITY")]
        public int UploadPeriodicityProperty { get; set; }

        [XmlElement("LOG")]
        public LogConfigModel LogConfig { get; set; } = new LogConfigModel();
    }

    /// <summary>
    /// The updater's own log and the SFTP server its logs are uploaded to.
    /// </summary>
    [Serializable]
    public class LogConfigModel
    {
        [XmlElement("TYPE")]
        public LogType LogType { get; set; } = LogType.ADVANCED;

        [XmlElement("PATH")]
        public string Path { get; set; }

        [XmlElement("CLEARTIME")]
        public int ClearTime { get; set; } = 30;

        [XmlElement("ADDRESS")]
        public string Address { get; set; }

        [XmlElement("PORT")]
        public int Port { get; set; }

        [XmlElement("SERVERPATH")]
        public string ServerPath { get; set; }

        [XmlElement("USERNAME")]
        public string UserName { get; set; }

        [XmlElement("PASSWORD")]
        public string Password { get; set; }

        [XmlElement("SSLCLIENTPATH")]
        public string SSLClientPath { get; set; }

        [XmlElement("SSLKEYPATH")]
        public string SSLKeyPath { get; set; }

        [XmlElement("DELETELOG")]
        public bool DeleteLogAfterUpload { get; set; }
    }
}
