/*
 * Gathers updater logs, the updater config, the service config and logs, and any Procrun service
 * logs into a temporary folder. It zips that folder and uploads the zip over SFTP to a
 * per-organisation, per-date folder on the log server. Settings, including the server credentials
 * edited in LogServerParamModel, come from the shared MainWindowModel.Configuration. UploadLog
 * runs the whole sequence synchronously and reports the outcome through StateLabel, the trace log
 * and message boxes. CreateSFTPDirectories prepares the remote folder before the transfer.
 */
using DC.Shared.Helpers;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Windows.Threading;
using DC.Updater.Models;
using Microsoft.Win32;
using DualConnector.Helpers;

namespace DC.Updater.ViewModels
{
    class UploadLogsViewModel : ViewModelBase
    {
        public UploadLogsViewModel()
        {
            // UploadPeriodicityProperty stores an int, not one of these labels.
            _periodicity = new List<string>
            {
                "Никогда", "в течении 24 часов", "в течении 48 часов",
            };
        }
        private List<string> _periodicity;
        public List<string> Periodicity
        {
            get
            {
                return _periodicity;
            }
            set
            {
                _periodicity = value;
            }
        }

        public int UploadPeriodicityProperty
        {
            get
            {
                return MainWindowModel.Configuration.UploadPeriodicityProperty;
            }
            set
            {
                MainWindowModel.Configuration.UploadPeriodicityProperty = value;
            }
        }

        public string OrgName
        {
            get
            {
                return MainWindowModel.Configuration.OrgName;
            }
            set
            {
                MainWindowModel.Configuration.OrgName = value;
                OnPropertyChanged("OrgName");
            }
        }

        /// <summary>
        /// Read-only here; the GUID names one of the remote folders and prefixes the uploaded file
        /// name.
        /// </summary>
        public string OrgGUID
        {
            get
            {
                return MainWindowModel.Configuration.OrgGUID;
            }
        }
        private string _stateLabel;

        public string StateLabel {
            get
            {
                return _stateLabel;
            }
            set
            {
                // Skipping equal values avoids a redundant PropertyChanged when the same status is
                // set twice in a row.
                if (value != _stateLabel)
                {
                    _stateLabel = value;
                    OnPropertyChanged("StateLabel");
                }
            }
        }

        internal void UploadLog()
        {
            // With default settings, files are staged in <temp>/DCUpdaterLogs and zipped to
            // <temp>/DCUpdaterLogs.zip. Updater logs come from <install>/updater and service logs
            // from <install>/Service/log; configured paths can replace those two folders below.
            string installFolder = PathsHelper.GetInstallFolder();
            string dcUpdaterLogPath = Path.Combine(installFolder, "updater");
            string tempDirectory = Path.GetTempPath();
            string logFilesName = "DCUpdaterLogs";
            string zipExt = ".zip";
            string zipName = logFilesName + zipExt;
            string exportFilePath = Path.Combine(tempDirectory, zipName);
            string tempFolder = Path.Combine(tempDirectory, logFilesName);
            string dcServiceLogPath = PathsHelper.Combine(installFolder, "Service", "log");

            LogHelper.GetTrace.TraceInformation("Выгрузка логов");
            try
            {
                // Leftovers from an earlier run are removed first so the archive holds only this
                // run's files. A run that failed in the outer try skips the final cleanup and
                // leaves them behind.
                if (Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);

                if (File.Exists(exportFilePath)) File.Delete(exportFilePath);

                // An empty configured path keeps the <install>/updater default.
                if (!string.IsNullOrEmpty(MainWindowModel.Configuration.LogConfig.Path))
                {
                    dcUpdaterLogPath = MainWindowModel.Configuration.LogConfig.Path;
                }

                var logsDir = Directory.CreateDirectory(tempFolder);
                LogHelper.GetTrace.TraceInformation("Copy DC Updater Log");
                // Directory.GetFiles throws if this folder is missing; the exception reaches the
                // outer catch, so nothing is zipped or uploaded.
                foreach (string file in Directory.GetFiles(dcUpdaterLogPath, "DCUpdater*.log", SearchOption.TopDirectoryOnly))
                {
                    File.Copy(file, Path.Combine(logsDir.FullName, Path.GetFileName(file)), true);
                }
                // The updater's own configuration file is copied under its bare file name.
                File.Copy(PathsHelper.Combine(installFolder, MainWindowModel.configFolderName, MainWindowModel.configFileName),
                    Path.Combine(logsDir.FullName, Path.GetFileName(MainWindowModel.configFileName)), true);

                //if exists config DC service
                if (MainWindowModel.GetDCServiceConfig() != null)
                {
                    // Runs only when a service configuration is found: Connector.xml is copied,
                    // and a non-empty configured log path replaces the Service/log default. Unlike
                    // the updater folder, a missing service log folder is tolerated.
                    File.Copy(Path.Combine(installFolder, "Service\\config\\Connector.xml"),
                    Path.Combine(logsDir.FullName, Path.GetFileName("Service\\config\\Connector.xml")), true);
                    if (!string.IsNullOrEmpty(MainWindowModel.GetDCServiceConfig().Configuration.Path))
                    {
                        dcServiceLogPath = MainWindowModel.GetDCServiceConfig().Configuration.Path;
                    }
                    LogHelper.GetTrace.TraceInformation("Copy DC Service Log");
                    if (Directory.Exists(dcServiceLogPath))
                    {
                        foreach (string file in Directory.GetFiles(dcServiceLogPath, "Connector*.log", SearchOption.TopDirectoryOnly))
                        {
                            File.Copy(file, Path.Combine(logsDir.FullName, Path.GetFileName(file)), true);
                        }
                    }
                }

                string pathlog = string.Empty;
                string prefixfile = string.Empty;
                RegistryKey servKey;
                // The Procrun service keeps its log location in the registry under Parameters\Log
                // as Path and Prefix. Both must be non-empty for those logs to be copied, and the
                // same two values later decide which files get deleted.
                if ((servKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Apache Software Foundation\\Procrun 2.0\\DCService\\Parameters")) != null)
                {
                    string subKeyParametrs = Path.Combine("SOFTWARE\\Apache Software Foundation\\Procrun 2.0\\DCService\\Parameters", "Log");
                    pathlog = Registry.LocalMachine.OpenSubKey(subKeyParametrs)?.GetValue("Path") as string;
                    prefixfile = Registry.LocalMachine.OpenSubKey(subKeyParametrs)?.GetValue("Prefix") as string;
                    //if exsits log service
                    if (!string.IsNullOrEmpty(pathlog) && !string.IsNullOrEmpty(prefixfile))
                    {
                        LogHelper.GetTrace.TraceInformation("Copy Apache Software Foundation Procrun 2.0 Log");
                        foreach (string file in Directory.GetFiles(pathlog, prefixfile + "*.log", SearchOption.TopDirectoryOnly))
                        {
                            File.Copy(file, Path.Combine(logsDir.FullName, Path.GetFileName(file)), true);
                        }
                    }
                }
                LogHelper.GetTrace.TraceInformation("Create Zip file " + exportFilePath);
                // A failure while zipping goes to the outer catch and skips the temp cleanup.
                // Failures after this point are handled by the inner catches, which let the
                // cleanup run.
                DualConnector.Helpers.ZipHelper.CreateFromDirectory(logsDir.FullName, exportFilePath);
                try
                {
                    string address = MainWindowModel.Configuration.LogConfig.Address;
                    string userName = MainWindowModel.Configuration.LogConfig.UserName;
                    string password = MainWindowModel.Configuration.LogConfig.Password;
                    int port = MainWindowModel.Configuration.LogConfig.Port;
                    string pathInSshServer = MainWindowModel.Configuration.LogConfig.ServerPath;
                    DateTime dateTimeFolder = DateTime.Now;
                    // Address, user name and password are checked in that order. The first one
                    // that is null, empty or whitespace stops the upload with a message naming
                    // that field, and nothing is sent.
                    if (!string.IsNullOrEmpty(address?.Trim()))
                    {
                        if (!string.IsNullOrEmpty(userName?.Trim()))
                        {
                            if (!string.IsNullOrEmpty(password?.Trim()))
                            {
                                bool uploaded = false;
                                // Port 0 stands for "not configured", so the constructor without a
                                // port is used and the library's default port applies.
                                using (var client = port == 0 ? new SftpClient(address, userName, password) : new SftpClient(address, port, userName, password))
                                {
                                    client.Connect();
                                    // The final empty slot is a placeholder. Only the first four
                                    // parts are passed to CreateSFTPDirectories, and the slot is
                                    // later filled with the file name. For example, server path
                                    // logs, org org1 and GUID abc give logs/org1/abc/<yyyy.MM.dd>.
                                    string[] foldersForCreate = { pathInSshServer, MainWindowModel.Configuration.OrgName, MainWindowModel.Configuration.OrgGUID, dateTimeFolder.ToString("yyyy.MM.dd"), "" };

                                    if (CreateSFTPDirectories(client, foldersForCreate, foldersForCreate.Length - 1))
                                    {
                                        using (FileStream fs = File.Open(exportFilePath, FileMode.Open))
                                        {
                                            // The file name is the GUID, an underscore and the
                                            // whole seconds since the Unix epoch in UTC, such as
                                            // abc_12345.zip. Uploads on the same day get distinct
                                            // names unless they fall within the same second.
                                            foldersForCreate.SetValue(MainWindowModel.Configuration.OrgGUID + "_" + ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() + zipExt, foldersForCreate.Length - 1);
                                            // SFTP paths need '/', so '\' separators are
                                            // swapped.
                                            var remotePath = PathsHelper.Combine(foldersForCreate).Replace('\\', '/');
                                            client.UploadFile(fs, remotePath, UploadProgress);
                                            // The deletion step below checks this flag, so it runs
                                            // only if UploadFile returned without throwing.
                                            uploaded = true;
                                            StateLabel = "Логи успешно выгружены";
                                            LogHelper.GetTrace.TraceInformation(StateLabel);
                                        }
                                    }
                                    else
                                    {
                                        StateLabel = "Ошибка выгрузки логов. Не удалось создать папку на сервере";
                                        LogHelper.GetTrace.TraceError(StateLabel);
                                        MessageBoxShow(StateLabel, "DC Updater");
                                    }
                                    client.Disconnect();
                                }
                                // Deletion reuses the folders and patterns from the copy step,
                                // including configured overrides. The service-log folder is
                                // cleared if it exists even when no service configuration was
                                // found, using the Service/log default. Each file goes through
                                // DeleteFile, so one locked file does not stop the rest.
                                if (uploaded && DeleteLogAfterUpload)
                                {
                                    LogHelper.GetTrace.TraceInformation("Удаление логов");
                                    foreach (string file in Directory.GetFiles(dcUpdaterLogPath, "DCUpdater*.log", SearchOption.TopDirectoryOnly))
                                    {
                                        DeleteFile(file);
                                    }
                                    if (Directory.Exists(dcServiceLogPath))
                                    {
                                        foreach (string file in Directory.GetFiles(dcServiceLogPath, "Connector*.log", SearchOption.TopDirectoryOnly))
                                        {
                                            DeleteFile(file);
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(pathlog) && !string.IsNullOrEmpty(prefixfile))
                                    {
                                        foreach (string file in Directory.GetFiles(pathlog, prefixfile + "*.log", SearchOption.TopDirectoryOnly))
                                        {
                                            DeleteFile(file);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                StateLabel = "Ошибка выгрузки логов. Ошибка в поле Password";
                                LogHelper.GetTrace.TraceError(StateLabel);
                                MessageBoxShow(StateLabel, "DC Updater");
                            }
                        }
                        else
                        {
                            StateLabel = "Ошибка выгрузки логов. Ошибка в поле UserName";
                            LogHelper.GetTrace.TraceError(StateLabel);
                            MessageBoxShow(StateLabel, "DC Updater");
                        }
                    }
                    else
                    {
                        StateLabel = "Ошибка выгрузки логов. Ошибка в поле Address";
                        LogHelper.GetTrace.TraceError(StateLabel);
                        MessageBoxShow(StateLabel, "DC Updater");
                    }
                }
                catch (InvalidOperationException ex)
                {
                    StateLabel = "Ошибка выгрузки логов";
                    LogHelper.GetTrace.TraceError(StateLabel);
                    LogHelper.GetTrace.TraceError(ex.Message);
                    MessageBoxShow(ex.Message, "DC Updater");
                }
                catch (SocketException ex)
                {
                    StateLabel = "Ошибка выгрузки логов";
                    LogHelper.GetTrace.TraceError(StateLabel);

                    // For an unresolved host name, the configured address is added to the message
                    // so the user sees which name failed.
                    string message = ex.Message + (ex.SocketErrorCode == SocketError.HostNotFound ? Environment.NewLine + MainWindowModel.Configuration.LogConfig.Address : "");
                    LogHelper.GetTrace.TraceError(message);
                    MessageBoxShow(message, "DC Updater");
                }
                catch (Exception ex)
                {
                    StateLabel = "Ошибка выгрузки логов";
                    LogHelper.GetTrace.TraceError(StateLabel);
                    LogHelper.GetTrace.TraceError(ex.Message);
                    MessageBoxShow(ex.Message, "DC Updater");
                }

                // Reached after the upload attempt whether it succeeded, was refused by validation
                // or threw, so the staging folder and archive do not remain.
                Directory.Delete(logsDir.FullName, true);
                if (File.Exists(exportFilePath)) File.Delete(exportFilePath);
            }
            catch (Exception ex)
            {
                // Catches failures while gathering, copying or zipping files.
                StateLabel = "Ошибка выгрузки логов";
                LogHelper.GetTrace.TraceError(StateLabel);
                LogHelper.GetTrace.TraceError(ex.Message);
                MessageBoxShow(ex.Message, "DC Updater");
            }
        }

        /// <summary>
        /// Progress callback passed to UploadFile; it receives the bytes uploaded so far and only
        /// writes them to the trace log.
        /// </summary>
        private void UploadProgress(ulong obj)
        {
            LogHelper.GetTrace.TraceError("callBack {0}", new object[] { obj });
        }

        /// <summary>
        /// A failure to delete one file is logged as information and swallowed, so the caller's
        /// loop moves on to the next file.
        /// </summary>
        private static void DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                LogHelper.GetTrace.TraceInformation(ex.Message);
            }
        }

        /// <summary>
        /// Stored in LogConfig beside the server settings, with no change notification.
        /// </summary>
        public bool DeleteLogAfterUpload
        {
            get
            {
                return MainWindowModel.Configuration.LogConfig.DeleteLogAfterUpload;
            }
            set
            {
                MainWindowModel.Configuration.LogConfig.DeleteLogAfterUpload = value;
            }
        }

        /// <summary>
        /// Walks from the deepest prefix upward to find an existing folder, then creates each
        /// missing level below it. With [root, org, guid, date] and size 4, if root/org exists
        /// (i=2), it creates root/org/guid, then root/org/guid/date. If nothing exists, i reaches 0
        /// and creation starts from root. Any exception returns false, and the caller then skips
        /// the upload with a message.
        /// </summary>
        private bool CreateSFTPDirectories(SftpClient client, string[] dirs, int size)
        {
            bool res = false;
            string cdir = string.Empty;
            try
            {
                int i = size;
                // Checks prefixes of length size down to 1; the length-1 prefix is only the server
                // base path.
                for (; i>0; i--)
                {
                    string[] part = new string[i];
                    Array.Copy(dirs, part, part.Length);
                    cdir = PathsHelper.Combine(part).Replace('\\', '/');
                    if (client.Exists(cdir))
                    {
                        LogHelper.GetTrace.TraceVerbose("SFTP: {0} Exists", cdir);
                        break;
                    }
                }

                // When the full path already exists, i equals size and nothing is created.
                if (i < size)
                {
                    i = i + 1;
                    for (; i <= size; i++)
                    {
                        string[] part = new string[i];
                        Array.Copy(dirs, part, part.Length);
                        cdir = PathsHelper.Combine(part).Replace('\\', '/');
                        LogHelper.GetTrace.TraceVerbose("SFTP: Try Create {0}", cdir);
                        client.CreateDirectory(cdir);
                    }
                }

                // After the creation loop i is size + 1, and if the full path already existed it
                // is size, so this holds whenever nothing threw. A failing Exists or
                // CreateDirectory call jumps to the catch instead.
                if (i >= size)
                    res = true;
                
            }
            catch (Exception ex)
            {
                res = false;
                // The path being checked or created when it failed is logged with the exception,
                // so the caller needs only the boolean.
                LogHelper.GetTrace.TraceError("{0}: {1} CreateDirectory {2}", ex.GetType(),ex.Message, cdir);
            }

            return res;
        }
    }
}
