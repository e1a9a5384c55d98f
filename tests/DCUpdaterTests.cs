/*
 * Runs the updater's model and view models against local servers. A fixture starts an SFTP server
 * from a shell script and a Python HTTP server on free ports, and creates an install folder. Each
 * test's constructor writes a DCUpdater.xml rewritten for those servers and replaces
 * ViewModelBase's static hooks, so that messages are recorded, questions are declined and silent
 * mode is on. It then loads the configuration into the static MainWindowModel.Configuration.
 */
extern alias updater;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using updater::DC.Updater.Models;
using updater::DC.Updater.ViewModels;
using Xunit;
using UpdaterLog = updater::DualConnector.Helpers.LogHelper;
using UpdaterTrace = updater::DualConnector.Helpers.TraceSourceHelper;
using ServiceConfig = updater::DC.Shared.Infrastructure.ServiceConfig;

namespace DC.Tests
{
    /// <summary>The SFTP stand-in (sshd, login dcupload/secret) and an HTTP update server on 127.0.0.1, and an install folder (CSINSTALL).</summary>
    public class UpdaterFixture : IDisposable
    {
        /// <summary>
        /// A unique folder per fixture instance; the web folder under it is what the HTTP server
        /// serves.
        /// </summary>
        public readonly string Install = Path.Combine(Path.GetTempPath(), "dc-updater-" + Guid.NewGuid().ToString("N"));
        public readonly int HttpPort = DcServiceFixture.FreePort(), SftpPort = DcServiceFixture.FreePort();
        public string Web => Path.Combine(Install, "web");
        private readonly Process _sftp, _http;

        public UpdaterFixture()
        {
            Directory.CreateDirectory(Path.Combine(Install, "updater"));
            Directory.CreateDirectory(Path.Combine(Install, "Service", "log"));
            Directory.CreateDirectory(Web);
            _sftp = Process.Start(new ProcessStartInfo("bash", $"\"{DcServiceFixture.Root}/stubs/sftp_server.sh\" {SftpPort} \"{Install}/sftpd\"") { UseShellExecute = false });
            _http = Process.Start(new ProcessStartInfo("python3", $"-m http.server {HttpPort} --bind 127.0.0.1 --directory \"{Web}\"") { UseShellExecute = false, RedirectStandardError = true });
            // Each port is polled up to 100 times, 100 ms apart (about ten seconds), until a
            // connection succeeds; a server that never opens shows up later as failing tests.
            foreach (var port in new[] { SftpPort, HttpPort })
                for (var i = 0; i < 100; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
        }

        public void Dispose()
        {
            _sftp.Kill();
            _http.Kill();
            // CSINSTALL is cleared because every test constructor pointed it at this fixture's
            // folder.
            Environment.SetEnvironmentVariable("CSINSTALL", null);
        }
    }

    [Collection("DCINSTALL")]
    public class DCUpdaterTests : IClassFixture<UpdaterFixture>, IDisposable
    {
        private readonly UpdaterFixture _env;
        private readonly List<string> _messages = new List<string>();
        private readonly MainWindowModel _model;
        /// <summary>
        /// The tests read the server's uploads at this local path, and Dispose removes it after
        /// each test so the next upload starts from nothing.
        /// </summary>
        private const string Remote = "/home/dcupload/upload";

        public DCUpdaterTests(UpdaterFixture env)
        {
            _env = env;
            Environment.SetEnvironmentVariable("CSINSTALL", env.Install);
            // The source DCUpdater.xml is rewritten: the empty organisation becomes Shop, every
            // 8000 becomes the HTTP port, and SFTP port 22 becomes the local server's port with
            // its address and login.
            File.WriteAllText(Path.Combine(env.Install, "updater", "DCUpdater.xml"),
                File.ReadAllText(Path.Combine(DcServiceFixture.Root, "007_DC/src/DC/Updater/DCUpdater.xml"))
                    .Replace("<ORGNAME />", "<ORGNAME>Shop</ORGNAME>").Replace("8000", env.HttpPort.ToString())
                    .Replace("<PORT>22</PORT>", $"<PORT>{env.SftpPort}</PORT><ADDRESS>127.0.0.1</ADDRESS><USERNAME>dcupload</USERNAME><PASSWORD>secret</PASSWORD>"));
            // The hooks are static and outlive a test, so each constructor resets all three.
            // DeclinedUpdateDownloadsNothing turns silent mode off, and the next test's
            // constructor turns it back on.
            ViewModelBase.ShowMessage = (text, caption) => _messages.Add(text);
            ViewModelBase.AskYesNo = text => { _messages.Add(text); return false; };
            ViewModelBase.SilentMode = () => true;
            // Loading replaces the static Configuration, so a test may change it freely and the
            // next test starts from the file again.
            _model = Load();
        }

        /// <summary>Loads the configuration as App_Startup does.</summary>
        private MainWindowModel Load()
        {
            var log = new UpdaterLog(new UpdaterTrace("App"));
            log.Initialise(Path.Combine(_env.Install, "updater"));
            return new MainWindowModel(ref log);
        }

        public void Dispose()
        {
            if (Directory.Exists(Remote))
                Directory.Delete(Remote, true);
        }

        [Fact]
        public void UploadPutsTheLogsAndConfigsUnderTheOrganisation()
        {
            File.WriteAllText(Path.Combine(_env.Install, "Service", "log", "Connector20260101.log"), "service");
            Assert.True(new ServiceConfig().Save(@"Service\config\Connector.xml"));
            var model = new UploadLogsViewModel();
            model.UploadLog();
            Assert.Equal("Логи успешно выгружены", model.StateLabel);

            // Uploads land under the organisation name, the GUID and today's date in yyyy.MM.dd
            // form, as a single zip named from the GUID.
            var folder = Path.Combine(Remote, "Shop", MainWindowModel.Configuration.OrgGUID, DateTime.Now.ToString("yyyy.MM.dd"));
            var zip = Directory.GetFiles(folder).Single();
            Assert.StartsWith(MainWindowModel.Configuration.OrgGUID + "_", Path.GetFileName(zip));
            // Ordinal order puts the service config and log first, then the updater's config and
            // today's updater log.
            using (var archive = new ZipFile(zip))
                Assert.Equal(new[] { "Connector.xml", "Connector20260101.log", "DCUpdater.xml", "DCUpdater" + DateTime.Now.ToString("yyyyMMdd") + ".log" },
                    archive.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void WrongPasswordShowsItsMessage()
        {
            // A rejected login must end with the error label, the server's own Permission denied
            // text and no remote folder.
            MainWindowModel.Configuration.LogConfig.Password = "wrong";
            var model = new UploadLogsViewModel();
            model.UploadLog();
            Assert.Equal("Ошибка выгрузки логов", model.StateLabel);
            Assert.Contains("Permission denied", _messages.Single());
            Assert.False(Directory.Exists(Remote));
        }

        [Fact]
        public void FolderThatCannotBeMadeOnTheServerShowsItsMessage()
        {
            // A folder the server refuses to create gives a label that is also the only message
            // shown.
            MainWindowModel.Configuration.LogConfig.ServerPath = "/forbidden";
            var model = new UploadLogsViewModel();
            model.UploadLog();
            Assert.Equal("Ошибка выгрузки логов. Не удалось создать папку на сервере", model.StateLabel);
            Assert.Equal(new[] { model.StateLabel }, _messages);
        }

        /// <summary>Offers a package that leaves the file package + ".ran" in the install folder when it runs.</summary>
        private void Offer(string file, string version, string package)
        {
            // The offered package is a tiny program compiled here whose only effect is writing the
            // .ran marker, so a run can be detected after the package has been started.
            var source = $"class P {{ static void Main() {{ System.IO.File.WriteAllText(@\"{Path.Combine(_env.Install, package)}.ran\", \"\"); }} }}";
            var built = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new System.CodeDom.Compiler.CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(_env.Web, package) }, source);
            Assert.Empty(built.Errors);
            File.WriteAllText(Path.Combine(_env.Web, file), $"<ROOT><VERSION>{version}</VERSION><FILE>{package}</FILE><SIZE>100</SIZE></ROOT>");
        }

        [Theory]
        [InlineData("version.xml", false, "9.9.0.0")]
        [InlineData("oldVersion.xml", true, "0.5.0.0")]
        public void OtherVersionIsDownloadedAndStarted(string file, bool rollback, string version)
        {
            var package = "pkg" + version + ".exe";
            Offer(file, version, package);
            new UpdaterViewModel().GetUpdate(file, rollback);
            Assert.Equal("Запущена установка " + package, _messages.First());
            Assert.Equal(File.ReadAllBytes(Path.Combine(_env.Web, package)), File.ReadAllBytes(Path.Combine(Path.GetTempPath(), package)));
            for (var i = 0; i < 100 && !File.Exists(Path.Combine(_env.Install, package + ".ran")); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(_env.Install, package + ".ran")));
        }

        [Theory]
        [InlineData("version.xml", false)]
        [InlineData("oldVersion.xml", true)]
        public void SameVersionSaysSo(string file, bool rollback)
        {
            Offer(file, "1.0.0.0", "same.exe");
            new UpdaterViewModel().GetUpdate(file, rollback);
            Assert.Equal(new[] { "Установлена актуальная версия 1.0.0.0" }, _messages);
        }

        [Fact]
        public void DeclinedUpdateDownloadsNothing()
        {
            // With silent mode off the question is asked and the AskYesNo hook declines it, so
            // only the question is recorded and nothing reaches the temp folder.
            ViewModelBase.SilentMode = () => false;
            Offer("version.xml", "9.9.0.1", "declined.exe");
            new UpdaterViewModel().GetUpdate("version.xml", false);
            Assert.Equal(new[] { "Доступна новая версия 9.9.0.1. Обновить?" }, _messages);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "declined.exe")));
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgain()
        {
            // as the settings views bind them, then MainWindow's Сохранить
            var update = new UpdateServerParamModel();
            // The default address comes from the rewritten file's HTTP port, with an empty path.
            Assert.Equal(("http://127.0.0.1:" + _env.HttpPort, ""), (update.Address, update.Path));
            update.Path = "updates/";
            update.Address = "http://example.test:81";
            // These models write their properties into the static Configuration, which SaveConfig
            // then serialises.
            new LogServerParamModel { Address = "sftp.test", Path = "logs", Port = 2222, UserName = "u", Password = "p" };
            new UploadLogsViewModel { UploadPeriodicityProperty = 2, DeleteLogAfterUpload = true };
            new LogParamViewModel { Level = 2, ClearTime = 7 };
            _model.SaveConfig();

            Load();
            var config = MainWindowModel.Configuration;
            Assert.Equal(("http://example.test:81/updates/", 2, true, 2, 7), (config.InfoUrl, config.UploadPeriodicityProperty, config.LogConfig.DeleteLogAfterUpload, (int)config.LogConfig.LogType, config.LogConfig.ClearTime));
            Assert.Equal(("sftp.test", "logs", 2222, "u", "p"), (config.LogConfig.Address, config.LogConfig.ServerPath, config.LogConfig.Port, config.LogConfig.UserName, config.LogConfig.Password));
        }

        [Fact]
        public void OrganisationIsKeptInTheRegistryAndOldLogsAreCleared()
        {
            var old = Path.Combine(_env.Install, "updater", "DCUpdater20000101.log");
            File.WriteAllText(old, "old");
            var undated = Path.Combine(_env.Install, "updater", "DCUpdater.log");
            File.WriteAllText(undated, "undated");
            // Loading must remove the dated log from 2000; the undated file is removed by the test
            // itself afterwards.
            var model = Load();
            File.Delete(undated);
            Assert.False(File.Exists(old));
            model.OrgName = "Other shop";
            model.SaveRegistry();
            try
            {
                // The reload takes the organisation from the registry, and finally deletes the key
                // so that other tests read Shop from the file again.
                Load();
                Assert.Equal("Other shop", MainWindowModel.Configuration.OrgName);
            }
            finally { Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\DC\Updater"); }

            // With the install folder pointed at the temp folder, the configuration file is not
            // found, so Configuration must be null.
            Environment.SetEnvironmentVariable("CSINSTALL", Path.GetTempPath());
            Load();
            Assert.Null(MainWindowModel.Configuration);
        }
    }
}
