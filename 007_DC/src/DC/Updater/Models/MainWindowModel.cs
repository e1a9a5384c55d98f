/*
 * Loads the updater's XML configuration into a static property that every view model reads. It
 * then overlays the organisation name and GUID stored under the current user's registry key and
 * applies the log settings to the LogHelper it was given. The constructor must run first, because
 * OrgName, SaveConfig, SaveRegistry and both task methods all dereference Configuration, which
 * stays null when loading failed. SaveConfig writes the file back and reapplies the log settings,
 * SaveRegistry stores the organisation for later loads, and the task methods replace the scheduled
 * silent runs of this executable.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using DC.Updater.ViewModels;
using DualConnector.Helpers;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace DC.Updater.Models
{
    /// <summary>
    /// Loads and saves the updater's configuration, applies its log settings, keeps the
    /// organisation in the registry and registers the silent runs in the Task Scheduler.
    /// </summary>
    public class MainWindowModel : ViewModelBase
    {
        public const string configFolderName = "updater";
        public const string configFileName = "DCUpdater.xml";
        private const string RegistryKeyName = @"SOFTWARE\DC\Updater";
        private const string UpdateTaskName = "DCUpdater update";
        private const string UploadTaskName = "DCUpdater upload";

        private readonly LogHelper _logHelper;

        /// <summary>
        /// Null when the configuration file could not be loaded.
        /// </summary>
        public static ConfigurationModel Configuration { get; private set; }

        private static string ConfigPath => PathsHelper.Combine(PathsHelper.GetInstallFolder(), configFolderName, configFileName);

        public MainWindowModel(ref LogHelper logHelper)
        {
            _logHelper = logHelper;
            try
            {
                // A missing file or unreadable XML lands in the catch, which leaves Configuration
                // null and returns before the registry and log steps.
                using (var file = File.OpenRead(ConfigPath))
                    Configuration = (ConfigurationModel)new XmlSerializer(typeof(ConfigurationModel)).Deserialize(file);
            }
            catch (Exception ex)
            {
                LogHelper.GetTrace.TraceError("Не удалось загрузить конфигурацию {0}: {1}", ConfigPath, ex.Message);
                Configuration = null;
                return;
            }
            // The organisation entered once is kept in the registry (SaveRegistry).
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
            {
                // A registry value overrides the file only when it exists as a string; with no key
                // or no value the file's entry is kept. Example: file ORGNAME Shop and registry
                // OrgName "Other shop" give "Other shop".
                Configuration.OrgName = key?.GetValue("OrgName") as string ?? Configuration.OrgName;
                Configuration.OrgGUID = key?.GetValue("OrgGUID") as string ?? Configuration.OrgGUID;
            }
            // A GUID made here lives only in this Configuration until it is stored; SaveRegistry
            // writes it to the key read above.
            if (string.IsNullOrEmpty(Configuration.OrgGUID))
                Configuration.OrgGUID = Guid.NewGuid().ToString();
            ApplyLogSettings();
        }

        /// <summary>
        /// Bound by OrgDialogView.
        /// </summary>
        public string OrgName
        {
            get { return Configuration.OrgName; }
            set
            {
                Configuration.OrgName = value;
                OnPropertyChanged("OrgName");
            }
        }

        private void ApplyLogSettings()
        {
            // An empty path leaves the log where it is, while the clear time and level are applied
            // every time.
            if (!string.IsNullOrEmpty(Configuration.LogConfig.Path))
                _logHelper.ChangePath(Configuration.LogConfig.Path);
            _logHelper.SetSettings(Configuration.LogConfig.ClearTime, Configuration.LogConfig.LogType);
        }

        /// <summary>
        /// The DC service's Service\config\Connector.xml, or null without it.
        /// </summary>
        public static ServiceConfig GetDCServiceConfig()
        {
            var config = new ServiceConfig();
            return File.Exists(Path.Combine(PathsHelper.GetInstallFolder(), ServiceConfig.configFileName)) && config.Load(ServiceConfig.configFileName) ? config : null;
        }

        public void SaveConfig()
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
            // xmlns:xsi and xmlns:xsd to the root element.
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = XmlWriter.Create(ConfigPath, settings))
                new XmlSerializer(typeof(ConfigurationModel)).Serialize(writer, Configuration, namespaces);
            ApplyLogSettings();
        }

        public void SaveRegistry()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
            {
                // A null name is stored as an empty string, and on the next load that empty string
                // still overrides the file's name, since only a missing value falls back.
                key.SetValue("OrgName", Configuration.OrgName ?? string.Empty);
                key.SetValue("OrgGUID", Configuration.OrgGUID);
            }
        }

        /// <summary>
        /// A daily silent update check (DCUpdater -s -d).
        /// </summary>
        public void UpdateSchtasks()
        {
            RegisterTask(UpdateTaskName, 1, App.FLAG_SILENT_2 + " " + App.FLAG_DOWNLOAD);
        }

        /// <summary>
        /// A silent log upload (DCUpdater -s -u) every 24 or 48 hours, or none.
        /// </summary>
        public void UploadSchtasks()
        {
            // The upload periodicity is the interval in days: 1 or 2 gives a task every 24 or 48
            // hours, and 0 leaves no task.
            RegisterTask(UploadTaskName, (short)Configuration.UploadPeriodicityProperty, App.FLAG_SILENT_2 + " " + App.FLAG_UPLOAD);
        }

        private static void RegisterTask(string name, short days, string arguments)
        {
            using (var service = new TaskService())
            {
                // The old task is deleted first, without error when it is absent, so a new
                // registration replaces it and a zero interval simply removes it.
                service.RootFolder.DeleteTask(name, false);
                if (days <= 0)
                    return;
                var task = service.NewTask();
                // Starts at the next whole hour. At 14:37 the boundary is today 00:00 plus 15
                // hours, which is 15:00; after 23:00 it becomes tomorrow 00:00.
                task.Triggers.Add(new DailyTrigger(days) { StartBoundary = DateTime.Today.AddHours(DateTime.Now.Hour + 1) });
                task.Actions.Add(new ExecAction(Assembly.GetExecutingAssembly().Location, arguments, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
                service.RootFolder.RegisterTaskDefinition(name, task);
            }
        }

        public void Close()
        {
            _logHelper.FreeResources();
        }
    }
}
