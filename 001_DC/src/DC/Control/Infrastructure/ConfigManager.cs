/*
 * Holds one ConfigurationModel and moves it to and from an XML file in the install folder. The
 * constructor fills it with defaults, so Configuration is not null after construction. Load
 * replaces the whole object only on success and otherwise leaves the previous one in place. Save
 * reports failure only through its return value, while Load also shows the exception message in a
 * message box.
 */
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Models;
using System;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace DC.Control.Infrastructure
{
    public class ConfigManager
    {
        public ConfigManager()
        {
            Configuration = new ConfigurationModel();
            ResetToDefault();
        }

        public ConfigurationModel Configuration { get; private set; }

        /// <summary>
        /// fileName is taken relative to the install folder, and FileMode.Create overwrites any
        /// existing file.
        /// </summary>
        public bool Save(string fileName)
        {
            try
            {
                var xmlWriterSettings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    Indent = true,
                };

                var namespaces = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace stops the serializer from adding
                // its default xsi and xsd declarations to the root element.
                namespaces.Add(String.Empty, String.Empty);

                var serializer = new XmlSerializer(typeof(ConfigurationModel));

                using (var file = new FileStream(Path.Combine(PathsHelper.GetInstallFolder(), fileName), FileMode.Create))
                {
                    var xmlWriter = XmlWriter.Create(file, xmlWriterSettings);

                    serializer.Serialize(xmlWriter, Configuration, namespaces);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Load(string fileName)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(ConfigurationModel));

                using (var file = new FileStream(Path.Combine(PathsHelper.GetInstallFolder(), fileName), FileMode.Open, FileAccess.Read))
                {
                    // Configuration is assigned only after Deserialize returns, so an unreadable
                    // or malformed file keeps the settings already held.
                    Configuration = (ConfigurationModel)serializer.Deserialize(file);
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Не удалось загрузить конфигурацию из файла", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh model and assigns it only at the end, discarding any loaded
        /// configuration, whose values are then lost unless saved first.
        /// </summary>
        public void ResetToDefault()
        {
            var config = new ConfigurationModel();
            {
                config.LogConfig = new LogConfigModel
                {
                    LogType = LogType.ADVANCED,
                    ClearTime = "30"
                };

                config.FreeResourceAuto = SwitchState.ON;

                config.TripleAck = SwitchState.ON;

                // The default device list has a single terminal on COM1 at 115200 baud with
                // acknowledgement and packet waits of 6 and 45.
                config.Devices = new DeviceModel[]
                {
                    new DeviceModel
                    {
                        Type = DeviceType.TERMINAL,

                        Connection = new ConnectionModel
                        {
                            Type = ConnectionType.COM,
                            Port = "COM1",
                            Baudrate = PortBaudrate.Br115200
                        },

                        Sa = new SaConfigModel
                        {
                            WaitAck = 6,
                            WaitPacket = 45
                        },
                    }
                };

                // SSL and the certificate name check both default to off, and the certificate name
                // defaults to empty.
                config.Output = new OutputConfigModel
                {
                    ConnectTimeOut = 20,
                    Ssl = SwitchState.OFF,
                    CheckName = SwitchState.OFF,
                    CertName = String.Empty,
                    MutexState = SwitchState.ON
                };
            };

            Configuration = config;
        }
    }
}
