/*
 * Holds one service configuration model, which it fills with defaults, copies from another
 * instance, or reads and writes as XML. File names are resolved against
 * PathsHelper.GetInstallFolder, so Save and Load with the same name reach the same file only while
 * that folder resolves the same way. Load and ResetToDefault replace the model object as a whole,
 * so a model reference taken earlier keeps the old values.
 */
namespace DC.Shared.Infrastructure
{
	
	using System;
	using Shared.Helpers;
	using Shared.Models;
	using Shared.Enums;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	
	/// <summary>
	/// Класс для работы с конфигурацией
	/// </summary>
	public class ServiceConfig
	{
	    /// <summary>
        /// Конструктор
        /// </summary>
        public ServiceConfig()
        {
            ResetToDefault();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ServiceConfig(ServiceConfig _config)
        {
            // Builds a new model and copies the listed properties one by one. Any model property
            // not listed here keeps its own default in the copy, and a null argument throws.
            Configuration = new ServiceConfigurationModel
            {
                ServerPort = _config.Configuration.ServerPort,
                LogType = _config.Configuration.LogType,
                Path = _config.Configuration.Path,
                ClearTime = _config.Configuration.ClearTime,
                ConfirmOperation = _config.Configuration.ConfirmOperation,
                SendingDataControl = _config.Configuration.SendingDataControl,
                SendingDataControlTimeOut = _config.Configuration.SendingDataControlTimeOut,
                TripleAck = _config.Configuration.TripleAck,
                HexStringFormat = _config.Configuration.HexStringFormat,
                Type = _config.Configuration.Type,
                connectionType = _config.Configuration.connectionType,
                Port = _config.Configuration.Port,
                Baudrate = _config.Configuration.Baudrate,
                IpAddres = _config.Configuration.IpAddres,                
                IpAddresGui = _config.Configuration.IpAddresGui,
                WaitAck = _config.Configuration.WaitAck,
                WaitPacket = _config.Configuration.WaitPacket,
                ConnectTimeOut = _config.Configuration.ConnectTimeOut,
                ExchangeTimeout = _config.Configuration.ExchangeTimeout,
                ReconnectionDelay = _config.Configuration.ReconnectionDelay,
                ConfigWatcher = _config.Configuration.ConfigWatcher
            };
        }

        /// <summary>
        /// Replaced only by the constructors, Load and ResetToDefault.
        /// </summary>
        public ServiceConfigurationModel Configuration { get; private set; }

        public bool Save(string fileName)
        {
            try
            {
                // Writes no XML declaration and indents the output. The empty namespace mapping
                // stops the serializer from adding its default xsi and xsd declarations.
                var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);

                var xmlSerializer = new XmlSerializer(typeof(ServiceConfigurationModel));
                // fileName may include subfolders. The directory is created first, and
                // FileMode.Create replaces any existing file.
                var combineFiles = Path.Combine(PathsHelper.GetInstallFolder(), fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(combineFiles));
                using (FileStream fs = new FileStream(combineFiles, FileMode.Create))
                {
                    var writer = XmlWriter.Create(fs, settings);
                    xmlSerializer.Serialize(writer, Configuration, ns);
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, from resolving the path to serializing, is reported only as false.
                return false;
            }
        }

	    public bool Load(string fileName)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(ServiceConfigurationModel));
                using (var fs = new FileStream(Path.Combine(PathsHelper.GetInstallFolder(), fileName), FileMode.Open, FileAccess.Read))
                {
                    // Configuration is replaced only after the whole file has deserialized, so
                    // when Load returns false the previous model stays.
                    Configuration = (ServiceConfigurationModel)xmlSerializer.Deserialize(fs);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ResetToDefault()
        {
            // Properties not named here, such as Path, take whatever default the model itself
            // gives.
            Configuration = new ServiceConfigurationModel
            {
                ServerPort = 9015,
                LogType = LogType.ADVANCED,
                ClearTime = "30",
                TripleAck = SwitchState.ON,
                Type = DeviceType.TERMINAL,
                connectionType = ConnectionType.COM,
                Port = "COM1",
                Baudrate = PortBaudrate.Br115200,
                WaitAck = 6,
                WaitPacket = 45,
                ConnectTimeOut = 30
            };
        }
	}
}
