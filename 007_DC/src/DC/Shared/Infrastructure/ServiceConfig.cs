/*
 * Loads, saves and resets the service's XML configuration, with file names resolved against
 * PathsHelper.GetInstallFolder(), and restarts the matching Windows service. ServiceConfig holds
 * one ServiceConfigurationModel. It starts from ResetToDefault, Load replaces it whole, and Save
 * writes it out. Both Load and Save report failure by returning false instead of throwing.
 * ServiceManager is a single, lazily created instance that looks up its service once. Reboot
 * restarts that service only when the process holds the Administrator role and otherwise tells the
 * user with a message box.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml;
using System.Xml.Serialization;
using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Models;
using DualConnector.Helpers;

namespace DC.Shared.Infrastructure
{
    public class ServiceConfig
    {
        /// <summary>
        /// The model's own constructor sets only ServerPort, so ResetToDefault replaces it at once
        /// with a fully populated default model.
        /// </summary>
        public ServiceConfig()
        {
            Configuration = new ServiceConfigurationModel();
            ResetToDefault();
        }
        /// <summary>
        /// Relative path: Save and Load resolve the name they are given against the install folder,
        /// so this points below that folder.
        /// </summary>
        public const string configFileName = @"Service\config\Connector.xml";
        /// <summary>
        /// Only Load and ResetToDefault swap the instance. Other code edits its properties in
        /// place.
        /// </summary>
        public ServiceConfigurationModel Configuration { get; private set; }

        /// <summary>
        /// Writes no XML declaration and indents the output. Any exception gives false and is not
        /// logged, unlike in Load.
        /// </summary>
        public bool Save(string fileName)
        {
            try
            {
                var configSettings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
                var emptyNamespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // xsi and xsd declarations to ROOT.
                emptyNamespaces.Add(String.Empty, String.Empty);
                var Serializer = new XmlSerializer(typeof(ServiceConfigurationModel));

                var fullFileName = Path.Combine(PathsHelper.GetInstallFolder(), fileName);
                // Creates any missing folders and does nothing if they already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(fullFileName));

                // FileMode.Create truncates an existing file, so the old contents are replaced.
                using (var fileStream = new FileStream(fullFileName, FileMode.Create))
                {
                    XmlWriter xtw = XmlWriter.Create(fileStream, configSettings);
                    Serializer.Serialize(xtw, Configuration, emptyNamespaces);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Configuration is assigned only after deserialization succeeds, so a missing or malformed
        /// file keeps the current settings. Elements missing from the file keep the model
        /// constructor's values, such as ServerPort 9015 or a null Path, not the ResetToDefault
        /// values.
        /// </summary>
        public bool Load(string fileName)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(ServiceConfigurationModel));
                using (var fileStream = new FileStream(Path.Combine(PathsHelper.GetInstallFolder(), fileName), FileMode.Open, FileAccess.Read))
                {
                    Configuration = (ServiceConfigurationModel)serializer.Deserialize(fileStream);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Two trace entries are written: a fixed message, then the exception text.
                var errorInfo = "Не удалось загрузить конфигурацию из файла";
                LogHelper.GetTrace.TraceError(errorInfo);
                LogHelper.GetTrace.TraceError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Fields not set here keep their type defaults: Path, IpAddres and IpAddresGui are null
        /// and ConfirmOperation is OFF. With these values a save omits IPADDRESS because the
        /// connection is COM, and includes TRIPLEACK because it is ON.
        /// </summary>
        public void ResetToDefault()
        {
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


    /// <summary>
    /// The first GetServiceManager call creates the instance and later calls reuse it. Because the
    /// lookup happens only then, a service installed afterwards is not seen.
    /// </summary>
    public class ServiceManager
    {
        private static ServiceManager manager;
        private ServiceController service;

        public static ServiceManager GetServiceManager()
        {
            if (manager == null)
            {
                manager = new ServiceManager();
            }
            return manager;
        }

        /// <summary>
        /// Takes the first service whose name contains "DCService", using a case-sensitive match.
        /// If no service matches, service stays null, Check returns false and Reboot does nothing.
        /// </summary>
        private ServiceManager()
        {
            foreach (var s in ServiceController.GetServices())
            {
                if (s.ServiceName.Contains("DCService"))
                {
                    service = s;
                    return;
                }
            }
        }

        public bool Check()
        {
            if(service == null)
                return false;
            return true;
        }

        /// <summary>
        /// Brings the service to Running, restarting it when it is running or starting. A pending
        /// state is first waited out so that Stop and Start are issued from a settled state. Paused
        /// and other statuses fall through with no action. WaitForStatus has no timeout, so a
        /// service that never reaches the awaited state blocks this call. Errors from the service
        /// calls are shown in an error message box.
        /// </summary>
        public void Reboot()
        {
            if (service != null)
            {
                try
                {
                    if (IsRunAsAdmin())
                    {
                        switch (service.Status)
                        {
                            case ServiceControllerStatus.Stopped:
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;
                            case ServiceControllerStatus.StartPending:
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;
                            case ServiceControllerStatus.StopPending:
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;
                            case ServiceControllerStatus.Running:
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;
                        }
                    }
                    else
                    {
                        // Shown when the process lacks the Administrator role. The user is told to
                        // restart the service or rerun the application with administrator rights.
                        System.Windows.MessageBox.Show("Для применения настроек требуется перезапуск сервиса DC Service. Либо запустить приложение с правами администратора.", "Внимание!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "ERROR", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Under UAC a non-elevated process of an administrator account is not in the Administrator
        /// role, so this returns false there.
        /// </summary>
        internal static bool IsRunAsAdmin()
        {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
