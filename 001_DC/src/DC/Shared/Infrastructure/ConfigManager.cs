/*
 * Holds one ConfigurationModel and moves it between memory and an XML file in the folder returned
 * by PathsHelper.GetInstallFolderDC. The constructor fills it with built-in defaults through
 * ResetToDefault. Load replaces the model only when a whole file deserializes, and Save writes it
 * back. Both file methods swallow every exception and report success as a bool.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DC.Shared.Helpers;
using DC.Shared.Models;

namespace DC.Shared.Infrastructure
{
    /// <summary>
    /// Manages app configuration.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Constructor of the ConfigManager class.
        /// </summary>
        public ConfigManager()
        {
            // This instance is discarded at once, because ResetToDefault builds and assigns a new
            // model.
            Configuration = new ConfigurationModel();
            ResetToDefault();
        }

        /// <summary>
        /// Public property to get current configurations.
        /// </summary>
        public ConfigurationModel Configuration { get; private set; }

        #region Public methods

        /// <summary>
        /// Save configurations to a XML file.
        /// </summary>
        /// <param name="fileName">Output XML filename.</param>
        /// <returns>Returns result of saving.</returns>
        public bool Save(string fileName)
        {
            try
            {
                // Omits the XML declaration and indents elements. The empty namespace mapping
                // below keeps the xsi and xsd declarations off the root.
                var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);

                var mySerializer = new XmlSerializer(typeof(ConfigurationModel));
                // FileMode.Create truncates an existing file. Path.Combine returns fileName
                // unchanged when it is rooted, so an absolute path bypasses the install folder.
                using (var fs = new FileStream(Path.Combine(PathsHelper.GetInstallFolderDC(), fileName), FileMode.Create))
                {
                    var writer = XmlWriter.Create(fs, settings);
                    // Elements whose Specified property is false, such as switches that are not
                    // ON, are left out of the file.
                    mySerializer.Serialize(writer, Configuration, namespaces);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Load configurations from a XML file.
        /// </summary>
        /// <param name="fileName">Input XML file name.</param>
        /// <returns>Returns result of loading.</returns>
        public bool Load(string fileName)
        {
            try
            {
                var reader = new XmlSerializer(typeof(ConfigurationModel));
                // Configuration is assigned only after deserialization succeeds. A missing or
                // malformed file returns false and leaves the previous model in place.
                using (var file = new FileStream(Path.Combine(PathsHelper.GetInstallFolderDC(), fileName), FileMode.Open, FileAccess.Read))
                    Configuration = (ConfigurationModel)reader.Deserialize(file);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reset to default DC Control configurations.
        /// </summary>
        public void ResetToDefault()
        {
            #region Main

            var cm = new ConfigurationModel();

            cm.LogConfig = new LogConfigModel()
            {
                LogType = Enums.LogType.ADVANCED,
                ClearTime = "30"
            };

            cm.FreeResourceAuto = Enums.SwitchState.ON;

            cm.TripleAck = Enums.SwitchState.ON;

            // Sets up a single terminal on COM1 at PortBaudrate.Br115200. WaitAck 6 here overrides
            // the SaConfigModel default of 5.
            cm.Devices = new[]
                             {
                                 new DeviceModel
                                     {
                                         Type = Enums.DeviceType.TERMINAL,
                                         Connection = new ConnectionModel
                                                          {
                                                              Type = Enums.ConnectionType.COM,
                                                              Port = "COM1",
                                                              Baudrate = Enums.PortBaudrate.Br115200
                                                          },
                                         Sa = new SaConfigModel
                                                  {
                                                      WaitAck = 6,
                                                      WaitPacket = 45
                                                  }
                                     }
                            };

            // SslType is not set, so SSLTypeString stays null and OutputConfigModel.SslType reads
            // as TLS.
            cm.Output = new OutputConfigModel
                            {
                                ConnectTimeOut = 20,
                                Ssl = Enums.SwitchState.OFF,
                                CheckName = Enums.SwitchState.OFF,
                                CertName =  ""
                            };

            Configuration = cm;
            #endregion
        }

        #endregion
    }
}
