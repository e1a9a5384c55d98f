/*
 * Holds the current configuration as a ConfigurationModel and moves it to and from XML files with
 * XmlSerializer. The constructor installs a preset model, Load replaces it with a deserialized
 * one, and Save writes it out. Both file methods report failure as false.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using DC.XmlGenerator.Enums;
using DC.XmlGenerator.Models;

namespace DC.XmlGenerator.Infrastructure
{
    public class ConfigManager
    {
        public ConfigManager()
        {
            Configuration = new ConfigurationModel();
            // Replaces the model created just above, so Configuration starts as the preset rather
            // than as an empty model.
            ResetToDefault();
        }

        public ConfigurationModel Configuration { get; private set; }

        public bool Save(string fileName)
        {
            try
            {
                // Leaving out the XML declaration and indenting gives a bare, readable ROOT
                // document.
                var writerSettings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = true
                };

                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // xsi and xsd namespace attributes to ROOT.
                var emptyNs = new XmlSerializerNamespaces();
                emptyNs.Add(string.Empty, string.Empty);

                var serializer = new XmlSerializer(typeof(ConfigurationModel));

                // A relative name is resolved against the executable's folder, and FileMode.Create
                // truncates an existing file.
                using (var fs = new FileStream(Path.Combine(Application.StartupPath, fileName), FileMode.Create))
                {
                    var writer = XmlWriter.Create(fs, writerSettings);
                    serializer.Serialize(writer, Configuration, emptyNs);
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
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // Configuration is reassigned only after deserialization succeeds, so on
                    // failure the previous model stays in place.
                    Configuration = (ConfigurationModel) serializer.Deserialize(fs);
                }

                return true;
            }
            catch (Exception e)
            {
                // Unlike a Save failure, a Load failure is also shown to the user in a message
                // box.
                MessageBox.Show(e.Message);
                return false;
            }
        }

        public void ResetToDefault()
        {
            // The preset uses advanced logging with ClearTime "30", turns automatic resource
            // freeing and triple acknowledgement ON, sets up one terminal on COM1 at 115200 baud,
            // and turns SSL and name checking OFF.
            var defaultConfigurationModel = new ConfigurationModel()
            {
                LogConfig = new LogConfigModel()
                {
                    LogType = LogType.ADVANCED,
                    ClearTime = "30"
                },
                FreeResourceAuto = SwitchState.ON,
                TripleAck = SwitchState.ON,

                Devices = new DeviceModel[]
                {
                    new DeviceModel()
                    {
                        Type = DeviceType.TERMINAL,
                        Connection = new ConnectionModel()
                        {
                            Type = ConnectionType.COM,
                            Port = "COM1",
                            Baudrate = PortBaudrate.Br115200
                        },
                        Sa = new SaConfigModel()
                        {
                            WaitAck = 6,
                            WaitPacket = 45
                        }
                    }
                },
                Output = new OutputConfigModel()
                {
                    Ssl = SwitchState.OFF,
                    CheckName = SwitchState.OFF,
                    CertName = "No name"
                }
            };

            Configuration = defaultConfigurationModel;
        }
    }
}
