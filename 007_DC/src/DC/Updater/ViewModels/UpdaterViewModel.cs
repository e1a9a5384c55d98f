/*
 * Fetches a small XML offer from the update server with the configured credentials and compares
 * its version with the running assembly's. If the offer is newer, or older for a rollback, it
 * downloads the named package to the temp folder and starts it. Silent mode skips the question and
 * downloads synchronously; otherwise the download runs asynchronously behind a modal progress
 * window. Every outcome and any exception goes through Report, which sets StateLabel, logs the
 * text and shows it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;
using DC.Updater.Models;
using DualConnector.Helpers;

namespace DC.Updater.ViewModels
{
    /// <summary>
    /// Update and rollback: reads version.xml or oldVersion.xml from the update server, compares it
    /// with the installed version, downloads the package and starts it.
    /// </summary>
    public class UpdaterViewModel : ViewModelBase
    {
        private string _stateLabel;

        public string CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public string StateLabel
        {
            get { return _stateLabel; }
            set
            {
                _stateLabel = value;
                OnPropertyChanged("StateLabel");
            }
        }

        /// <summary>
        /// In silent mode nothing is asked and the download ends before this returns.
        /// </summary>
        internal void GetUpdate(string versionFile, bool oldVersion)
        {
            var config = MainWindowModel.Configuration;
            try
            {
                using (var client = new WebClient { Credentials = new NetworkCredential(config.UserName, config.Password) })
                {
                    VersionModel offer;
                    using (var stream = client.OpenRead(ServerFile(versionFile)))
                        offer = (VersionModel)new XmlSerializer(typeof(VersionModel)).Deserialize(stream);
                    var installed = Assembly.GetExecutingAssembly().GetName().Version;
                    // A missing or malformed VERSION throws here and is reported by the catch.
                    var offered = new Version(offer.Version);
                    if (oldVersion ? offered >= installed : offered <= installed)
                    {
                        Report("Установлена актуальная версия " + installed);
                        return;
                    }
                    var question = string.Format(oldVersion ? "Откатить DualConnector на версию {0}?" : "Доступна новая версия {0}. Обновить?", offered);
                    if (!SilentMode() && !AskYesNo(question))
                        return;

                    var package = Path.Combine(Path.GetTempPath(), offer.File);
                    LogHelper.GetTrace.TraceInformation("Загрузка {0}", ServerFile(offer.File));
                    if (SilentMode())
                    {
                        client.DownloadFile(ServerFile(offer.File), package);
                        Install(package);
                        return;
                    }
                    // The client is disposed only after this returns, and it returns once the
                    // modal progress window has closed.
                    DownloadWithProgress(client, offer, package, oldVersion);
                }
            }
            catch (Exception ex)
            {
                Report("Ошибка обновления: " + ex.Message);
            }
        }

        /// <summary>
        /// The interactive download, in a window that shows its progress and can cancel it.
        /// </summary>
        private void DownloadWithProgress(WebClient client, VersionModel offer, string package, bool oldVersion)
        {
            var progress = new ProgressBarView(offer.File, offer.Size, oldVersion);
            // Both handlers are attached before the download starts, so no progress or completion
            // event is missed.
            client.DownloadProgressChanged += progress.webClient_DownloadProgressChanged;
            client.DownloadFileCompleted += (s, e) =>
            {
                // Closing the window ends ShowDialog; the download's outcome is then reported or
                // installed.
                progress.Close();
                if (e.Cancelled)
                    Report("Загрузка отменена");
                else if (e.Error != null)
                    Report("Ошибка загрузки: " + e.Error.Message);
                else
                    Install(package);
            };
            client.DownloadFileAsync(new Uri(ServerFile(offer.File)), package);
            progress.ShowDialog();
        }

        private static string ServerFile(string name)
        {
            return MainWindowModel.Configuration.InfoUrl.TrimEnd('/') + "/" + name;
        }

        private void Install(string package)
        {
            // The package is started and not awaited, so the report follows at once.
            Process.Start(package);
            Report("Запущена установка " + Path.GetFileName(package));
        }

        private void Report(string text)
        {
            StateLabel = text;
            LogHelper.GetTrace.TraceInformation(text);
            MessageBoxShow(text);
        }
    }
}
