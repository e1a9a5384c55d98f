using System;
using System.Xml.Serialization;

namespace DC.Updater.Models
{
    /// <summary>
    /// version.xml / oldVersion.xml on the update server: the version offered and its package.
    /// </summary>
    [Serializable]
    [XmlRoot("ROOT")]
    public class VersionModel
    {
        [XmlElement("VERSION")]
        public string Version { get; set; }

        /// <summary>
        /// The package's file name, beside version.xml.
        /// </summary>
        [XmlElement("FILE")]
        public string File { get; set; }

        [XmlElement("SIZE")]
        public long Size { get; set; }
    }
}
